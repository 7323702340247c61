/*
 * Extends the async model with paged customer reviews for one ASIN: page number and size, totals
 * for pages, items and received entries, the result list and a listModified call.
 */
using System;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store.models;

namespace com.amazon.kcp.store.models.Internal
{
	public interface IReviewsModel : IAsyncModel
	{
		String getAsin();
		
		int getPageNumber();
		
		int getPageSize();
		
		WebServiceObjectList getResultList();
		
		int getTotalItems();
		
		int getTotalPages();
		
		int getTotalReceived();
		
		void listModified();
	}
}
