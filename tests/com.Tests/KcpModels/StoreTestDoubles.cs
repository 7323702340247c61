/*
 * Test doubles for the store and library code: a web connector that answers every request with one
 * fixed XML document, a store controller that logs page requests instead of showing pages, fixed
 * device information, and a download manager that is always empty. A test hands the canned
 * document to CannedWebConnector, runs a command against RecordingStoreController, and then checks
 * urls, shownPages and shownModel. Every createRequest overload funnels into the five-argument
 * one, so each request is recorded there exactly once.
 */
using System.Collections.Generic;
using System.Text;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.store;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.store.pages;
using com.amazon.system.drawing;
using com.amazon.winphone.util;

namespace com.Tests.KcpModels
{
	/// <summary>
	/// Stands in for the network: every request gets the same XML document as its response and
	/// the URLs asked for are recorded.
	/// </summary>
	public class CannedWebConnector : LightWebConnector
	{
		/// <summary>
		/// Every URL passed to createRequest, in call order; the field is public so tests can
		/// assert on it.
		/// </summary>
		public readonly List<string> urls = new List<string>();
		private readonly string response;

		public CannedWebConnector(string response)
		{
			this.response = response;
		}

		public WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker)
		{
			return createRequest(url, responseStream, statusTracker, null, 0);
		}

		public WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker, Hashtable<string, string> headers)
		{
			return createRequest(url, responseStream, statusTracker, headers, 0);
		}

		public WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker, int maxRetry)
		{
			return createRequest(url, responseStream, statusTracker, null, maxRetry);
		}

		/// <summary>
		/// Headers and maxRetry are ignored, because the request only needs the canned text and the
		/// stream to fill.
		/// </summary>
		public WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker, Hashtable<string, string> headers, int maxRetry)
		{
			urls.Add(url);
			return new CannedRequest(response, responseStream);
		}

		private class CannedRequest : WebConnectorRequest
		{
			private readonly EventProvider killEvent = new EventProvider();
			private readonly string response;
			private readonly IDataOutputStream responseStream;

			public CannedRequest(string response, IDataOutputStream responseStream)
			{
				this.response = response;
				this.responseStream = responseStream;
			}

			/// <summary>
			/// Writes the whole response as UTF-8 in a single write between initialize and close.
			/// It then notifies the listeners of the kill event, the same event that kill raises.
			/// </summary>
			public void execute()
			{
				byte[] bytes = Encoding.UTF8.GetBytes(response);
				responseStream.initialize();
				responseStream.write((sbyte[])(object)bytes, 0, bytes.Length);
				responseStream.close();
				killEvent.notifyListeners();
			}

			public IEventProvider getKillEvent()
			{
				return killEvent;
			}

			public bool hasError()
			{
				// The canned request never fails.
				return false;
			}

			public void kill()
			{
				killEvent.notifyListeners();
			}

			/// <summary>
			/// Post data, headers, header and status callbacks, priming and timeouts have no effect
			/// on the canned response, so these members are left empty.
			/// </summary>
			public void addFormPairPostData(string key, string value)
			{
			}

			public void addHeaders(Hashtable<string, string> headerStrings)
			{
			}

			public void prime()
			{
			}

			public void setHttpHeaderCallback(string headerName, IStringCallback callback)
			{
			}

			public void setHttpStatusCallback(IIntCallback callback)
			{
			}

			public void setPostData(string contentType, string data)
			{
			}

			public void setTimeout(long millis)
			{
			}
		}
	}

	/// <summary>
	/// A store controller that records the pages the commands ask for instead of showing them.
	/// </summary>
	public class RecordingStoreController : AbstractStoreController
	{
		public readonly List<string> shownPages = new List<string>();
		public object shownModel;

		/// <summary>
		/// Appends the page label and replaces shownModel with the latest model, then returns
		/// default(T), so every show method hands its caller null.
		/// </summary>
		private T record<T>(string page, object model)
		{
			shownPages.Add(page);
			shownModel = model;
			return default(T);
		}

		protected override IKindleApplicationController getApplicationController()
		{
			// Returns null; no application controller backs this double.
			return null;
		}

		public override IBuyResultsPage showAlreadyOwnPage(string asin, IBuyResultsModel model) { return record<IBuyResultsPage>("AlreadyOwn", model); }

		public override ISearchPage showBrowseNodePage(CLoadMoreCommand command, CSearchModel model) { return record<ISearchPage>("BrowseNode", model); }

		public override IBrowsePage showBrowsePage(ICommand command, CBrowseModel model) { return record<IBrowsePage>("Browse", model); }

		public override IBrowsePage showBrowseSubcategoryPage(ICommand command, CBrowseModel model) { return record<IBrowsePage>("BrowseSubcategory", model); }

		/// <summary>
		/// Pages shown without a model set shownModel to null.
		/// </summary>
		public override IBasePage showCurrentPage() { return record<IBasePage>("Current", null); }

		public override IReviewsPage showCustomerReviewsPage(CLoadMoreCommand command, CReviewsModel model, IBookDetails kindleBookDetailModel) { return record<IReviewsPage>("CustomerReviews", model); }

		public override IBasePage showDefaultPage() { return record<IBasePage>("Default", null); }

		/// <summary>
		/// Detail pages record the detail or the review as the model.
		/// </summary>
		public override void showDetailDescriptionPage(IBookDetails detail) { record<object>("DetailDescription", detail); }

		public override void showDetailedReviewPage(IReviewInfo review, IBookDetails bookDetail) { record<object>("DetailedReview", review); }

		public override IDetailsPage showDetailPage(ICommand command, IDetailsModel model, Image cachedCover) { return record<IDetailsPage>("Detail", model); }

		public override void showDetailTopSecondaryPage(IBookDetails detail) { record<object>("DetailTopSecondary", detail); }

		public override ISearchPage showListPage(CLoadMoreCommand command, CSearchModel model) { return record<ISearchPage>("List", model); }

		public override ISearchPage showSearchPage(CLoadMoreCommand command, CSearchModel model) { return record<ISearchPage>("Search", model); }

		public override ISearchPage showSimilaritiesPage(CLoadMoreCommand command, CSearchModel model) { return record<ISearchPage>("Similarities", model); }

		public override IStorefrontPage showStorefrontPage() { return record<IStorefrontPage>("Storefront", null); }

		public override IBuyResultsPage showThankYouPage(string asin, int purchaseType, IBuyResultsModel model) { return record<IBuyResultsPage>("ThankYou", model); }

		public override IBuyResultsPage showUnBuyPage(string asin, IBuyResultsModel model) { return record<IBuyResultsPage>("UnBuy", model); }
	}

	/// <summary>
	/// Device identity for the store's clientID parameter.
	/// </summary>
	public class TestDeviceInformation : IDeviceInformationProvider
	{
		/// <summary>
		/// A public constant, so tests can build the expected value from it.
		/// </summary>
		public const string DEVICE_TYPE_ID = "TESTDEVICETYPE";

		public string getDeviceId() { return "TESTDEVICE"; }

		public string getDeviceModelId() { return "TESTMODEL"; }

		public string getDeviceName() { return "Test device"; }

		public string getDeviceType() { return "TEST"; }

		public string getDeviceTypeId() { return DEVICE_TYPE_ID; }

		public string getOsVersion() { return "1.0"; }

		/// <summary>
		/// No pid is reported.
		/// </summary>
		public string getPid() { return null; }
	}
}

