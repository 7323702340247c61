using System.Collections.Generic;
using com.selvano.common.library.reader.bookreader;
using com.selvano.common.library.reader.indexes;
using com.selvano.common.log;

namespace com.selvano.common.library.reader
{
	/// <summary>
	/// The table of contents of a book, read from its TOC index. Each entry gives its start
	/// position and length in the book, its title and level, and links to its parent and to its
	/// first and last children; entries come in reading order. An optional naming table gives
	/// the names of further tags of the entries.
	/// </summary>
	public class TOCIndexControl : TOC
	{
		private IndexEntryControl control;
		private int embedBase;
		private Index index;
		private List<TOCItemImpl> items = new List<TOCItemImpl>();
		private IndexEntryControl namingControl;
		private int tocIndexId;

		/// <summary>
		/// Reads every entry of the TOC index of the book.
		/// </summary>
		public void setIndex(Index tocIndex, string eBookIdentifier)
		{
			index = tocIndex;
			control = new IndexEntryControl(tocIndex);
			IndexEntryControlData tags = IndexEntryControlData.theOne();
			items = new List<TOCItemImpl>();
			IndexState state = new IndexState();
			while (tocIndex.isCurrentStateValid(state))
			{
				string title = control.getTaggedStringValue(state, tags.XTAG_TOC_TITLE);
				if (title == null)
				{
					title = tocIndex.getEntryText(state);
				}
				items.Add(new TOCItemImpl(this, eBookIdentifier, items.Count, control.getTaggedIntegerValue(state, tags.XTAG_TOC_POSITION),
					control.getTaggedIntegerValue(state, tags.XTAG_TOC_LENGTH), title, System.Math.Max(0, control.getTaggedIntegerValue(state, tags.XTAG_TOC_LEVEL)),
					control.getTaggedStringValue(state, tags.XTAG_TOC_CLASS), control.getTaggedIntegerValue(state, tags.XTAG_TOC_PARENT),
					control.getTaggedIntegerValue(state, tags.XTAG_TOC_FIRSTCHILD), control.getTaggedIntegerValue(state, tags.XTAG_TOC_LASTCHILD)));
				if (!tocIndex.setNextState(state))
				{
					break;
				}
			}
			Log.log(Log.LOG_INFORMATION, "TOC of " + eBookIdentifier + ": " + items.Count + " entries");
		}

		/// <summary>
		/// The naming table maps tag names to the tags of the index numbered tocIndexId (relative to
		/// the book's first index); binary tag values are numbers of records counted from
		/// embedBase.
		/// </summary>
		public void setNamingTable(Index namingIndex, int embedBase, int tocIndexId)
		{
			namingControl = new IndexEntryControl(namingIndex);
			this.embedBase = embedBase;
			this.tocIndexId = tocIndexId;
		}

		public TOCItem getFirstChild(TOCItem parent)
		{
			return getItem(((TOCItemImpl)parent).firstChild);
		}

		public TOCItem getFirstTocSection()
		{
			foreach (TOCItemImpl item in items)
			{
				if (item.isSection())
				{
					return item;
				}
			}
			return null;
		}

		public TOCItem getFirstTocTarget()
		{
			foreach (TOCItemImpl item in items)
			{
				if (item.isTarget())
				{
					return item;
				}
			}
			return null;
		}

		public TOCItem getLastChild(TOCItem parent)
		{
			return getItem(((TOCItemImpl)parent).lastChild);
		}

		/// <summary>
		/// The next entry of the same kind in reading order, whatever its level.
		/// </summary>
		public TOCItem getNext(TOCItem section)
		{
			TOCItemImpl item = (TOCItemImpl)section;
			for (int i = item.entryNumber + 1; i < items.Count; i++)
			{
				if (items[i].isSection() == item.isSection())
				{
					return items[i];
				}
			}
			return null;
		}

		public TOCItem getNextSibling(TOCItem section)
		{
			TOCItemImpl item = (TOCItemImpl)section;
			for (int i = item.entryNumber + 1; i < items.Count && items[i].getLevel() >= item.getLevel(); i++)
			{
				if (items[i].getLevel() == item.getLevel() && items[i].parent == item.parent)
				{
					return items[i];
				}
			}
			return null;
		}

		public TOCItem getParent(TOCItem child)
		{
			return getItem(((TOCItemImpl)child).parent);
		}

		public TOCItem getPrevious(TOCItem section)
		{
			TOCItemImpl item = (TOCItemImpl)section;
			for (int i = item.entryNumber - 1; i >= 0; i--)
			{
				if (items[i].isSection() == item.isSection())
				{
					return items[i];
				}
			}
			return null;
		}

		public TOCItem getPreviousSibling(TOCItem section)
		{
			TOCItemImpl item = (TOCItemImpl)section;
			for (int i = item.entryNumber - 1; i >= 0 && items[i].getLevel() >= item.getLevel(); i--)
			{
				if (items[i].getLevel() == item.getLevel() && items[i].parent == item.parent)
				{
					return items[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The section the position is in: the last section (in reading order) starting at or
		/// before it.
		/// </summary>
		public TOCItem getSectionFromPosition(EBook eBook, int position)
		{
			TOCItemImpl found = null;
			foreach (TOCItemImpl item in items)
			{
				if (item.isSection() && item.getStartPosition() >= 0 && item.getStartPosition() <= position
					&& (found == null || item.getStartPosition() >= found.getStartPosition()))
				{
					found = item;
				}
			}
			return found;
		}

		public bool isLeaf(TOCItem section)
		{
			return ((TOCItemImpl)section).firstChild < 0;
		}

		internal sbyte[][] getNamedTagBinary(TOCItemImpl item, string id)
		{
			int[] values = getNamedTagValues(item, id);
			if (values == null)
			{
				return null;
			}
			sbyte[][] records = new sbyte[values.Length][];
			for (int i = 0; i < values.Length; i++)
			{
				records[i] = index.getRecord(embedBase + values[i] - 1);
			}
			return records;
		}

		internal string[] getNamedTagString(TOCItemImpl item, string id)
		{
			int[] values = getNamedTagValues(item, id);
			if (values == null)
			{
				return null;
			}
			string[] strings = new string[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				char[] pooled = index.getPooledString(values[i]);
				strings[i] = pooled == null ? null : new string(pooled);
			}
			return strings;
		}

		private TOCItem getItem(int entryNumber)
		{
			return entryNumber >= 0 && entryNumber < items.Count ? items[entryNumber] : null;
		}

		/// <summary>
		/// The values of the tag the naming table gives the name id for the TOC index.
		/// </summary>
		private int[] getNamedTagValues(TOCItemImpl item, string id)
		{
			if (namingControl == null || id == null)
			{
				return null;
			}
			int tag = namingControl.getNamedKeyLinkingColunm(id, tocIndexId);
			if (tag < 0)
			{
				return null;
			}
			IndexState state = index.followXlink(item.entryNumber);
			return state == null ? null : control.getTaggedIntegerValueArray(state, tag);
		}
	}
}
