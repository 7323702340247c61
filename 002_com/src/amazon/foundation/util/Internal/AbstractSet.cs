namespace com.amazon.foundation.util.Internal
{
	/// <summary>
	/// This class provides a skeletal implementation of the {@code Set}
	/// interface to minimize the effort required to implement this interface.
	/// This implementation considers two sets equal if they are of the same size and
	/// if every member of one set is contained in the other set.
	/// </summary>
	public abstract class AbstractSet : AbstractCollection, Set
	{
		public abstract override Iterator iterator();

		public abstract override int size();

		protected internal AbstractSet()
		{
		}

		/// <summary>
		/// Two sets are equal when they have the same size and every element of the other set is
		/// contained in this one.
		/// </summary>
		public override bool Equals(object o)
		{
			if (o == this)
			{
				return true;
			}
			if (!(o is Set))
			{
				return false;
			}

			Set set = (Set) o;
			if (size() != set.size())
			{
				return false;
			}

			Iterator it = set.iterator();
			while (it.hasNext())
			{
				object element = it.next();
				if (!contains(element))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// This sums the element hashes, so order does not matter. A null element throws here.
		/// </summary>
		public override int GetHashCode()
		{
			Iterator it = iterator();
			int result = 0;
			while (it.hasNext())
			{
				result += it.next().GetHashCode();
			}
			return result;
		}
	}

}
