using System.Collections.Generic;
using System.IO;
using com.amazon.winphone.util;

namespace com.selvano.common.parser
{
	/// <summary>
	/// The tags open at a point of the book, with their attributes and positions (the position
	/// just after each tag), as layout keeps them from page to page. While it saves closed tags
	/// (between startSavingClosedTags and stopSavingClosedTags), every tag closed is kept with
	/// the position it closed at, so the stack open at any position of that range can be given
	/// back by getTagAndAttributeStackAt.
	/// </summary>
	public class TagAndAttributeStack : TagAndAttributeStackData
	{
		public const short TAG_Stack_Request_HTML = TagID.HTML;
		public const short TAG_Stack_Request_BODY = TagID.BODY;
		public const short TAG_Stack_Request_HEAD = TagID.HEAD;
		public const short TAG_Stack_Request_OP = TagID.A;
		public const short TAG_Stack_Request_REFERENCE = TagID.REFERENCE;

		public const short ATTRIB_TITLE = AttributeID.TITLE;
		public const short ATTRIB_TYPE = AttributeID.TYPE;
		public const short ATTRIB_POSITION = AttributeID.FILEPOS;
		public const short ATTRIB_ONLOAD = AttributeID.ONLOAD;

		private const int INITIAL_SIZE = 16;

		/// <summary>
		/// A tag closed while saving: open from position open (included) to close (excluded).
		/// </summary>
		private class ClosedTag
		{
			internal short tag;
			internal AttributeStack attributes;
			internal int open;
			internal int close;
		}

		private List<ClosedTag> closedTags = new List<ClosedTag>();
		/// <summary>The range of positions the stack can be given back for; -1 when none.</summary>
		private int knownFrom = -1;
		private int knownTo = -1;
		private bool saving;
		/// <summary>Where a continued saving resumes (see continueSavingClosedTags), or -1.</summary>
		private int continueAt = -1;
		private int lastTagPosition = -1;

		public TagAndAttributeStack()
			: base(INITIAL_SIZE)
		{
		}

		/// <param name="withSavedTags">whether the copy also gets the closed tags saved and the
		/// range of positions they cover</param>
		public TagAndAttributeStack(TagAndAttributeStack toCopy, bool withSavedTags)
			: base(toCopy)
		{
			lastTagPosition = toCopy.lastTagPosition;
			if (withSavedTags)
			{
				closedTags.AddRange(toCopy.closedTags);
				knownFrom = toCopy.knownFrom;
				knownTo = toCopy.knownTo;
				saving = toCopy.saving;
				continueAt = toCopy.continueAt;
			}
		}

		/// <summary>
		/// Loads a stack written by saveState.
		/// </summary>
		public TagAndAttributeStack(sbyte[] saved)
			: base(saved)
		{
			setLastPositionToLastSeenTagPosition();
		}

		public new void addTag(short tag, AttributeStack attributeStack, int position)
		{
			base.addTag(tag, attributeStack, position);
			tagEvent(position);
		}

		/// <summary>
		/// Closes the topmost open tag of this kind and the tags above it; a tag that is not
		/// open is ignored.
		/// </summary>
		public void closeTag(short tag, int position)
		{
			int i = size() - 1;
			while (i >= 0 && tagElementAt(i) != tag)
				i--;
			if (i >= 0)
			{
				if (saving)
				{
					for (int k = size() - 1; k >= i; k--)
					{
						ClosedTag closed = new ClosedTag();
						closed.tag = (short)tagElementAt(k);
						closed.attributes = attributeStackAt(k);
						closed.open = tagElementPositionAt(k);
						closed.close = position;
						closedTags.Add(closed);
					}
				}
				removeFrom(i);
			}
			tagEvent(position);
		}

		private void tagEvent(int position)
		{
			lastTagPosition = position;
			if (saving)
			{
				if (position > knownTo)
					knownTo = position;
			}
			else
			{
				forgetSavedTags();
			}
		}

		private void forgetSavedTags()
		{
			closedTags.Clear();
			knownFrom = knownTo = -1;
		}

