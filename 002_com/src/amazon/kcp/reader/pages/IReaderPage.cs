/*
 * Extends the base page with access to the book document shown on the reader page.
 */
using com.amazon.kcp.application;
using com.amazon.kcp.reader.models;

namespace com.amazon.kcp.reader.pages
{
	public interface IReaderPage : IBasePage
	{
        IBookDocument getBookDocument();
    }
}
