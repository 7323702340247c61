using System.Collections.Generic;

namespace com.selvano.common.library.reader
{
	/// <summary>
	/// Remembers, for a page (or line) start, where the page (or line) before it starts, so that
	/// going back does not need a new layout. It keeps the last entries added, up to its capacity.
	/// </summary>
	internal class NavigationCache
	{
		private readonly int capacity;

		/// <summary>
		/// Pairs of (start, start of the one before), the oldest first.
		/// </summary>
		private readonly List<PageBeginPositionDesc[]> entries = new List<PageBeginPositionDesc[]>();

		internal NavigationCache(int capacity)
		{
			this.capacity = capacity;
		}

		/// <summary>
		/// Records that the page starting at position/yOffset comes after the one starting at
		/// destPosition/destYOffset; an older entry for the same start is replaced.
		/// </summary>
		internal void add(int position, int yOffset, int destPosition, int destYOffset)
		{
			int index = indexOf(position, yOffset);
			if (index >= 0)
			{
				entries.RemoveAt(index);
			}
			else if (entries.Count >= capacity)
			{
				entries.RemoveAt(0);
			}
			entries.Add(new PageBeginPositionDesc[] { newDesc(position, yOffset), newDesc(destPosition, destYOffset) });
		}

		internal void empty()
		{
			entries.Clear();
		}

		/// <summary>
		/// The start of the page before the one starting at position/yOffset, or null when unknown.
		/// </summary>
		internal PageBeginPositionDesc getDestOf(int position, int yOffset)
		{
			int index = indexOf(position, yOffset);
			return index < 0 ? null : entries[index][1];
		}

		private int indexOf(int position, int yOffset)
		{
			for (int i = entries.Count - 1; i >= 0; i--)
			{
				if (entries[i][0].position == position && entries[i][0].yOffset == yOffset)
				{
					return i;
				}
			}
			return -1;
		}

		private static PageBeginPositionDesc newDesc(int position, int yOffset)
		{
			PageBeginPositionDesc desc = new PageBeginPositionDesc();
			desc.position = position;
			desc.yOffset = yOffset;
			return desc;
		}
	}
}
