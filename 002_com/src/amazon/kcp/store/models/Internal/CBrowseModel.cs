using com.amazon.kcp.Internal.webservices;

namespace com.amazon.kcp.store.models.Internal
{
	/// <summary>
	/// One store browse node: its child nodes (the result list) and its ancestors as the browse
	/// nodes web service returns them, with their counts. Node 0 is the top of the store.
	/// </summary>
	public class CBrowseModel : CAsyncModel, IBrowseModel
	{
		private int ancestorCount;
		private WebServiceObjectList ancestorList;
		private int childCount;
		private long nodeId;
		private string parentNodeName;
		private WebServiceObjectList resultList;
		private BrowseNode rootBrowseNode;
		private int totalBooksCount;

		public CBrowseModel(long nodeId)
		{
			this.nodeId = nodeId;
			this.resultList = new WebServiceObjectList();
			this.ancestorList = new WebServiceObjectList();
			this.rootBrowseNode = new BrowseNode();
			this.rootBrowseNode.setNodeId(nodeId);
			empty();
		}

		/// <summary>
		/// Clears the children, the ancestors and their counts; the node, its name and its book
		/// count stay.
		/// </summary>
		public override void empty()
		{
			resultList.empty();
			ancestorList.empty();
			childCount = 0;
			ancestorCount = 0;
			base.empty();
		}

		public int getAncestorCount()
		{
			return ancestorCount;
		}

		public WebServiceObjectList getAncestorList()
		{
			return ancestorList;
		}

		public int getChildCount()
		{
			return childCount;
		}

		public long getNodeId()
		{
			return nodeId;
		}

		public string getParentNodeName()
		{
			return parentNodeName;
		}

		public WebServiceObjectList getResultList()
		{
			return resultList;
		}

		/// <summary>
		/// The node itself, with its name and book count, listed beside its children so that its
		/// own books can be opened.
		/// </summary>
		public BrowseNode getRootBrowseNode()
		{
			return rootBrowseNode;
		}

		public int getTotalBooksCount()
		{
			return totalBooksCount;
		}

		public override bool hasResults()
		{
			return resultList.getCount() > 0;
		}

		public bool isRootBrowseNode()
		{
			return nodeId == 0L;
		}

		public void setAncestorCount(int ancestorCount)
		{
			this.ancestorCount = ancestorCount;
			changeEvent.notifyListeners();
		}

		public void setChildCount(int childCount)
		{
			this.childCount = childCount;
			changeEvent.notifyListeners();
		}

		public void setParentNodeName(string parentNodeName)
		{
			this.parentNodeName = parentNodeName;
			rootBrowseNode.setName(parentNodeName);
			changeEvent.notifyListeners();
		}

		public void setTotalBooksCount(int totalBooksCount)
		{
			this.totalBooksCount = totalBooksCount;
			rootBrowseNode.setCount(totalBooksCount);
			changeEvent.notifyListeners();
		}
	}
}
