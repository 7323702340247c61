using System;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent
{
	/// <summary>
	/// Thrown by Future.get when the task itself threw; the task's exception is the inner
	/// exception.
	/// </summary>
	public class ExecutionException : Exception
	{
		public ExecutionException(Exception cause) : base(cause == null ? null : cause.Message, cause)
		{
		}

		public ExecutionException(string message, Exception cause) : base(message, cause)
		{
		}
	}
}
