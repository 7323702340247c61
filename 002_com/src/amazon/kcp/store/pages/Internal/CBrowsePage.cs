/*
 * Store page for one browse node. The constructor fetches the browse model for the node id from
 * the store's model factory. Both actions build a browse-node or search command against the store
 * and web connector, then run it.
 */
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.store.Internal.commands;
using com.amazon.kcp.store.models;

namespace com.amazon.kcp.store.pages.Internal
{
	public class CBrowsePage : CAsyncPage, IBrowsePage , IAsyncPage , IBasePage 
	{
		public CBrowsePage(IKindleApplicationController applicationController, long nodeId) : base(applicationController, applicationController.kindleStore().getModelFactory().getBrowseModel(nodeId))
		{
		}

		public virtual IBrowseModel getModel()
		{
			return (IBrowseModel) getAsyncModel();
		}

		public virtual void openBrowseNode(IBrowseNode browseNode)
		{
			bool isTop;

			// Reopening the model's own root node is never flagged as top; any other node is
			// flagged top only when the current model is at its root.
			if (browseNode.Equals(getModel().getRootBrowseNode()))
			{
				isTop = false;
			}
			else
			{
				isTop = getModel().isRootBrowseNode();
			}

			new CBrowseNodeCommand(applicationController.kindleStore(), applicationController.getWebConnector(),
			    browseNode.getName(), browseNode.getNodeId(), isTop).execute();
		}

		public virtual void search(string searchTerm)
		{
			new CSearchCommand(applicationController.kindleStore(), applicationController.getWebConnector(), searchTerm).execute();
		}
	}
}
