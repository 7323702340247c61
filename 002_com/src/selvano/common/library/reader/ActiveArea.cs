using com.selvano.common.parser;
using com.selvano.common.parser.javascript;

namespace com.selvano.common.library.reader
{
	/// <summary>
	/// An area of a page the reader can select: a link, an image, a title or an annotation. It
	/// covers the page objects from begin to end (indexes in the page's element list; end is -1
	/// while the area is open). The type values are the BookViewManager.ObjectSelection kinds.
	/// </summary>
	public class ActiveArea
	{
		public const int LINK_POSITION = 0;
		public const int LINK_EXTERNAL = 1;
		public const int LINK_IMAGE = 3;
		public const int LINK_INDEX = 4;
		public const int IMAGE = 5;
		public const int TITLE = 6;
		public const int LINK_PHONE = 7;
		public const int LINK_BACK = 8;
		public const int ANNOTATION = 12;

		/// <summary>
		/// Cut-info bits: the area started on an earlier page, or goes on past this page.
		/// </summary>
		public const int CUTTING_INFO_BEGINNING_ON_PAGE = 1;
		public const int CUTTING_INFO_ENDING_NOT_ON_PAGE = 2;

		private AnnotationItem annotation;
		private int begin = -1;
		private string caption1;
		private string caption2;
		private int cutInfo;
		private int displayableAnnotationNumber;
		private int end = -1;
		private string extLink;
		private int imageRecordIndex = -1;
		private string indexName;
		private string keyIndexName;
		private string keyName;
		private string phoneNumber;
		private int position = -1;
		private string title;
		private int type;

		public ActiveArea(int type)
		{
			this.type = type;
		}

		/// <summary>
		/// Reads the attributes of a link tag and sets the kind of link: a position in the book
		/// (filepos), an image (recindex), a web or mail address, a phone number, or a script that
		/// goes back or searches an index. Returns false when the tag is no link.
		/// </summary>
		public bool computeLink(AttributeStack attributeStack)
		{
			int filePosition = attributeStack.attributeIntValue(TagAndAttributeStack.ATTRIB_POSITION);
			if (filePosition >= 0)
			{
				type = LINK_POSITION;
				position = filePosition;
				return true;
			}
			int recordIndex = attributeStack.attributeIntValue(AttributeID.RECINDEX);
			if (recordIndex >= 0)
			{
				type = LINK_IMAGE;
				imageRecordIndex = recordIndex;
				return true;
			}
			string href = attributeStack.attributeStringValue(AttributeID.HREF);
			if (href == null || href.Length == 0)
			{
				return false;
			}
			string lower = href.ToLowerInvariant();
			if (lower.StartsWith("tel:"))
			{
				type = LINK_PHONE;
				phoneNumber = href.Substring(4);
				return true;
			}
			if (lower.StartsWith("javascript:"))
			{
				return computeScript(href.Substring(11));
			}
			if (lower.StartsWith("http:") || lower.StartsWith("https:") || lower.StartsWith("mailto:") || lower.StartsWith("ftp:"))
			{
				type = LINK_EXTERNAL;
				extLink = href;
				return true;
			}
			return false;
		}

		private bool computeScript(string script)
		{
			JavaScriptFunction function = new JavaScriptFunctionCallParser(script).getJavaScriptFunction();
			if (function == null)
			{
				return false;
			}
			if (function is HistoryBackFunction)
			{
				type = LINK_BACK;
				return true;
			}
			if (function.isIndexSearchFunction())
			{
				IndexSearchFunction search = (IndexSearchFunction)function;
				indexName = search.getIndexName();
				caption1 = search.getCaption1();
			}
			else if (function.isFilteredIndexSearchFunction())
			{
				FilteredIndexSearchFunction search = (FilteredIndexSearchFunction)function;
				indexName = search.getIndexName();
				keyIndexName = search.getKeyIndexName();
				caption1 = search.getCaption1();
				caption2 = search.getCaption2();
			}
			else if (function.isCondIndexSearchFunction())
			{
				CondIndexSearchFunction search = (CondIndexSearchFunction)function;
				indexName = search.getIndexName();
				keyIndexName = search.getKeyIndexName();
				keyName = search.getKeyName();
				caption1 = search.getCaption1();
				caption2 = search.getCaption2();
			}
			else
			{
				return false;
			}
			type = LINK_INDEX;
			return true;
		}

		public void computeTitle(string title)
		{
			this.title = title;
		}

		public int getActiveAreaCutInfo()
		{
			return cutInfo;
		}

		public AnnotationItem getAnnotationCallback()
		{
			return annotation;
		}

		public int getBegin()
		{
			return begin;
		}

		public string getCaption1()
		{
			return caption1;
		}

		public string getCaption2()
		{
			return caption2;
		}

		public int getDisplayableAnnotationNumber()
		{
			return displayableAnnotationNumber;
		}

		public int getEnd()
		{
			return end;
		}

		public string getExtLink()
		{
			return extLink;
		}

		/// <summary>
		/// The kind the area is opened and closed under: every link kind counts as a link, the
		/// other kinds as themselves.
		/// </summary>
		public int getGenericType()
		{
			switch (type)
			{
				case IMAGE:
				case TITLE:
				case ANNOTATION:
					return type;
				default:
					return LINK_POSITION;
			}
		}

		public int getImageRecordIndex()
		{
			return imageRecordIndex;
		}

		public string getIndexName()
		{
			return indexName;
		}

		public string getKeyIndexName()
		{
			return keyIndexName;
		}

		public string getKeyName()
		{
			return keyName;
		}

		public string getPhoneNumber()
		{
			return phoneNumber;
		}

		/// <summary>
		/// The book position a position link leads to.
		/// </summary>
		public int getPosition()
		{
			return position;
		}

		public string getTitle()
		{
			return title;
		}

		public int getType()
		{
			return type;
		}

		public bool isEndingOnPage()
		{
			return (cutInfo & CUTTING_INFO_ENDING_NOT_ON_PAGE) == 0;
		}

		public void setActivAreaCuttingInfo(int cutInfo)
		{
			this.cutInfo = cutInfo;
		}

		public void setAnnotationCallback(AnnotationItem annotation)
		{
			this.annotation = annotation;
		}

		public void setBegin(int begin)
		{
			this.begin = begin;
		}

		public void setDisplayableAnnotationNumber(int number)
		{
			displayableAnnotationNumber = number;
		}

		public void setEnd(int end)
		{
			this.end = end;
		}

		/// <summary>
		/// An area carried onto a new page starts again at the given page object and is open until
		/// its closing tag.
		/// </summary>
		public void setNewFlowPosition(int pageObjectIndex)
		{
			begin = pageObjectIndex;
			end = -1;
		}
	}
}
