/*
 * Holds the outcome of a buy request: book details, acquisition date text, order id, message,
 * status code and type code, each with a setter, plus an already-owned check and an empty call.
 */
using System;

namespace com.amazon.kcp.store.models
{
	public interface IBuyResultsModel : IAsyncModel
	{
		void empty();

		IBookDetails getBookDetails();
		
		String getDateAcquired();
		
		String getMessage();

		String getOrderID();

		int getStatusCode();
		
		int getType();
		
		void setBookDetails(IBookDetails bookDetail);
		
		void setDateAcquired(String dateAcquired);
		
		void setMessage(String message);

		void setOrderID(String orderID);
		
		void setStatusCode(int status);
		
		void setType(int type);
		
		bool wasAlreadyOwned();
	}
}
