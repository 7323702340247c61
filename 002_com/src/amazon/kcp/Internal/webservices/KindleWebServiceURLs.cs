namespace com.amazon.kcp.Internal.webservices
{
	using KCPBuildInfo = com.amazon.kcp.Internal.KCPBuildInfo;
	using IStoreModel = com.amazon.kcp.store.IStoreModel;
	using WebserviceURL = com.amazon.foundation.Internal.WebserviceURL;

	/// <summary>
	/// This class can be used to modify the URLs used in the kindle webservice clients
	/// created during developement.
	/// </summary>
	/// <seealso cref= com.amazon.kcp.store.IStoreModel </seealso>
	/// <seealso cref= KindleStoreWebServiceClient </seealso>
	public class KindleWebServiceURLs
	{

		/// <returns> the URL used for getting best sellers data. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.internal.BestSellersWebservice#createBestSellersRequest </seealso>
		/// <seealso cref= IStoreModel#PAGE_TYPE_BEST_SELLERS </seealso>
		public static WebserviceURL getBestSellersURL()
		{
			// Store catalogue calls use a 30000 timeout, while CDE content and metric calls use
			// 120000 and metadata sync uses 240000, as passed to WebserviceURL.
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/NationalBestSellers", 30000);
		}

		/// <returns> the URL used for searching by browse node. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.SearchByBrowseNodeWebservice#createSearchByBrowseNodeRequest </seealso>
		/// <seealso cref= IStoreModel#PAGE_TYPE_BROWSE </seealso>
		public static WebserviceURL getBrowseInBrowseNodeURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/SearchByBrowseNode", 30000);
		}

		/// <returns> the URL used for creating a one click order. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.PurchaseWebservice#createPurchaseRequest </seealso>
		/// <seealso cref= com.amazon.kcp.store.models.PurchaseModel#PAGE_PURCHASE </seealso>
		public static WebserviceURL getBuyURL()
		{
			return new WebserviceURL(getSecureWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/Buy", 30000);
		}

		/// <returns> the URL used for getting getting customer reviews </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.CustomerReviewsWebservice#createCustomerReviewsRequest </seealso>
		public static WebserviceURL getCustomerReviewsURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/CustomerReviews", 30000);
		}

		public static WebserviceURL getDeregisterURL()
		{
			if (preprodFirs)
			{
				return new WebserviceURL("https://firs-preprod.example", "/FirsProxy/disownFiona", 30000);
			}
			return new WebserviceURL("https://firs.example", "/FirsProxy/disownFiona", 30000);
		}

		/// <returns> the URL used for getting book details. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.DetailsWebservice#createDetailsRequest </seealso>
		public static WebserviceURL getDetailsURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/ItemDetailPage", 30000);
		}

		/// <returns> the URL used for downloading books. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.DownloadBookWebservice#createDownloadBookRequest </seealso>
		public static WebserviceURL getDownloadBookURL()
		{
			if (preprodCde)
			{
				return new WebserviceURL("https://cde-preprod.example", "/FionaCDEServiceEngine/FSDownloadContent", 120000);
			}
			return new WebserviceURL("https://cde.example", "/FionaCDEServiceEngine/FSDownloadContent", 120000);
		}

		/// <returns> the URL used for getting editorial reviews. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.EditorialReviewsWebservice#createEditorialReviewsRequest </seealso>
		public static WebserviceURL getEditorialReviewsURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/EditorialReviews", 30000);
		}

		/// <returns> the URL used for getting Editor's picks data. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.EditorsPicksWebservice#createEditorsPicksRequest </seealso>
		/// <seealso cref= IStoreModel#PAGE_TYPE_EDITORS_PICKS </seealso>
		public static WebserviceURL getEditorsPicksURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/EditorsPicks", 30000);
		}

		/// <returns> the URL used for retrieving annotations from the cde server. </returns>
		public static WebserviceURL getGetAnnotationsURL()
		{
			if (preprodCde)
			{
				return new WebserviceURL("https://cde-preprod.example", "/FionaCDEServiceEngine/getAnnotations", 120000);
			}
			return new WebserviceURL("https://cde.example", "/FionaCDEServiceEngine/getAnnotations", 120000);
		}

		/// <returns> the URL used for getting getting browse nodes </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.GetBrowseNodesWebservice#createGetBrowseNodesRequest </seealso>
		public static WebserviceURL getGetBrowseNodesURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/GetBrowseNodes", 30000);
		}

		/// <summary>
		/// Returns WebservicesURL For Get Items
		/// </summary>
		public static WebserviceURL getGetItemsURL()
		{
			if (preprodTodo)
			{
				return new WebserviceURL("https://todo-preprod.example", "/FionaTodoListProxy/getItems", 30000);
			}
			return new WebserviceURL("https://todo.example", "/FionaTodoListProxy/getItems", 30000);
		}

		/// <returns> the URL used for getting New And Noteworthy data. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.NewAndNoteworthyWebservice#createNewAndNoteworthyRequest </seealso>
		/// <seealso cref= IStoreModel#PAGE_TYPE_NEW_AND_NOTEWORTHY </seealso>
		public static WebserviceURL getNewAndNoteworthyURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/NewAndNoteworthy", 30000);
		}

		/// <returns> the URL used for getting recommended for you data. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.RecommendedForYouWebservice#createRecommendedForYouRequest </seealso>
		/// <seealso cref= com.amazon.kcp.store.models.StoreModel#PAGE_RECOMMENDED_FOR_YOU </seealso>
		public static WebserviceURL getRecommendedForYouURL()
		{
			return new WebserviceURL(getSecureWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/Recommendations", 30000);
		}

		public static WebserviceURL getRegisterURL()
		{
			if (preprodFirs)
			{
				return new WebserviceURL("https://firs-preprod.example", "/FirsProxy/registerDevice", 30000);
			}
			return new WebserviceURL("https://firs.example", "/FirsProxy/registerDevice", 30000);
		}

		/// <summary>
		/// Returns WebservicesURL For Removing Todo
		/// </summary>
		public static WebserviceURL getRemoveTodoURL()
		{
			if (preprodTodo)
			{
				return new WebserviceURL("https://todo-preprod.example", "/FionaTodoListProxy/removeItems", 30000);
			}
			return new WebserviceURL("https://todo.example", "/FionaTodoListProxy/removeItems", 30000);
		}

		/// <returns> the URL used for searching by creator. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.SearchByAuthorWebservice#createSearchByAuthorRequest </seealso>
		/// <seealso cref= IStoreModel#PAGE_TYPE_AUTHOR </seealso>
		public static WebserviceURL getSearchByAuthorURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/SearchByAuthor", 30000);
		}

		/// <returns> the URL used for keyword searches. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.SearchWebservice#createSearchRequest </seealso>
		/// <seealso cref= IStoreModel#PAGE_TYPE_SEARCH_BY_KEYWORD </seealso>
		public static WebserviceURL getSearchURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/Search", 30000);
		}

		/// <summary>
		/// Use this method to return an appropriate base URL to use when submitting requests to
		/// the Kindle Store over a secure connection. If a store preprod site is requested, then
		/// the secure URL is returned. If a website preprod site is requested, then a regular
		/// secure URL is returned.
		/// </summary>
		/// <returns> A base URL pointing to Kindle Store over a secure connection. </returns>
		private static string getSecureWebsiteBaseUrl()
		{
			// Preprod store hosts are honoured only in DEBUG builds. The store preprod flag wins
			// over the website preprod flag, and every other case falls back to the production
			// host.
			if (KCPBuildInfo.DEBUG)
			{
				if (kindleStorePreprodWebsite)
				{
					return "https://store-preprod.example";
				}
				if (preprodWebsite)
				{
					return "https://preprod.example";
				}
			}
			return "https://store.example";
		}

		/// <summary>
		/// Returns Send Metric URL. Uses DET preprod URL if <seealso cref="#preprodDet"/> is true.
		/// </summary>
		public static WebserviceURL getSendMetricsURL()
		{
			if (preprodDet)
			{
				return new WebserviceURL("https://det-preprod.example", "/DeviceEventProxy/MessageLogServlet", 120000);
			}
			return new WebserviceURL("https://det.example", "/DeviceEventProxy/MessageLogServlet", 120000);
		}

		/// <returns> the URL used for retrieving sidecars from the cde server. </returns>
		public static WebserviceURL getSidecarURL()
		{
			// This and the unsigned sidecar URL return the same endpoint.
			if (preprodCde)
			{
				return new WebserviceURL("https://cde-preprod.example", "/FionaCDEServiceEngine/sidecar", 120000);
			}
			return new WebserviceURL("https://cde.example", "/FionaCDEServiceEngine/sidecar", 120000);
		}


		/// <returns> the URL used for getting getting Similarities data. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.SimilaritiesWebservice#createSimilaritiesRequest </seealso>
		/// <seealso cref= com.amazon.kcp.store.models.StoreModel#PAGE_SIMILARITIES </seealso>
		public static WebserviceURL getSimilaritiesURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/Similarities", 30000);
		}

		/// <returns> the URL used for getting storefront data. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.StorefrontWebservice#createStorefrontRequest </seealso>
		/// <seealso cref= IStoreModel#PAGE_TYPE_STOREFRONT </seealso>
		public static WebserviceURL getStorefrontURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/KindleStorefront", 30000);
		}

		/// <summary>
		/// Returns WebservicesURL For Sync Metadata
		/// </summary>
		public static WebserviceURL getSyncMetadataURL()
		{
			if (preprodTodo)
			{
				return new WebserviceURL("https://todo-preprod.example", "/FionaTodoListProxy/syncMetaData", 240000);
			}
			return new WebserviceURL("https://todo.example", "/FionaTodoListProxy/syncMetaData", 240000);
		}

		/// <returns> the URL used for getting top sellers data. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.TopSellersWebservice#createTopSellersRequest </seealso>
		/// <seealso cref= IStoreModel#PAGE_TYPE_TOP_SELLERS </seealso>
		public static WebserviceURL getTopSellersURL()
		{
			return new WebserviceURL(getWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/KindleTopSellers", 30000);
		}

		/// <returns> the URL used for trying books. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.service.TryWebservice#createTryRequest </seealso>
		/// <seealso cref= com.amazon.kcp.store.models.TryModel#PAGE_TRY </seealso>
		public static WebserviceURL getTryURL()
		{
			return new WebserviceURL(getSecureWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/TryASample", 30000);
		}

		public static WebserviceURL getUnBuyURL()
		{
			return new WebserviceURL(getSecureWebsiteBaseUrl(), "/gp/g7g/xml/list/V1/UnBuy", 30000);
		}

		/// <seealso cref= com.amazon.kcp.updater.webservices.internal.SidecarWebService#createSidecarRequest() </seealso>
		public static WebserviceURL getUnsignedSidecarURL()
		{
			if (preprodCde)
			{
				return new WebserviceURL("https://cde-preprod.example", "/FionaCDEServiceEngine/sidecar", 120000);
			}
			return new WebserviceURL("https://cde.example", "/FionaCDEServiceEngine/sidecar", 120000);
		}

		/// <returns> the url for uploading watermark images to the server. </returns>
		/// <seealso cref= com.amazon.kcp.store.webservices.server.internal.WatermarkingSnapshotServer </seealso>
		public static WebserviceURL getUploadWatermarkSnapshotURL()
		{
			// Both the base and the path are empty here, so this URL has no host.
			return new WebserviceURL("", "", 30000);
		}

		/// <summary>
		/// Use this method to return an appropriate base URL to use when submitting requests to
		/// the Kindle Store over a unsecure connection.
		/// </summary>
		/// <returns> A base URL pointing to Kindle Store over an unsecure connection. </returns>
		private static string getWebsiteBaseUrl()
		{
			// This follows the same selection rules as the secure base, but returns http hosts.
			if (KCPBuildInfo.DEBUG)
			{
				if (kindleStorePreprodWebsite)
				{
					return "http://store-preprod.example";
				}
				if (preprodWebsite)
				{
					return "http://preprod.example";
				}
			}
			return "http://store.example";
		}

		/// <summary>
		/// A static boolean used to modify urls to access the Kindle Store preproduction site
		/// </summary>
		public static bool kindleStorePreprodWebsite;

		/// <summary>
		/// A static boolean used to indicate whether to use CDE preprod servers in the library.
		/// </summary>
		public static bool preprodCde;

		/// <summary>
		/// A static boolean used to indicate whether to use the preproduction url for the DET server.
		/// </summary>
		public static bool preprodDet;

		/// <summary>
		/// A static boolean used to indicate whether to use FirS preprod servers in the library.
		/// </summary>
		public static bool preprodFirs;

		/// <summary>
		/// A static boolean used to indicate whether to use todo preprop servers in the library
		/// </summary>
		public static bool preprodTodo;

		/// <summary>
		/// A static boolean used to modify urls to access the preproduction website
		/// </summary>
		public static bool preprodWebsite;
	}

}
