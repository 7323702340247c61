using com.amazon.system.drawing;
using com.amazon.topaz.exception;
using com.amazon.topaz.Internal.binxml;
using com.amazon.topaz.Internal.drawing;
using com.amazon.topaz.Internal.layout;

namespace com.amazon.topaz.Internal.book
{
	/// <summary>
	/// Marks where a link opens or closes in the flow of a page. It takes no room and draws
	/// nothing; an opening link carries the callback that follows it, resolved from its row of a
	/// links table on first use.
	/// </summary>
	public sealed class Link : Drawable
	{
		private Callback callback;
		private readonly bool isClose;
		private LinkResolver resolver;
		private readonly string title;

		private Link(int pageNum, int id, string title, bool isClose, LinkResolver resolver)
			: base(pageNum, id, new Rectangle(), 0, -1)
		{
			this.title = title;
			this.isClose = isClose;
			this.resolver = resolver;
		}

		/// <summary>
		/// Builds the link for one row of a links table, at the given page and location.
		/// </summary>
		public static Link resolve(TPZBook book, int pageNum, int id, Table linkTable, int row, bool close)
		{
			string title = TopazStrings.EMPTY;
			if (linkTable.getColNum(book.dict.TABLECOL_TITLE) >= 0 && row >= 0 && row < linkTable.size())
			{
				title = linkTable.getString(row, book.dict.TABLECOL_TITLE);
			}
			return new Link(pageNum, id, title, close, new LinkResolver(book, linkTable, row));
		}

		public bool close()
		{
			return isClose;
		}

		public override void draw(Canvas c, Rectangle target)
		{
		}

		public Callback getCallback()
		{
			if (callback == null && resolver != null)
			{
				callback = resolver.resolve(title);
				resolver = null;
			}
			return callback;
		}

		public sealed class InnerBuilder : Drawable.Builder
		{
			private bool isClose;
			private LinkResolver resolver;
			private readonly string title;

			/// <summary>
			/// The link ID says which row of the page's links table the link uses; the resolver
			/// set later is built for that row.
			/// </summary>
			public InnerBuilder(Drawable.DrawableId id, string title, int linkId) : base(id)
			{
				this.title = title;
			}

			public override Drawable build()
			{
				return new Link(getPageNum(), getID(), title, isClose, resolver);
			}

			public void setClose(bool isClose)
			{
				this.isClose = isClose;
			}

			public void setResolver(LinkResolver resolver)
			{
				this.resolver = resolver;
			}
		}

		/// <summary>
		/// Turns a row of a links table into the callback that follows the link. The row's type
		/// says what it points at: "external" an href; "page" a page number; "id" a location;
		/// "container" or "drawable" the row of a container or drawable on a page. A rel of
		/// "popup" shows a linked container as a popup instead of going there, and a rel of "menu"
		/// makes the link an indirect (menu) one.
		/// </summary>
		public sealed class LinkResolver
		{
			private readonly TPZBook book;
			private readonly int row;
			private readonly Table table;

			public LinkResolver(TPZBook book, Table table, int row)
			{
				this.book = book;
				this.table = table;
				this.row = row;
			}

			private int getInt(Dictionary.StringID col)
			{
				return table.getColNum(col) >= 0 ? table.getInt(row, col) : 0;
			}

			private string getString(Dictionary.StringID col)
			{
				return table.getColNum(col) >= 0 ? table.getString(row, col) : TopazStrings.EMPTY;
			}

			public Callback resolve(string title)
			{
				Dictionary dict = book.dict;
				if (row < 0 || row >= table.size())
				{
					throw new UnhandledLinkTypeException("No link in row " + row);
				}
				string type = getString(dict.TABLECOL_TYPE);
				string rel = getString(dict.TABLECOL_REL);
				bool direct = !TopazStrings.LINKREL_MENU.Equals(rel);
				if (TopazStrings.LINKTYPE_EXTERNAL.Equals(type))
				{
					return new FollowLinkCallback(getString(dict.TABLECOL_HREF), title);
				}
				if (TopazStrings.LINKTYPE_PAGE.Equals(type))
				{
					return new FollowLinkCallback(getInt(dict.TABLECOL_PAGE), 0, title, direct);
				}
				if (TopazStrings.LINKTYPE_ID.Equals(type))
				{
					int id = getInt(dict.TABLECOL_ID);
					return new FollowLinkCallback(book.pageForID(id), id, title, direct);
				}
				int pageNum = getInt(dict.TABLECOL_PAGE);
				Page page = book.getPage(pageNum);
				if (page != null && TopazStrings.LINKTYPE_CONTAINER.Equals(type))
				{
					Container target = page.getContainerForRow(getInt(dict.TABLECOL_ROW));
					if (TopazStrings.LINKREL_POPUP.Equals(rel))
					{
						ShowPopupCallback popup = new ShowPopupCallback(title);
						popup.addItem(target);
						return popup;
					}
					return new FollowLinkCallback(pageNum, target.firstID(), title, direct);
				}
				if (page != null && TopazStrings.LINKTYPE_DRAWABLE.Equals(type))
				{
					Drawable target = page.getDrawableForRow(getInt(dict.TABLECOL_ROW));
					return new FollowLinkCallback(pageNum, target.getID(), title, direct);
				}
				throw new UnhandledLinkTypeException("Link type '" + type + "' in row " + row);
			}
		}
	}
}
