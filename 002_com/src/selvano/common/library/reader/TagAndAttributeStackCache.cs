/*
 * Keeps a fixed-size ring of tag-and-attribute stacks so that the stack for a position can be
 * found again. add stores a new stack built from the caller's one only when the most recent slot
 * does not already know the position. It moves forward through the slots and wraps to slot 0 at
 * the end, overwriting the oldest entry. getTagAndAttributeStackAt searches from newest to oldest
 * and returns a new stack built from the first slot that knows the position, or null. empty resets
 * the counters without clearing the array.
 */
using System;
using com.selvano.common.log;
using com.selvano.common.parser;

namespace com.selvano.common.library.reader
{
    
    public class TagAndAttributeStackCache
    {
        /// <summary>
        /// Slots are written in order 0, 1, 2 and so on; after a wrap, the slot just after
        /// mostRecentEntryIdx holds the oldest entry.
        /// </summary>
        private TagAndAttributeStack[] cache;
        private int cacheSize;

        /// <summary>
        /// -1 while empty; otherwise the slot that add wrote last.
        /// </summary>
        private int mostRecentEntryIdx;

        public TagAndAttributeStackCache(int cacheSizeMax)
        {
            this.cache = new TagAndAttributeStack[cacheSizeMax];
            this.empty();
        }

        public void add(TagAndAttributeStack tagAndAttributeStack, int position)
        {
            Log.logAssert(tagAndAttributeStack != null && tagAndAttributeStack.knowsTagAndAttributeStackAt(position), "Caching wrong tag stack for this position");
            bool added = false;
            if (this.cacheSize == 0)
            {
                this.mostRecentEntryIdx = 0;
                this.cache[this.mostRecentEntryIdx] = new TagAndAttributeStack(tagAndAttributeStack, true);
                added = true;
            } else if (this.mostRecentEntryIdx >= (this.cache.Length - 1))
            {
                // At the last slot the write wraps to 0: with capacity 3 and slots 0..2 filled,
                // the next new position overwrites slot 0 and cacheSize stays 3.
                if (!this.knowsTagAndAttributeStackAt(position, this.mostRecentEntryIdx))
                {
                    this.mostRecentEntryIdx = 0;
                    this.cache[this.mostRecentEntryIdx] = new TagAndAttributeStack(tagAndAttributeStack, true);
                    added = true;
                }
            } else if (!this.knowsTagAndAttributeStackAt(position, this.mostRecentEntryIdx))
            {
                // Otherwise the next slot is used; if the latest entry already knows the position,
                // nothing is stored and cacheSize is unchanged.
                this.mostRecentEntryIdx++;
                this.cache[this.mostRecentEntryIdx] = new TagAndAttributeStack(tagAndAttributeStack, true);
                added = true;
            }
            if (added)
            {
                // Capped at capacity, because a write after a wrap replaces an entry instead of
                // adding one.
                this.cacheSize = Math.Min(this.cacheSize + 1, this.cache.Length);
            }
        }

        public void empty()
        {
            // Only the counters are reset; stale slots stay in the array, but the idx < cacheSize
            // checks in the lookups hide them until they are overwritten.
            this.cacheSize = 0;
            this.mostRecentEntryIdx = -1;
        }

        /// <summary>
        /// Returns null when idx is outside cacheSize, when the slot is unset, or when the slot
        /// does not know the position.
        /// </summary>
        private TagAndAttributeStack getTagAndAttributeStack(int position, int idx)
        {
            TagAndAttributeStack stack = null;
            if ((idx < this.cacheSize) && (this.cache[idx] != null))
            {
                TagAndAttributeStack cached = this.cache[idx].getTagAndAttributeStackAt(position);
                if (cached != null)
                {
                    stack = new TagAndAttributeStack(cached, true);
                }
            }
            return stack;
        }

        public TagAndAttributeStack getTagAndAttributeStackAt(int position)
        {
            Log.logAssert( (this.cacheSize <= this.cache.Length), "tag and attribute stack is corrupted" );
            TagAndAttributeStack stack = null;

            // An empty cache or a negative position gives null.
            if ((this.cacheSize > 0) && (position >= 0))
            {
                bool found = false;

                for (int i = this.mostRecentEntryIdx; i >= 0; i--)
                {
                    stack = this.getTagAndAttributeStack(position, i);
                    if (stack != null)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found && (this.cacheSize == this.cache.Length))
                {
                    // Once the cache is full, the slots above the latest one hold entries from
                    // before the wrap; with capacity 4 and latest slot 1, the search order is 1,
                    // 0, 3, 2.
                    for (int j = this.cache.Length - 1; j > this.mostRecentEntryIdx; j--)
                    {
                        stack = this.getTagAndAttributeStack(position, j);
                        if (stack != null)
                        {
                            return stack;
                        }
                    }
                }
            }
            return stack;
        }

        /// <summary>
        /// Slots outside cacheSize or never set count as unknown.
        /// </summary>
        private bool knowsTagAndAttributeStackAt(int position, int idx)
        {
            bool known = false;

            if ((idx < this.cacheSize) && (this.cache[idx] != null))
            {
                known = this.cache[idx].knowsTagAndAttributeStackAt(position);
            }
            return known;
        }

        /// <summary>
        /// Number of filled slots, at most the capacity given to the constructor.
        /// </summary>
        public int size()
        {
            return this.cacheSize;
        }
    }
}
