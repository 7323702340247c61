using System;

namespace com.amazon.foundation
{
    /**
     * Thrown when an assert statement fails.
     */
    public class AssertionError : System.Exception
    {
        /**
         * Constructs a new {@code AssertionError} with no detail message.
         */
        public AssertionError()
        {
        }

        /**
         * Constructs a new {@code AssertionError} with the given detail message.
         *
         * @param str
         *            the detail message.
         */
        public AssertionError(String str)
            : base(str)
        {
        }
    }
}
