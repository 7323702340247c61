/*
 * Declares one customer review: body, summary, date, location, reviewer, a float rating and an
 * ordinal number.
 */
using System;

namespace com.amazon.kcp.store.models
{
	public interface IReviewInfo
	{
		String getBody();
		
		String getDate();

		String getLocation();
		
		int getOrdinalNumber();

		float getRating();
		
		String getReviewer();
		
		String getSummary();
	}
}
