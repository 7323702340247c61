using System.Collections.Generic;

namespace com.selvano.common.library.reader.hyphenation
{
	/// <summary>
	/// The built-in engine, used for every language that has no engine of its own (language 0).
	/// It breaks words of Latin letters between syllables: before a single consonant between
	/// vowels (ca-mel), between two consonants (but-ter) unless they make one sound (ea-ther),
	/// and after the first of three or more (ex-tra). At least two letters stay on each side.
	/// </summary>
	public class DefaultHyphenationEngine : HyphenationEngine
	{
		private const int MIN_PART = 2;

		private static readonly string[] DIGRAPHS = { "ch", "ck", "gh", "ph", "qu", "sh", "th", "wh" };

		public string getHyphenSymbol()
		{
			return "-";
		}

		public int[] getSupportedLanguageIds()
		{
			return new int[] { 0 };
		}

		public Hyphenation hyphenate(string word)
		{
			List<int> points = new List<int>();
			string lower = word.ToLowerInvariant();
			int previousVowel = -1;
			for (int i = 0; i < lower.Length; i++)
			{
				if (!char.IsLetter(lower[i]))
				{
					// Only runs of letters are broken, so a word with other characters is cut only
					// inside its letter runs.
					previousVowel = -1;
					continue;
				}
				if (!isVowel(lower, i))
				{
					continue;
				}
				if (previousVowel >= 0 && i - previousVowel > 1)
				{
					addPoint(points, breakBetween(lower, previousVowel, i), lower.Length);
				}
				previousVowel = i;
			}
			return new Hyphenation(word, points.ToArray());
		}

		private static void addPoint(List<int> points, int point, int length)
		{
			if (point >= MIN_PART && point <= length - MIN_PART)
			{
				points.Add(point);
			}
		}

		/// <summary>
		/// The break between the vowel at first and the next one at next, with consonants between.
		/// </summary>
		private static int breakBetween(string word, int first, int next)
		{
			int consonants = next - first - 1;
			if (consonants == 1)
			{
				return first + 1;
			}
			if (isDigraph(word, first + 1))
			{
				return consonants == 2 ? first + 1 : first + 3;
			}
			return first + 2;
		}

		private static bool isDigraph(string word, int index)
		{
			foreach (string digraph in DIGRAPHS)
			{
				if (string.CompareOrdinal(word, index, digraph, 0, 2) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// a, e, i, o, u and their accented forms; y is a vowel after a consonant.
		/// </summary>
		private static bool isVowel(string word, int index)
		{
			char c = word[index];
			if (c == 'y')
			{
				return index > 0 && char.IsLetter(word[index - 1]) && !isVowel(word, index - 1);
			}
			return "aeiouàáâãäåæèéêëìíîïòóôõöøùúûüœ".IndexOf(c) >= 0;
		}
	}
}
