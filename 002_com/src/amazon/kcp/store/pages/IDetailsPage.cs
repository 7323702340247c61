/*
 * Extends the async page with a book detail view over an IDetailsModel and a store info model. It
 * buys with a buy-finished event, tries a sample, downloads covers within a dimension, searches,
 * opens another book's details or a customer review, and switches to the reviews, description,
 * secondary top or similar books sections.
 */
using System;
using com.amazon.kcp.store.models;
using com.amazon.kcp.application;
using com.amazon.system.drawing;
using com.amazon.foundation;

namespace com.amazon.kcp.store.pages
{
	public interface IDetailsPage : IAsyncPage
	{
		void buy();

		void downloadCovers(Dimension maxDimension);
		
		IEventProvider getBuyFinishedEvent();

		IDetailsModel getModel();
		
		IStoreInfoModel getStoreInfo();
		
		void openCustomerReview(IReviewInfo review);
		
		void openDetailPage(IBookInfo book);

		void search(String searchExpression);

		void showCustomerReviews();

		void showDescription();

		void showSecondaryTop();
		
		void showSims();

		void trySample();
    }
}
