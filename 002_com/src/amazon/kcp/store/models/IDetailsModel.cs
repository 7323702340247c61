/*
 * Extends the async model with a detail view's data: ASIN, title, book details, a result list and
 * a listModified call.
 */
using System;
using com.amazon.kcp.Internal.webservices;

namespace com.amazon.kcp.store.models
{
	public interface IDetailsModel : IAsyncModel
	{
		String getAsin();
		
		IBookDetails getBookDetail();
		
		WebServiceObjectList getResultList();
		
		String getTitle();
		
		void listModified();
	}
}
