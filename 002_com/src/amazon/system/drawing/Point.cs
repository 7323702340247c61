namespace com.amazon.system.drawing {
    /// <summary>
    /// A mutable integer point.
    /// </summary>
    public class Point {
        public int x;
        public int y;

        public Point() {
            x = 0;
            y = 0;
        }

        public Point(int x, int y) {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Moves the point to x, y.
        /// </summary>
        public void move(int x, int y) {
            this.x = x;
            this.y = y;
        }
    }
}
