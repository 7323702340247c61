/*
 * A link action that holds either an href or a page with an object id. getInfo reports the link as
 * direct or menu, along with whichever of href, page and id are set. run hands the href back to
 * the caller, or saves the viewer's location and moves it to the page.
 */
using System;

namespace com.amazon.topaz.Internal.layout
{
	using Integer = System.Convert;
	using Internal = com.amazon.foundation.util.Internal;

	public sealed class FollowLinkCallback : Callback
	{
		private static string DEFAULT_LABEL = "Go To Link";
		private static string HREF = "href";
		private static string ID = "id";
		private static string LABEL_PREFIX = "Go to ";
		private static string LINKTYPE_DIRECT = "direct";
		private static string LINKTYPE_MENU = "menu";
		private static string PAGE = "page";
		private bool _direct;
		private string _href;
		private int _objid;
		private int _page;

		public FollowLinkCallback(string href, string title) : base(title, FollowLinkCallback.LABEL_PREFIX + href)
		{
			_page = -1;
			_objid = -1;
			_href = href;
			_direct = true;
		}

		public FollowLinkCallback(int page, int obj, string title, bool direct) : base(title, FollowLinkCallback.DEFAULT_LABEL)
		{
			_page = page;
			_objid = obj;
			_href = TopazStrings.EMPTY;
			_direct = direct;
		}

		public override Callback.Info getInfo()
		{
			string linkType;
			if (_direct)
			{
				linkType = LINKTYPE_DIRECT;
			}
			else
			{
				linkType = LINKTYPE_MENU;
			}
			Internal.TreeMap valueMap = new Internal.TreeMap(Internal.BinaryTree.getStringComparator());
			if (_href.Length != 0)
			{
				valueMap.put(HREF, _href);
			}
			// -1 marks an unset page or id, so negative values stay out of the map.
			if (_page >= 0)
			{
				valueMap.put(PAGE, Integer.ToString(_page));
			}
			if (_objid >= 0)
			{
				valueMap.put(ID, Integer.ToString(_objid));
			}
			return new Callback.Info(linkType, valueMap);
		}

		public override string run(Viewer view)
		{
			// With no page, the href is returned for the caller to act on. The page path instead
			// returns an empty string.
			if (!(_page >= 0))
			{
				return _href;
			}
			else
			{
				view.pushLocation(); // Doesn't matter whether the link is direct or not; return happens based on the history stack
				view.setPage(_page);
				// Only ids above 0 set a start id, while getInfo lists any id from 0 up.
				if (_objid > 0)
				{
					view.setStartID(_objid);
				}
				return TopazStrings.EMPTY; // task done
			}
		}
	}
}
