/*
 * Declares a book's basic store listing: ASIN, author, title, cover URL, price text, float rating
 * and an int availability code.
 */
using System;
using com.amazon.kcp.Internal.webservices;

namespace com.amazon.kcp.store.models
{
	public interface IBookInfo
	{
		String getAsin();

		String getAuthor();
		
		int getAvailability();
		
		String getCoverUrl();
		
		String getPrice();
		
		float getRating();
		
		String getTitle();
	}
}
