namespace com.amazon.kcp.application.Internal
{
	/// <summary>
	/// How urgent a requested piece of work is: high for what the user asked for, low for
	/// background work.
	/// </summary>
	public enum CallbackPriority
	{
		CBP_LOW,
		CBP_HIGH
	}
}
