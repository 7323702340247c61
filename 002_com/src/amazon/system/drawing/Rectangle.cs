/*
 * Mutable integer rectangle with public x, y, width and height, used for bounding-box arithmetic.
 * add grows this rectangle in place, while union and intersection return new ones. contains and
 * minDistance test points against it. Nothing keeps width or height non-negative; isEmpty treats
 * any non-positive side as empty, which is also how intersection signals that there is no overlap.
 */
namespace com.amazon.system.drawing {
    public class Rectangle {
        public int height;
        public int width;
        public int x;
        public int y;
        public Rectangle() {
            x = 0;
            y = 0;
            width = 0;
            height = 0;
        }
        /// <summary>
        /// Copies the four fields of r, so later changes to either rectangle do not affect the
        /// other.
        /// </summary>
        public Rectangle(Rectangle r) {
            x = r.x;
            y = r.y;
            width = r.width;
            height = r.height;
        }
        public Rectangle(int width, int height) : this(0, 0, width, height) {
        }
        public Rectangle(int x, int y, int width, int height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
        /// <summary>
        /// Grows this rectangle in place to the bounding box of both. For (0,0,10,10) add
        /// (5,5,10,10): left 0, top 0, width max(10,15)-0 = 15, height 15. A zero-sized r is not
        /// skipped, so it still stretches the box out to its corner.
        /// </summary>
        public void add(Rectangle r) {
            int left = System.Math.Min(x, r.x);
            int top = System.Math.Min(y, r.y);
            int newWidth = System.Math.Max(x + width, r.x + r.width) - left;
            int newHeight = System.Math.Max(y + height, r.y + r.height) - top;
            x = left;
            y = top;
            width = newWidth;
            height = newHeight;
        }
        public Rectangle cloneRectangle() {
            return new Rectangle(x, y, width, height);
        }
        /// <summary>
        /// Uses strict comparisons, so points on any edge are outside. For (0,0,10,10), (0,5) is
        /// false and (5,5) is true.
        /// </summary>
        public bool contains(int x, int y) {
            return x > this.x && x < this.x + width && y > this.y && y < this.y + height;
        }
        /// <summary>
        /// Moves each side outward by tx or ty, so the width grows by 2*tx. Negative values shrink
        /// the rectangle.
        /// </summary>
        public void expand(int tx, int ty) {
            x -= tx;
            y -= ty;
            width += 2 * tx;
            height += 2 * ty;
        }
        /// <summary>
        /// The getters widen the int fields to double. The field values are unchanged.
        /// </summary>
        public double getHeight() {
            return height;
        }
        public double getWidth() {
            return width;
        }
        public double getX() {
            return x;
        }
        public double getY() {
            return y;
        }
        /// <summary>
        /// The left edge is whichever rectangle starts later, provided the other reaches past that
        /// start. Edges that only touch, such as x+width == r.x, count as no overlap and give
        /// (0,0,-1,-1). For (0,0,10,10) with (5,5,10,10): left 5, top 5, right min(10,15)=10,
        /// bottom 10, giving (5,5,5,5).
        /// </summary>
        public Rectangle intersection(Rectangle r) {
            int left;
            if (x < r.x && x + width > r.x) {
                left = r.x;
            } else {
                if (!(r.x <= x && r.x + r.width > x)) {
                    return new Rectangle(0, 0, -1, -1);
                }
                left = x;
            }
            int top;
            if (y < r.y && y + height > r.y) {
                top = r.y;
            } else {
                if (!(r.y <= y && r.y + r.height > y)) {
                    return new Rectangle(0, 0, -1, -1);
                }
                top = y;
            }
            int right = System.Math.Min(x + width, r.x + r.width);
            int bottom = System.Math.Min(y + height, r.y + r.height);
            return new Rectangle(left, top, right - left, bottom - top);
        }
        public bool isEmpty() {
            if (width > 0 && height > 0) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns 0 for interior points. Otherwise dx and dy are the gaps to the nearest vertical
        /// and horizontal edges, and the result is their Euclidean length. For (0,0,10,10) and the
        /// point (13,14): dx 3, dy 4, result 5. A point exactly on an edge also gets dx = dy = 0
        /// and so 0.
        /// </summary>
        public double minDistance(int x, int y) {
            if (contains(x, y)) {
                return 0d;
            }
            int dx = 0;
            int dy = 0;
            if (x < this.x) {
                dx = this.x - x;
            } else if (x > this.x + width) {
                dx = x - (this.x + width);
            }
            if (y < this.y) {
                dy = this.y - y;
            } else if (y > this.y + height) {
                dy = y - (this.y + height);
            }
            return System.Math.Sqrt(dx * dx + dy * dy);
        }
        public void setLocation(int x, int y) {
            this.x = x;
            this.y = y;
        }
        /// <summary>
        /// Moves the origin only; the size is unchanged.
        /// </summary>
        public void translate(int tx, int ty) {
            x += tx;
            y += ty;
        }
        /// <summary>
        /// Same bounding-box calculation as add, but returns a new rectangle and leaves this one
        /// untouched.
        /// </summary>
        public Rectangle union(Rectangle r) {
            int left = System.Math.Min(x, r.x);
            int top = System.Math.Min(y, r.y);
            int newWidth = System.Math.Max(x + width, r.x + r.width) - left;
            return new Rectangle(left, top, newWidth, System.Math.Max(y + height, r.y + r.height) - top);
        }
    }
}
