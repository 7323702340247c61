using System;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent
{
	/// <summary>
	/// Thrown by Future.get when the task was cancelled before it completed.
	/// </summary>
	public class CancellationException : InvalidOperationException
	{
		public CancellationException()
		{
		}

		public CancellationException(string message) : base(message)
		{
		}
	}
}
