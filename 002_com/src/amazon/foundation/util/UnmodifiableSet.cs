namespace com.amazon.foundation.util
{
	/// <summary>
	/// An unmodifiable view of a set; later changes to the wrapped set show through.
	/// </summary>
	internal class UnmodifiableSet : UnmodifiableCollection, Set
	{
		public UnmodifiableSet(Set inner) : base(inner)
		{
		}
	}
}
