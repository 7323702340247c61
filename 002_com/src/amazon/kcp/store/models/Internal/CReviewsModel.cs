/*
 * Holds one page of store reviews: an asin, paging counters and a result list. Every setter raises
 * the model's change event. The constructor registers a nested callback on the result list's own
 * change event, so changes to the list reach listModified and from there this model's listeners.
 * empty clears the list and resets the counters to page 1, page size 10 and all totals 0.
 */
using com.amazon.kcp.Internal.webservices;

namespace com.amazon.kcp.store.models.Internal
{
	public class CReviewsModel : CAsyncModel, IReviewsModel , IAsyncModel 
	{
		private string asin;
		private com.amazon.foundation.ICallback listModifiedCallback;
		private int pageNumber;
		private int pageSize;
		private int totalItems;
		private int totalPages;
		private int totalReceived;

		private WebServiceObjectList resultList = new WebServiceObjectList();

		public CReviewsModel()
		{
			this.listModifiedCallback = new ListModifiedCallback(this);
			this.resultList.getChangeEvent().register(this.listModifiedCallback);
			this.empty();
		}

		public override void empty()
		{
			this.resultList.empty();
			this.asin = null;
			this.pageSize = 10;
			this.pageNumber = 1;
			this.totalItems = 0;
			this.totalPages = 0;
			this.totalReceived = 0;
			base.empty();
		}

		public string getAsin()
		{
			return this.asin;
		}

		public int getPageNumber()
		{
			return this.pageNumber;
		}

		public int getPageSize()
		{
			return this.pageSize;
		}

		public WebServiceObjectList getResultList()
		{
			return this.resultList;
		}

		public int getTotalItems()
		{
			return this.totalItems;
		}

		public int getTotalPages()
		{
			return this.totalPages;
		}

		public int getTotalReceived()
		{
			return this.totalReceived;
		}

		/// <summary>
		/// True whenever the list holds at least one entry, whatever totalItems says.
		/// </summary>
		public override bool hasResults()
		{
			return !(this.resultList.getCount() == 0);
		}

		public void listModified()
		{
			this.changeEvent.notifyListeners();
		}

		public void setAsin(string asin)
		{
			this.asin = asin;
			this.changeEvent.notifyListeners();
		}

		public void setPageNumber(int pageNumber)
		{
			this.pageNumber = pageNumber;
			this.changeEvent.notifyListeners();
		}

		public void setPageSize(int pageSize)
		{
			this.pageSize = pageSize;
			this.changeEvent.notifyListeners();
		}

		public void setTotalItems(int total)
		{
			this.totalItems = total;
			this.changeEvent.notifyListeners();
		}

		public void setTotalPages(int total)
		{
			this.totalPages = total;
			this.changeEvent.notifyListeners();
		}

		public void setTotalReceived(int total)
		{
			// Adds to the running total instead of replacing it, so calls with 10 and then 5 leave
			// 15; only empty brings it back to 0.
			this.totalReceived += total;
			this.changeEvent.notifyListeners();
		}

		/// <summary>
		/// Forwards the result list's change event to the owning model, whose reference it keeps.
		/// </summary>
		private class ListModifiedCallback : com.amazon.foundation.ICallback
		{
			private CReviewsModel model;

			public ListModifiedCallback(CReviewsModel model)
			{
				this.model = model;
			}

			public void execute()
			{
				this.model.listModified();
			}
		}
	}
}
