/*
 * A TopazException subtype that only passes its message to the base constructor.
 */
namespace com.amazon.topaz.exception
{
    public class UnhandledLinkTypeException : TopazException
    {
        private const long serialVersionUID = 1L;

        public UnhandledLinkTypeException (string message) : base (message)
        {
        }
    }
}
