using System;

namespace com.amazon.kcp.application.sync.Internal
{
	/// <summary>
	/// The kinds of sync and what each runs: its SyncStep bits, whether its metadata and to-do
	/// pulls honour the server's minimum intervals, and whether it is the user's own request.
	/// Compared by reference.
	/// </summary>
	public sealed class SyncType
	{
		/// <summary>
		/// At start-up: upload the journal, sync the metadata and process the to-do list, within
		/// the server's minimum intervals.
		/// </summary>
		public static readonly SyncType LAUNCH = new SyncType("LAUNCH", SyncStep.UPLOAD_JOURNAL | SyncStep.SYNC_METADATA | SyncStep.PROCESS_TODO, true, false, false, false);

		/// <summary>
		/// Right after registering: the same steps, without waiting for any interval.
		/// </summary>
		public static readonly SyncType LOGIN = new SyncType("LOGIN", SyncStep.UPLOAD_JOURNAL | SyncStep.SYNC_METADATA | SyncStep.PROCESS_TODO, false, false, false, false);

		/// <summary>
		/// The user's sync of the whole library.
		/// </summary>
		public static readonly SyncType MANUAL = new SyncType("MANUAL", SyncStep.UPLOAD_JOURNAL | SyncStep.SYNC_METADATA | SyncStep.PROCESS_TODO, false, true, true, false);

		/// <summary>
		/// On leaving a book: upload its journal only; it may carry a deadline and be canceled.
		/// </summary>
		public static readonly SyncType BOOK_EXIT = new SyncType("BOOK_EXIT", SyncStep.UPLOAD_JOURNAL, false, false, true, true);

		/// <summary>
		/// The user's sync inside a book: upload the journal even with annotation sync off, then
		/// fetch the furthest page read.
		/// </summary>
		public static readonly SyncType BOOK_MANUAL = new SyncType("BOOK_MANUAL", SyncStep.FORCED_UPLOAD_JOURNAL | SyncStep.DOWNLOAD_LPR, false, true, true, true);

		private readonly string name;
		private readonly int steps;
		private readonly bool throttled;
		private readonly bool userInitiated;
		private readonly bool userCancelable;
		private readonly bool bookRequired;
		private DateTime lastSyncDate = DateTime.MinValue;

		private SyncType(string name, int steps, bool throttled, bool userInitiated, bool userCancelable, bool bookRequired)
		{
			this.name = name;
			this.steps = steps;
			this.throttled = throttled;
			this.userInitiated = userInitiated;
			this.userCancelable = userCancelable;
			this.bookRequired = bookRequired;
		}

		/// <summary>
		/// When a sync of this type last succeeded; DateTime.MinValue if never.
		/// </summary>
		public DateTime getLastSyncDate()
		{
			return lastSyncDate;
		}

		/// <summary>
		/// Name of the metric timer that measures a sync of this type, e.g. "BookExitSyncTimer".
		/// </summary>
		public string getMetricTimer()
		{
			string timer = "";
			foreach (string word in name.Split('_'))
			{
				timer += word.Substring(0, 1) + word.Substring(1).ToLowerInvariant();
			}
			return timer + "SyncTimer";
		}

		/// <summary>
		/// The SyncStep bits SyncCommand runs for this type.
		/// </summary>
		public int getSteps()
		{
			return steps;
		}

		public bool isBookRequired()
		{
			return bookRequired;
		}

		public bool isThrottled()
		{
			return throttled;
		}

		public bool isUserCancelable()
		{
			return userCancelable;
		}

		public bool isUserInitiated()
		{
			return userInitiated;
		}

		public void setLastSyncDate(DateTime lastSyncDate)
		{
			this.lastSyncDate = lastSyncDate;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
