namespace edu.pelsaro.mathcs.backport.java.util.concurrent
{
	/// <summary>
	/// A Future that is also the Runnable computing it: running it completes the future.
	/// </summary>
	public interface RunnableFuture : com.amazon.winphone.util.Runnable, Future
	{
	}
}
