/*
 * Hands out small one-based sbyte IDs for up to 127 objects and maps IDs back to the objects they
 * were issued for. Items are kept in insertion order in a fixed array, and the nested iterator
 * walks that array using the provider's current count.
 */
using com.amazon.foundation.util;
using System;

using com.amazon.foundation.util.Internal;

namespace com.amazon.foundation.Internal.performance
{
	// don't want nonstandard dependencies, since we're using this to emulate
	// other packages on other platforms.
	class ByteIDProvider
	{
		internal readonly object[] items = new object[MAX_NUM_ITEMS];

		/// <summary>
		/// 127 is the largest positive sbyte, so the highest ID returned (slot 126 plus one) still
		/// fits the sbyte return type.
		/// </summary>
		private const int MAX_NUM_ITEMS = 127;
		
		internal int numItems = 0;

		public int getNumItems()
		{
			return numItems;
		}

		public sbyte idForItem(Object item)
		{
			if (numItems == MAX_NUM_ITEMS)
			{
				throw new System.OutOfMemoryException("ID pool exhausted.");
			}
			
			sbyte localID = (sbyte)numItems;
			
			items[localID] = item;
			numItems++;
			// IDs are the slot plus one, so the first item gets ID 1 and 0 is never issued.
			return (sbyte)(localID + 1);
		
		}

		public System.Object itemForId(sbyte id)
		{

			// Undoes the plus-one offset from idForItem, so ID 1 reads slot 0.
			id--;
			
			if (id >= numItems)
			{
				throw new System.IndexOutOfRangeException();
			}
			return items[id];
		}

		public com.amazon.foundation.util.Iterator iterator()
		{
			return new CollectionIterator(this);
		}
		
		internal class CollectionIterator: com.amazon.foundation.util.Iterator
		{
			public CollectionIterator(ByteIDProvider enclosing_ByteIDProvider)
			{
				this.outer_ByteIDProvider = enclosing_ByteIDProvider;
			}
			private int index = 0;
			private ByteIDProvider outer_ByteIDProvider;
			
			public virtual bool hasNext()
			{
				// Reads the provider's live count, so items added after the iterator was created
				// are still visited.
				return index < outer_ByteIDProvider.numItems;
			}
			
			public virtual System.Object next()
			{
				if (index >= outer_ByteIDProvider.numItems)
				{
					throw new NoSuchElementException();
				}
				System.Object ret = outer_ByteIDProvider.items[index];
				index++;
				return ret;
			}
		}

	}
}
