/*
 * Async model holding a web-service result list and a next-pull time string. The constructor
 * registers a ListModifiedCallback on the list's change event. Each change the list reports then
 * re-raises the model's own changeEvent through listModified, so listeners only need to watch the
 * model.
 */
namespace com.amazon.kcp.application.models.Internal
{
	using WebServiceObjectList = com.amazon.kcp.Internal.webservices.WebServiceObjectList;
	using CAsyncModel = com.amazon.kcp.store.models.Internal.CAsyncModel;


	public class TodoModel : CAsyncModel
	{
		public const int PULL_REASON_MANUAL_SYNC = 0;
		public const int PULL_REASON_NONE = 1;
		private WebServiceObjectList resultList = new WebServiceObjectList();
		private com.amazon.foundation.ICallback listCallback;


		public TodoModel()
		{
			listCallback = new ListModifiedCallback(this);
			resultList.getChangeEvent().register(listCallback);
		}

		public override void empty()
		{
			resultList.empty();
			nextPullTime = null;
			base.empty();
		}

		public string getNextPullTime()
		{
			return nextPullTime;
		}

		public WebServiceObjectList getResultList()
		{
			return resultList;
		}

		public override bool hasResults()
		{
			// The answer depends on the list count alone. A model with a next-pull time but an
			// empty list still reports no results.
			return resultList.getCount() != 0;
		}

		public void listModified()
		{
			changeEvent.notifyListeners();
		}

		public void setNextPullTime(string nextPullTime)
		{
			this.nextPullTime = nextPullTime;
		}

		private string nextPullTime;

		private class ListModifiedCallback : com.amazon.foundation.ICallback
		{
			public ListModifiedCallback(TodoModel todoModel)
			{
				this.todoModel = todoModel;
			}

			public void execute()
			{
				todoModel.listModified();
			}

			private TodoModel todoModel;
		}
	}
}
