namespace com.selvano.common.util
{
	/// <summary>
	/// A set of small non-negative integers kept as bits; it grows as bits are set.
	/// </summary>
	public class BitSet
	{
		private long[] words;

		public BitSet(int nbits)
		{
			words = new long[(System.Math.Max(nbits, 1) + 63) >> 6];
		}

		public void set(int bitIndex)
		{
			int word = bitIndex >> 6;
			if (word >= words.Length)
			{
				long[] larger = new long[System.Math.Max(word + 1, words.Length * 2)];
				System.Array.Copy(words, larger, words.Length);
				words = larger;
			}
			words[word] |= 1L << (bitIndex & 63);
		}

		/// <summary>
		/// False for bits beyond those ever set.
		/// </summary>
		public bool get(int bitIndex)
		{
			int word = bitIndex >> 6;
			return word < words.Length && (words[word] & (1L << (bitIndex & 63))) != 0;
		}
	}
}
