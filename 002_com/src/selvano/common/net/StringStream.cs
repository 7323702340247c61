using System.IO;
using System.Text;

namespace com.selvano.common.net
{
	/// <summary>
	/// The whole text of a UTF-8 stream, read at construction, with indexed access for scanners.
	/// The stream is left open; closing it is the caller's job.
	/// </summary>
	public class StringStream
	{
		private readonly string text;

		public StringStream(Stream stream)
		{
			text = new StreamReader(stream, Encoding.UTF8, true).ReadToEnd();
		}

		public char charAt(int index)
		{
			return text[index];
		}

		/// <summary>
		/// Whether index lies inside the text.
		/// </summary>
		public bool exist(int index)
		{
			return index >= 0 && index < text.Length;
		}

		/// <summary>
		/// -1 when c does not occur from fromIndex on.
		/// </summary>
		public int indexOf(char c, int fromIndex)
		{
			return fromIndex >= text.Length ? -1 : text.IndexOf(c, System.Math.Max(fromIndex, 0));
		}

		public bool startsWith(string prefix, int offset)
		{
			return offset >= 0 && offset + prefix.Length <= text.Length && string.CompareOrdinal(text, offset, prefix, 0, prefix.Length) == 0;
		}

		/// <summary>
		/// The characters from beginIndex up to, not including, endIndex.
		/// </summary>
		public string substring(int beginIndex, int endIndex)
		{
			return text.Substring(beginIndex, endIndex - beginIndex);
		}
	}
}
