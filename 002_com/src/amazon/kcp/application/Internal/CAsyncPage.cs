using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.pages;

namespace com.amazon.kcp.application.Internal
{
	/// <summary>
	/// A page that shows a model filled in the background. Each change of the model raises the
	/// update event, and the failed event too when the model is in error; the model's finished
	/// event raises the finished event.
	/// </summary>
	public abstract class CAsyncPage : CBasePage, IAsyncPage
	{
		private readonly IAsyncModel model;
		private readonly ICallback modelChangedCallback;
		private readonly ICallback modelFinishedCallback;
		private readonly EventProvider updateModelEvent = new EventProvider();
		private readonly EventProvider updateModelFailedEvent = new EventProvider();
		private readonly EventProvider updateModelFinishedEvent = new EventProvider();

		protected CAsyncPage(IKindleApplicationController applicationController, IAsyncModel model) : base(applicationController)
		{
			this.model = model;
			modelChangedCallback = new GenericCallback(new EventProviderCallback(onModelChanged));
			modelFinishedCallback = new GenericCallback(new EventProviderCallback(updateModelFinishedEvent.notifyListeners));
			if (model != null)
			{
				model.getChangeEvent().register(modelChangedCallback);
				model.getFinishedEvent().register(modelFinishedCallback);
			}
		}

		/// <summary>
		/// Also stops listening to the model.
		/// </summary>
		public override void disconnectPage()
		{
			if (model != null)
			{
				model.getChangeEvent().unregister(modelChangedCallback);
				model.getFinishedEvent().unregister(modelFinishedCallback);
			}
			base.disconnectPage();
		}

		public IAsyncModel getAsyncModel()
		{
			return model;
		}

		public IEventProvider getUpdateModelEvent()
		{
			return updateModelEvent;
		}

		public IEventProvider getUpdateModelFailedEvent()
		{
			return updateModelFailedEvent;
		}

		public IEventProvider getUpdateModelFinishedEvent()
		{
			return updateModelFinishedEvent;
		}

		private void onModelChanged()
		{
			updateModelEvent.notifyListeners();
			if (model.getState() == IAsyncModelState.ERROR)
			{
				updateModelFailedEvent.notifyListeners();
			}
		}
	}
}
