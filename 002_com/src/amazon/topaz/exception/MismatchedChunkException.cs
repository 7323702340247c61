/*
 * TopazException subclass that only passes its message to the base constructor.
 */
namespace com.amazon.topaz.exception {
    public class MismatchedChunkException : TopazException {
        private const long serialVersionUID = 1L;
        public MismatchedChunkException(string message) : base(message) {
        }
    }
}
