/*
 * Declares an internal paged search result: page number and size, totals for pages, items, books
 * and received entries, the full result list and a separate list of entries to add, the search
 * term and view title, a model type code, and a finished event beside an int-valued update event.
 */
using System;
using com.amazon.kcp.Internal.webservices;
using com.amazon.foundation;

namespace com.amazon.kcp.store.models
{
	internal interface ISearchModel
	{
		IEventProvider getFinishedEvent();

		int getModelType();

		int getPageNumber();
		
		int getPageSize();
		
		WebServiceObjectList getResultList();
		
		WebServiceObjectList getResultListToAdd();
		
		String getSearchTerm();
		
		int getTotalBooks();
		
		int getTotalItems();
		
		int getTotalPages();

		int getTotalReceived();

		IIntEventProvider getUpdateEvent();
		
		String getViewTitle();
		
		bool hasResults();
		
		void listModified();
	}
}
