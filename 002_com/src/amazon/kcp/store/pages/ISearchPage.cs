/*
 * Extends the async page with a paged result list over a CSearchModel: loadMore paired with
 * canLoadMore, a new search, opening a book's detail page with a cover the caller already holds,
 * downloading covers within a dimension, and entering a subcategory paired with hasSubcategory.
 */
using System;
using com.amazon.kcp.store.models.Internal;
using com.amazon.system.drawing;
using com.amazon.kcp.store.models;
using com.amazon.kcp.application;

namespace com.amazon.kcp.store.pages
{
	public interface ISearchPage : IAsyncPage
	{
		void browseSubcategory();

		bool canLoadMore();

		void downloadCovers(Dimension maxDimension);

		CSearchModel getModel();
		
		bool hasSubcategory();
		
		void loadMore();
		
		void openDetailPage(IBookInfo book, Image cachedCover);
		
		void search(String searchExpression);
    }
}
