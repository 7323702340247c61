/*
 * Removes one book from the local library and then ends the command with kill. The ASIN
 * constructor looks the book up when the command is created, so execute deletes nothing if no book
 * was found at that time.
 */
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.library;
using com.amazon.kcp.library.models;

namespace com.amazon.kcp.library.Internal.commands
{
	public class RevokeCommand : CCommand
	{

		internal ILocalBookItem bookItem;

		internal ILibrary localLibrary;

		public RevokeCommand(ILibrary localLibrary, ILocalBookItem bookItem)
		{
			this.localLibrary = localLibrary;
			this.bookItem = bookItem;
		}

		public RevokeCommand(ILibrary localLibrary, string asin)
		{
			this.localLibrary = localLibrary;
			bookItem = localLibrary.getBook(asin, false);
		}

		public override void execute()
		{
			if (bookItem != null)
			{
				// A null book skips deletion but still reaches kill, so the command always
				// finishes.
				localLibrary.deleteBook(bookItem);
			}

			kill();
		}
	}
}
