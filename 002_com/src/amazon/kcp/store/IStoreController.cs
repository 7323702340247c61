/*
 * Opens each view of the store sub-application. Views built from a request take the command that
 * produced them with its model: search, list, similarities and browse-node views share
 * ISearchPage, CSearchModel and CLoadMoreCommand, browse and subcategory views share IBrowsePage
 * and CBrowseModel, and reviews use CReviewsModel with the book's details. The three buy outcome
 * views (already own, thank you, un-buy) take an ASIN and an IBuyResultsModel and return
 * IBuyResultsPage. List shortcuts such as best sellers and editors' picks, and the description,
 * review and secondary detail views, return nothing.
 */
using System;
using com.amazon.kcp.store.models;
using com.amazon.system.drawing;
using com.amazon.kcp.store.pages;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.store.models.Internal;

namespace com.amazon.kcp.store
{
	public interface IStoreController : ISubAppController
	{
		/// <summary>
		/// The return type is written with its full namespace because no using here imports the
		/// webservices namespace.
		/// </summary>
		com.amazon.kcp.Internal.webservices.WebservicesModelFactory getModelFactory();
		
		IBuyResultsPage showAlreadyOwnPage(String asin, IBuyResultsModel model);
		
		void showBestSellers();
		
		void showBrowse();
		
		ISearchPage showBrowseNodePage(CLoadMoreCommand command, CSearchModel model);
		
		IBrowsePage showBrowsePage(ICommand command, CBrowseModel model);
		
		IBrowsePage showBrowseSubcategoryPage(ICommand command, CBrowseModel model);
		
		IReviewsPage showCustomerReviewsPage(CLoadMoreCommand command, CReviewsModel model, IBookDetails kindleBookDetailModel);
		
		void showDetailDescriptionPage(IBookDetails detail);
		
		void showDetailedReviewPage(IReviewInfo review, IBookDetails bookDetail);
		
		IDetailsPage showDetailPage(ICommand command, IDetailsModel model, Image cachedCover);
		
		void showDetailTopSecondaryPage(IBookDetails detail);
		
		void showEditorsPicks();
		
		ISearchPage showListPage(CLoadMoreCommand command, CSearchModel model);
		
		void showNewNoteworthy();
		
		void showRecommended();
		
		ISearchPage showSearchPage(CLoadMoreCommand command, CSearchModel model);
		
		ISearchPage showSimilaritiesPage(CLoadMoreCommand command, CSearchModel model);
		
		IStorefrontPage showStorefrontPage();
		
		/// <summary>
		/// The only buy outcome view with a purchase type; IBuyResultsModelConstants names 0 as
		/// normal and 1 as sample.
		/// </summary>
		IBuyResultsPage showThankYouPage(String asin, int purchaseType, IBuyResultsModel model);
		
		void showTopSellers();
		
		IBuyResultsPage showUnBuyPage(String asin, IBuyResultsModel model);
	}
}
