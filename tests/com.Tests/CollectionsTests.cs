/*
 * Checks that CircularArrayList keeps element order when adds wrap past its capacity of 4 and when
 * indexed inserts and removals shift the rest.
 */
using com.amazon.foundation.util.Internal;
using Xunit;

namespace com.Tests
{
	public class CollectionsTests
	{
		[Fact]
		public void CircularArrayListKeepsOrderAcrossWrapAndRemoval()
		{
			CircularArrayList list = new CircularArrayList(4);
			for (int i = 0; i < 4; i++)
			{
				list.add(i);
			}
			list.remove(0);
			list.remove(0);
			list.add(4);
			list.add(5);
			list.add(0, "front");
			Assert.Equal(new object[] { "front", 2, 3, 4, 5 }, list.toArray());
			// remove takes an index: removing 2 drops the value 3, not the value 2.
			list.remove(2);
			Assert.Equal(new object[] { "front", 2, 4, 5 }, list.toArray());
		}
	}
}