namespace com.Tests.KcpModels
{
	using com.amazon.kcp.library.models;
	using com.amazon.kcp.library.models.Internal;

	/// <summary>
	/// A download manager with no download in progress and no account library.
	/// </summary>
	public class NoDownloads : IDownloadManager
	{
		/// <summary>
		/// Each event has its own provider, held for the life of the object, so every call returns
		/// the same instance; none of these events is fired here.
		/// </summary>
		private readonly IntEventProvider added = new IntEventProvider();
		private readonly IntEventProvider afterRemoved = new IntEventProvider();
		private readonly IntEventProvider beforeRemoved = new IntEventProvider();
		private readonly IntEventProvider updated = new IntEventProvider();
		private readonly IntEventProvider licenseCountError = new IntEventProvider();

		public void cancelMetadataSynchronization(IBooleanCallback callback) { }
		public void deserializeSyncMetadataCache(string path) { }
		public IIntEventProvider getDownloadAddedEvent() { return added; }
		public IIntEventProvider getDownloadAfterRemovedEvent() { return afterRemoved; }
		public IIntEventProvider getDownloadBeforeRemovedEvent() { return beforeRemoved; }
		/// <summary>
		/// The list is empty: the count is 0, so no index is valid and the item lookup returns
		/// null.
		/// </summary>
		public int getDownloadBookCount() { return 0; }
		public IDownloadBookItem getDownloadBookItemFromIndex(int index) { return null; }
		public IIntEventProvider getDownloadUpdatedEvent() { return updated; }
		public int getMinSyncMetadataRequestIntervalMinutes() { return 0; }
		public IIntEventProvider getOnLicenseCountErrorEvent() { return licenseCountError; }
		/// <summary>
		/// No sync metadata exists, and the sync and cache calls do nothing.
		/// </summary>
		public ISyncMetadata getSyncMetadata() { return null; }
		public void primeSyncMetadataRequest(bool throttled) { }
		public void reuseBookDetailForDownload(IBookDetails bookDetail) { }
		public void serializeSyncMetadataCache(string path) { }
		public void setMinSyncMetadataRequestInterval(int interval) { }
		public void synchronizeMetadataIfNeeded(IBooleanCallback callback, IStatusTracker statusTracker, bool throttled) { }
	}
}
