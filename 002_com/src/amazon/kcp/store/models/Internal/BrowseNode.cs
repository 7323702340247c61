/*
 * Holds one browse node's name, count and node id. The constructor starts it empty through
 * empty(), which sets a null name and zeros. cloneModel copies the three fields into a new
 * instance, so changing the clone's fields does not touch the original.
 */
using com.amazon.kcp.Internal.webservices;

namespace com.amazon.kcp.store.models.Internal
{
	public class BrowseNode : WebServiceModel, IBrowseNode
	{
		private int count;
		private string name;
		private long nodeId;

		public BrowseNode()
		{
			empty();
		}

		public BrowseNode cloneModel()
		{
			var node = new BrowseNode();
			node.setName(name);
			node.setCount(count);
			node.setNodeId(nodeId);
			return node;
		}

		public void empty()
		{
			setName(null);
			setCount(0);
			setNodeId(0L);
		}

		public virtual int getCount()
		{
			return count;
		}

		public virtual string getName()
		{
			return name;
		}

		public virtual long getNodeId()
		{
			return nodeId;
		}

		public void setCount(int count_0)
		{
			count = count_0;
		}
		
        public void setName(string name_0)
		{
			name = name_0;
		}

		public void setNodeId(long nodeId_0)
		{
			nodeId = nodeId_0;
		}
	}
}
