namespace com.amazon.kcp.application.sync.Internal
{
	/// <summary>
	/// Outcome of one sync request; the name is also the suffix of the sync's metric timer.
	/// </summary>
	public enum SyncResult
	{
		NOT_STARTED,
		IN_PROGRESS,
		SUCCESS,
		ERROR,
		CANCELED
	}
}
