/*
 * Declares a browse node as a name, a long node id and a count.
 */
using System;

namespace com.amazon.kcp.store.models
{
	public interface IBrowseNode
	{
		int getCount();
		
		String getName();
		
		long getNodeId();
	}
}
