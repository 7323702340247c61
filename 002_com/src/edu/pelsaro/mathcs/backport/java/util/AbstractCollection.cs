/*
 * Re-declares iterator and size as abstract over the foundation AbstractCollection, so subclasses
 * must supply both.
 */
namespace edu.pelsaro.mathcs.backport.java.util {
	using com.amazon.foundation.util;
	
	public abstract class AbstractCollection : com.amazon.foundation.util.Internal.AbstractCollection {
		override public abstract Iterator iterator();
		override public abstract int size();
		protected internal AbstractCollection() {
		}
	}
}
