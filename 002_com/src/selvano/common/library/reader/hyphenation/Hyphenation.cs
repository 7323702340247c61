namespace com.selvano.common.library.reader.hyphenation
{
	/// <summary>
	/// Where a word may be broken: each point is the number of characters before a break, in
	/// increasing order. For "ta-ble" the point is 2.
	/// </summary>
	public class Hyphenation
	{
		private readonly int[] points;
		private readonly string word;

		public Hyphenation(string word, int[] points)
		{
			this.word = word;
			this.points = points;
		}

		public int[] getHyphenationPoints()
		{
			return points;
		}

		/// <summary>
		/// The word with the hyphen symbol at each point, for example "ta-ble".
		/// </summary>
		public string toString(string hyphenSymbol)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			int previous = 0;
			foreach (int point in points)
			{
				builder.Append(word, previous, point - previous).Append(hyphenSymbol);
				previous = point;
			}
			return builder.Append(word, previous, word.Length - previous).ToString();
		}
	}
}
