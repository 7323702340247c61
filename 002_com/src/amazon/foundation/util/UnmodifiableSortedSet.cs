/*
 * Wraps a SortedSet so it can be read through the SortedSet interface. Each query is forwarded to
 * the wrapped set held by the base class, and each range view is wrapped again, so views taken
 * from views stay wrapped too.
 */
namespace com.amazon.foundation.util
{
	/// <summary>
	/// <para>Wrapper</para>
	/// </summary>
	internal class UnmodifiableSortedSet : UnmodifiableSet, SortedSet
	{
		public UnmodifiableSortedSet(SortedSet inner)
			: base(inner)
		{
		}
		public virtual Comparator comparator()
		{
			return ((SortedSet)inner).comparator();
		}
		public virtual object first()
		{
			return ((SortedSet)inner).first();
		}
		public virtual SortedSet headSet(object toElemnt)
		{
			return new UnmodifiableSortedSet(((SortedSet)inner).headSet(toElemnt));
		}
		public virtual object last()
		{
			return ((SortedSet)inner).last();
		}
		public virtual SortedSet subSet(object fromElement, object toElement)
		{
			return new UnmodifiableSortedSet(((SortedSet)inner).subSet(fromElement, toElement));
		}
		public virtual SortedSet tailSet(object fromElement)
		{
			return new UnmodifiableSortedSet(((SortedSet)inner).tailSet(fromElement));
		}
	}
}