		/// <summary>
		/// Removes the tags from index i up.
		/// </summary>
		private void removeFrom(int i)
		{
			if (i >= nbTags)
				return;
			int strings = 0;
			for (int j = i; j < nbTags; j++)
				strings += codeToStrAttrSize(tagAndAttributeStack[getArrayIndexOfTag(j)]);
			strAttrStack.pop(strings);
			topTagIndex = getArrayIndexOfTag(i);
			nbTags = i;
		}

		/// <summary>
		/// Keeps the tags from the bottom up to index i (included).
		/// </summary>
		public void returnToTagElementAt(int i)
		{
			removeFrom(i + 1);
		}

		/// <summary>
		/// Starts keeping the tags closed from position on. When the stack already stands at
		/// position, as after continueSavingClosedTags, what it knew before is kept.
		/// </summary>
		public void startSavingClosedTags(int position)
		{
			if (!(knownFrom >= 0 && (position == knownTo || position == continueAt)))
			{
				forgetSavedTags();
				knownFrom = position;
			}
			knownTo = position;
			continueAt = -1;
			saving = true;
		}

		public void stopSavingClosedTags(int position)
		{
			if (knownFrom >= 0 && position > knownTo)
				knownTo = position;
			saving = false;
		}

		/// <summary>
		/// Prepares layout to go on from resumePosition with this stack while what it knows is
		/// narrowed to the positions from begin on (the page now starts there).
		/// </summary>
		public void continueSavingClosedTags(int begin, int resumePosition)
		{
			if (knownFrom < 0)
				return;
			if (begin > knownFrom)
			{
				knownFrom = begin;
				closedTags.RemoveAll(c => c.close <= begin);
			}
			continueAt = resumePosition;
		}

		public bool knowsTagAndAttributeStackAt(int position)
		{
			return knownFrom >= 0 && position >= knownFrom && position <= knownTo;
		}

		/// <summary>
		/// The stack of the tags open at position, or null when position is outside the range
		/// this stack knows.
		/// </summary>
		public TagAndAttributeStack getTagAndAttributeStackAt(int position)
		{
			if (!knowsTagAndAttributeStackAt(position))
				return null;
			TagAndAttributeStack result = new TagAndAttributeStack(this, false);
			int keep = 0;
			while (keep < result.size() && result.tagElementPositionAt(keep) <= position)
				keep++;
			result.removeFrom(keep);

			// The tags closed since position lay above the tags still open, in the order they
			// were opened; of two opened at one position the inner one closed first.
			List<int> open = new List<int>();
			for (int i = 0; i < closedTags.Count; i++)
			{
				if (closedTags[i].open <= position && closedTags[i].close > position)
					open.Add(i);
			}
			open.Sort((a, b) => closedTags[a].open != closedTags[b].open ? closedTags[a].open.CompareTo(closedTags[b].open) : b.CompareTo(a));
			foreach (int i in open)
				result.addTag(closedTags[i].tag, closedTags[i].attributes.cloneAttributeStack(), closedTags[i].open);
			result.knownFrom = result.knownTo = position;
			result.setLastPositionToLastSeenTagPosition();
			return result;
		}

		/// <summary>
		/// The position of the last tag added or closed.
		/// </summary>
		public int getLastTagPosition()
		{
			return lastTagPosition;
		}

		/// <summary>
		/// Makes the last tag position that of the tag on top of the stack (-1 when empty).
		/// </summary>
		public void setLastPositionToLastSeenTagPosition()
		{
			lastTagPosition = size() > 0 ? tagElementPositionAt(size() - 1) : -1;
		}

		public void saveState(DataOutputStream output)
		{
			MemoryStream state = new MemoryStream(getSaveStateSize());
			base.saveState(state);
			sbyte[] bytes = new sbyte[state.Length];
			System.Buffer.BlockCopy(state.ToArray(), 0, bytes, 0, bytes.Length);
			output.write(bytes, 0, bytes.Length);
		}
	}
}
