namespace com.amazon.foundation.Internal
{
	/// <summary>
	/// Both sides of a cancel: the owner requests and resets, the worker asks whether a cancel was
	/// requested.
	/// </summary>
	public interface ICanceler : ICancelable, ICancelRequester
	{
	}
}
