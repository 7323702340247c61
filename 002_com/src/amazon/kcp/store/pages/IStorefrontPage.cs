/*
 * Extends the base page with the store front: shortcuts to best sellers, top sellers, new and
 * noteworthy, editors' picks, recommendations and browsing, a search by expression, the store info
 * model and a model update event.
 */
using System;
using com.amazon.kcp.store.models;
using com.amazon.foundation;
using com.amazon.kcp.application;

namespace com.amazon.kcp.store.pages
{
	public interface IStorefrontPage : IBasePage
	{
		void bestSellers();
		
		void browsePage();
		
		void editorsPicks();
		
		IStoreInfoModel getStoreInfo();
		
		IEventProvider getUpdateModelEvent();
		
		void newNoteworthies();
		
		void recommendedForYou();
		
		void search(String searchExpression);
		
		void topSellers();
	}
}
