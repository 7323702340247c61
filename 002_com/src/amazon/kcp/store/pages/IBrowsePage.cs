/*
 * Declares a browse page over an IBrowseModel that opens a child browse node or runs a search from
 * an expression.
 */
using System;
using com.amazon.kcp.store.models;
using com.amazon.kcp.application;

namespace com.amazon.kcp.store.pages
{
	public interface IBrowsePage : IAsyncPage
	{

		IBrowseModel getModel();
		
		void openBrowseNode(IBrowseNode node);
		
		void search(String searchExpression);
	}
}
