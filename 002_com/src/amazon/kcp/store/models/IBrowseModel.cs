/*
 * Extends the async model with one browse node's view: its long node id, the ancestor list with
 * its count, the child count, result list, root node and total book count, plus a root check and a
 * settable parent node name.
 */
using System;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store.models.Internal;

namespace com.amazon.kcp.store.models
{
	public interface IBrowseModel : IAsyncModel
	{
		int getAncestorCount();
		
		WebServiceObjectList getAncestorList();

		int getChildCount();
		
		long getNodeId();

		String getParentNodeName();
		
		WebServiceObjectList getResultList();

		BrowseNode getRootBrowseNode();

		int getTotalBooksCount();
		
		bool isRootBrowseNode();
		
		void setParentNodeName(String parentNodeName);
	}
}
