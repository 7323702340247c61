/*
 * Holds one store review as plain fields with getters and setters. The constructor clears every
 * field through empty, and cloneModel copies all seven fields into a fresh instance.
 */
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store.models.Internal;
namespace com.amazon.kcp.store.models.Internal
{
	public class ReviewInfo : WebServiceModel, IReviewInfo
	{
		private string body;
		private string date;
		private string location;
		private int ordinalNumber;
		private float rating;
		private string reviewer;
		private string summary;
		public ReviewInfo()
		{
			this.empty();
		}
		/// <summary>
		/// Copies field by field. Strings are immutable and setters replace references, so later
		/// setter calls on either object leave the other unchanged.
		/// </summary>
		public ReviewInfo cloneModel()
		{
			return new ReviewInfo
			{
				reviewer = this.reviewer,
				location = this.location,
				rating = this.rating,
				date = this.date,
				body = this.body,
				summary = this.summary,
				ordinalNumber = this.ordinalNumber
			};
		}
		/// <summary>
		/// Resets to the state of a new instance: null strings and a zero rating and ordinal
		/// number. It can also be called to reuse an existing object.
		/// </summary>
		public void empty()
		{
			this.reviewer = null;
			this.location = null;
			this.rating = 0f;
			this.date = null;
			this.body = null;
			this.summary = null;
			this.ordinalNumber = 0;
		}
		public virtual string getBody()
		{
			return this.body;
		}
		public virtual string getDate()
		{
			return this.date;
		}
		public virtual string getLocation()
		{
			return this.location;
		}
		public virtual int getOrdinalNumber()
		{
			return this.ordinalNumber;
		}
		public virtual float getRating()
		{
			return this.rating;
		}
		public virtual string getReviewer()
		{
			return this.reviewer;
		}
		public virtual string getSummary()
		{
			return this.summary;
		}
		public void setBody(string body)
		{
			this.body = body;
		}
		public void setDate(string date)
		{
			this.date = date;
		}
		public void setLocation(string location)
		{
			this.location = location;
		}
		public void setOrdinalNumber(int number)
		{
			this.ordinalNumber = number;
		}
		public void setRating(float rating)
		{
			this.rating = rating;
		}
		public void setReviewer(string reviewer)
		{
			this.reviewer = reviewer;
		}
		public void setSummary(string summary)
		{
			this.summary = summary;
		}
	}
}
