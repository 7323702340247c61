/*
 * Holds the outcome of a purchase: book details, acquisition date, message, order ID, status code
 * and purchase type, each stored and returned unchanged by a setter and getter. wasAlreadyOwned is
 * the one derived value, computed from the acquisition date through Utils.isNullOrEmpty.
 */
using com.amazon.kcp.util;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
namespace com.amazon.kcp.application.models.Internal
{
	public class BuyResultsModel : CAsyncModel, IBuyResultsModel, IAsyncModel
	{
		virtual public IBookDetails getBookDetails()
		{
			return bookDetails;
		}

		virtual public void setBookDetails(IBookDetails bookDetails)
		{
			this.bookDetails = bookDetails;
		}

		virtual public string getDateAcquired()
		{
			return dateAcquired;
		}

		virtual public void setDateAcquired(string dateAcquired)
		{
			this.dateAcquired = dateAcquired;
		}

		virtual public string getMessage()
		{
			return message;
		}

		virtual public void setMessage(string message)
		{
			this.message = message;
		}

		virtual public string getOrderID()
		{
			return orderID;
		}

		virtual public void setOrderID(string orderID)
		{
			this.orderID = orderID;
		}
		
		virtual public int getStatusCode()
		{
			return statusCode;
		}

		virtual public void setStatusCode(int statusCode)
		{
			this.statusCode = statusCode;
		}
		
		virtual public int getType()
		{
			return type;
		}

		virtual public void setType(int type)
		{
			this.type = type;
		}

		/// <summary>
		/// Only the acquisition date decides this; the order ID and status code play no part.
		/// </summary>
		virtual public bool wasAlreadyOwned()
		{
			return !Utils.isNullOrEmpty(getDateAcquired());
		}

		/// <summary>
		/// Values for the type field, 0 for a normal purchase and 1 for a sample; setType does not
		/// check against them.
		/// </summary>
		public static int EBookPurchaseTypeNormal = 0;
		public static int EBookPurchaseTypeSample = 1;

		private IBookDetails bookDetails;
		private string dateAcquired;
		private string message;
		private string orderID;
		private int statusCode;
		private int type;

	}



}
