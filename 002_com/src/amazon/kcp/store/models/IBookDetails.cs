/*
 * Extends IBookInfo and IImageSetter with a book's full store record. Prices come both as display
 * strings and as floats (list, print list and price), customer reviews and similar books are read
 * by index alongside count getters, and the cover is offered as an image, a Base64 string, a state
 * code, a presence flag or a processed image. A changed event, histogram counts, a license count
 * and flags for sample, agency offer, DX optimization and TTS complete it.
 */
using System;
using com.amazon.foundation;
using com.amazon.kcp.application.Internal;
using com.amazon.system.drawing;
using com.amazon.kcp.store.models.Internal;

namespace com.amazon.kcp.store.models
{
	public interface IBookDetails : IBookInfo, IImageSetter
	{		
		IEventProvider getChangedEvent();
		
		Image getCover();
		
		String getCoverImageBase64Encoded();
	
		int getCoverState();
		
		String getDescription();
		
		String getEditorialReviewCount();

		int[] getHistogramCounts();

		int getLicenseCount();
		
		String getListPrice();
		
		float getListPriceValue();
		
		String getMerchantName();
		
		String getNumPages();

		float getPriceValue();
		
		String getPrintListPrice();
		
		float getPrintListPriceValue();
		
		/// <summary>
		/// Takes the image to use when no cover exists and the one to use while it loads, alongside
		/// the state that getCoverState reports.
		/// </summary>
		Image getProcessedCoverImage(Image noCoverAvailableImage, Image loadingCoverImage);
		
		String getPublicationDate();
		
		String getPublisher();
		
		String getReleaseDate();
		
		String getSalesRank();
		
		ReviewInfo getSampleCustomerReview(int index);
		
		int getSampleCustomerReviewCount();

		String getSavings();
		
		IBookInfo getSim(int index);
		
		int getSimCount();

		int getTotalCustomerReviewCount();
		
		bool hasCover();
		
		bool hasSample();

		bool isAgencyOffer();
		
		bool isOptimizedForDX();
		
		bool isTTSEnabled();
	}
}
