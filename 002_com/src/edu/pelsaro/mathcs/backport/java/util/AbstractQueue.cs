/*
 * Builds collection and queue operations on top of offer, peek and poll, which subclasses
 * implement. add, element and remove turn a false from offer, or a null from peek or poll, into
 * exceptions. addAll adds one element at a time, and clear polls until it gets null.
 */
using com.amazon.foundation.util;

using Collection = com.amazon.foundation.util.Collection;
using Iterator = com.amazon.foundation.util.Iterator;
using Queue = edu.pelsaro.mathcs.backport.java.util.Queue;

namespace edu.pelsaro.mathcs.backport.java.util {
	using System;
	using IllegalStateException = com.amazon.foundation.util.Internal.IllegalStateException;
	
	public abstract class AbstractQueue : AbstractCollection, Queue {
		override public abstract Iterator iterator();
		public abstract bool offer(object e);
		public abstract object peek();
		public abstract object poll();
		override public abstract int size();
		protected internal AbstractQueue() {
		}

		public override bool add(object e) {
			if (!offer(e)) {
				throw new IllegalStateException("Queue full");
            }

			return true;
        }

		public override bool addAll(Collection c) {
			if (c == null) {
				throw new NullReferenceException();
			}
			// Adding a queue to itself is refused, since it would iterate over itself while
			// growing.
			if (c == this) {
				throw new ArgumentException();
			}
			bool modified = false;
			Iterator e = c.iterator();
			while (e.hasNext()) {
				// modified becomes true at the first accepted element; a refused offer throws from
				// add, and elements added before it stay.
				if (add(e.next())) {
					modified = true;
                }
			}
			return modified;
		}

		public override void clear() {
			// Ends at the first null from poll, which this class treats as the empty signal.
			while (poll() != null) {
                // Intentionally doing nothing.
            }
		}
		
		public virtual object element() {
			object x = peek();
			if (x == null) {
				throw new InvalidOperationException();
			}
			return x;
		}

		public virtual object remove() {
			object x = poll();
			if (x == null) {
				throw new InvalidOperationException();
			}
			return x;
		}
	}
}
