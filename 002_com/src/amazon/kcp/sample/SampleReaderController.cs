using com.amazon.kcp.application;
using com.amazon.kcp.reader;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.reader.pages;
using com.amazon.kcp.reader.pages.Internal;

namespace com.amazon.kcp.sample
{
	/// <summary>
	/// Reader controller for the sample application. It shows one open book at a time in a reader
	/// page, kept until the book is closed; showing another book closes the one before.
	/// </summary>
	public class SampleReaderController : IReaderController, ISubAppController
	{
		private SampleApplicationController appController;
		private com.selvano.common.library.reader.ApplicationCommands applicationCommands;
		private CReaderPage readerPage;

		public SampleReaderController(SampleApplicationController appController, com.selvano.common.library.reader.ApplicationCommands applicationCommands)
		{
			this.appController = appController;
			this.applicationCommands = applicationCommands;
		}

		/// <summary>
		/// Saves the reading state and the annotation journal, then closes the open book.
		/// </summary>
		public virtual void closeCurrentBook()
		{
			if (readerPage != null)
			{
				IBookDocument document = readerPage.getBookDocument();
				syncBookUpdates();
				readerPage.disconnectPage();
				readerPage = null;
				document.closeDocument();
			}
		}

		/// <summary>
		/// The document of the reader page, or null when no book is open.
		/// </summary>
		public virtual IBookDocument getCurrentBook()
		{
			return readerPage == null ? null : readerPage.getBookDocument();
		}

		/// <summary>
		/// The reader page, or null when no book is open.
		/// </summary>
		public virtual IBasePage showCurrentPage()
		{
			return readerPage;
		}

		public virtual IBasePage showDefaultPage()
		{
			return showCurrentPage();
		}

		public virtual IReaderPage showReaderPage(IBookDocument openedBook)
		{
			if (readerPage != null && readerPage.getBookDocument() != openedBook)
			{
				closeCurrentBook();
			}
			// The book's links out of it (external link, image, phone) go to the host's commands.
			openedBook.setApplicationCommands(applicationCommands);
			readerPage = new CReaderPage(openedBook, appController);
			return readerPage;
		}

		/// <summary>
		/// Writes the reading state of the open book (its last page read) to its settings file and
		/// the annotation journal to its file.
		/// </summary>
		public virtual void syncBookUpdates()
		{
			if (readerPage != null)
			{
				readerPage.getBookDocument().saveLocalBookState();
			}
			appController.getAnnotationCache().serialize();
		}
	}
}
