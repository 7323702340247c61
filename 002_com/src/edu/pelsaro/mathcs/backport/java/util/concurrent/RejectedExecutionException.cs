/*
 * An exception that carries only a message. A constructor given a cause uses the cause's message
 * if no other message is passed; otherwise it keeps just the passed message.
 */
using System;
namespace edu.pelsaro.mathcs.backport.java.util.concurrent
{
    public class RejectedExecutionException
        : Exception
    {
        private const long serialVersionUID = -375805702767069545L;

        public RejectedExecutionException()
        {
        }

        public RejectedExecutionException(Exception cause)
            : base(cause.Message)
        {
        }

        public RejectedExecutionException(string message)
            : base(message)
        {
        }

        public RejectedExecutionException(string message, Exception cause)
            : base(message)
        {
        }
    }
}
