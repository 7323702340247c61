/*
 * Opens a local book in the reader and times the open with the BookOpenTimer metric. When the book
 * item is null the command just ends; when no document can be created, the timer is cancelled and
 * the error flag is set. Every path ends with kill.
 */
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.library.models;
using com.amazon.kcp.reader.models;

namespace com.amazon.kcp.reader.Internal.commands
{
	public class COpenReaderCommand : CCommand
	{
		protected internal ILocalBookItem bookItem;

		protected internal IReaderController readerController;

		public COpenReaderCommand(IReaderController readerController, ILocalBookItem bookItem)
		{
			this.readerController = readerController;
			this.bookItem = bookItem;
		}

		public override void execute()
		{
			if (bookItem != null)
			{
				// Cancelling first clears any BookOpenTimer left running before it is restarted.
				MetricsManager.getInstance().cancelMetricTimer("BookOpenTimer");
				MetricsManager.getInstance().startMetricTimer("BookOpenTimer");
				IBookDocument document = bookItem.createDocument();
				if (document != null)
				{
					document.getBookInfo().getAsin();
					readerController.showReaderPage(document);
					bookItem.proposeFurthestReadLocation(1);
					MetricsManager.getInstance().stopMetricTimer("OpenReaderCommnad", "BookOpenTimer", "BookOpenTimer");
				}
				else
				{
					MetricsManager.getInstance().cancelMetricTimer("BookOpenTimer");
					setError(true);
				}
			}
			kill();
		}
	}
}
