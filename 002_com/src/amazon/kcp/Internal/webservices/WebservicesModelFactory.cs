using System.Collections.Generic;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;

namespace com.amazon.kcp.Internal.webservices
{
	/// <summary>
	/// Hands out the store's models, one per browse node, per book's reviews and per book's
	/// details, so the command that fills a model and the page that shows it share the instance.
	/// </summary>
	public class WebservicesModelFactory
	{
		private readonly Dictionary<long, CBrowseModel> browseModels = new Dictionary<long, CBrowseModel>();
		private readonly Dictionary<string, CReviewsModel> reviewsModels = new Dictionary<string, CReviewsModel>();
		private readonly Dictionary<string, CDetailsModel> detailsModels = new Dictionary<string, CDetailsModel>();
		private IStoreInfoModel storeInfoModel;

		public CBrowseModel getBrowseModel(long nodeId)
		{
			CBrowseModel model;
			if (!browseModels.TryGetValue(nodeId, out model))
			{
				model = new CBrowseModel(nodeId);
				browseModels[nodeId] = model;
			}
			return model;
		}

		/// <summary>
		/// The details model of the book's ASIN; a new one starts with the ASIN and title given.
		/// </summary>
		public CDetailsModel getDetailsModel(IBookInfo bookInfo)
		{
			CDetailsModel model;
			if (!detailsModels.TryGetValue(bookInfo.getAsin(), out model))
			{
				model = new CDetailsModel();
				model.setAsin(bookInfo.getAsin());
				model.setTitle(bookInfo.getTitle());
				detailsModels[bookInfo.getAsin()] = model;
			}
			return model;
		}

		/// <summary>
		/// The reviews model of the ASIN; a new one asks for pages of pageSize reviews.
		/// </summary>
		public CReviewsModel getReviewsModel(string asin, int pageSize)
		{
			CReviewsModel model;
			if (!reviewsModels.TryGetValue(asin, out model))
			{
				model = new CReviewsModel();
				model.setAsin(asin);
				model.setPageSize(pageSize);
				reviewsModels[asin] = model;
			}
			return model;
		}

		/// <summary>
		/// Store-wide figures, read from the top browse node.
		/// </summary>
		public IStoreInfoModel getStoreInfoModel()
		{
			if (storeInfoModel == null)
			{
				storeInfoModel = new StoreInfoModel(getBrowseModel(0L));
			}
			return storeInfoModel;
		}
	}
}
