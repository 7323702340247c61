using System;
using com.amazon.winphone.util;

namespace com.selvano.common.parser
{
	/// <summary>
	/// The engine's mutable string: a run of <c>length()</c> chars of <c>content</c> starting at
	/// <c>start</c>. A descriptor made on a caller's array (the lexer's book buffers) only views it;
	/// the first change of text then moves it to an array of its own, so a view never writes into
	/// the buffer it looks at.
	/// </summary>
	public class StrDescriptor
	{
		public char[] content;
		public int start;
		private int len;
		private bool owned;

		public StrDescriptor()
			: this(0)
		{
		}

		public StrDescriptor(int capacity)
		{
			content = new char[capacity];
			owned = true;
		}

		public StrDescriptor(string text)
		{
			content = text.ToCharArray();
			len = content.Length;
			owned = true;
		}

		public StrDescriptor(char[] text)
			: this(text, 0, text.Length)
		{
		}

		public StrDescriptor(char[] text, int start, int length)
		{
			content = text;
			this.start = start;
			len = length;
		}

		public StrDescriptor(StrDescriptor toCopy)
		{
			content = new char[toCopy.len];
			Array.Copy(toCopy.content, toCopy.start, content, 0, toCopy.len);
			len = toCopy.len;
			owned = true;
		}

		public int length()
		{
			return len;
		}

		public void setLength(int length)
		{
			len = length;
		}

		public char charAt(int index)
		{
			return content[start + index];
		}

		/// <summary>
		/// Empties the text; an own array is kept to be written again.
		/// </summary>
		public void reuse()
		{
			len = 0;
			if (owned)
				start = 0;
		}

		/// <summary>
		/// Makes room for a text of size chars in an own array, keeping the current text.
		/// </summary>
		public void allocate(int size)
		{
			if (owned && start + size <= content.Length)
				return;
			char[] newContent = new char[Math.Max(size, len)];
			Array.Copy(content, start, newContent, 0, len);
			content = newContent;
			start = 0;
			owned = true;
		}

		public void allocate_more(int size)
		{
			allocate(len + size);
		}

		private void grow(int size)
		{
			if (!owned || start + len + size > content.Length)
				allocate(Math.Max(len + size, len * 2));
		}

		/// <summary>
		/// Makes this descriptor view the given array whole.
		/// </summary>
		public void attach(char[] text)
		{
			content = text;
			start = 0;
			len = text.Length;
			owned = false;
		}

		public void copy(StrDescriptor source)
		{
			if (source == this)
				return;
			len = 0;
			start = 0;
			if (!owned || content.Length < source.len)
			{
				content = new char[source.len];
				owned = true;
			}
			Array.Copy(source.content, source.start, content, 0, source.len);
			len = source.len;
		}

		public void concat(char c)
		{
			grow(1);
			content[start + len++] = c;
		}

		public void concat(StrDescriptor other)
		{
			concat_fast(other, 0, other.len);
		}

		public void concat(string text)
		{
			grow(text.Length);
			text.CopyTo(0, content, start + len, text.Length);
			len += text.Length;
		}

		public void concat_fast(char c)
		{
			concat(c);
		}

		public void concat_fast(StrDescriptor other)
		{
			concat_fast(other, 0, other.len);
		}

		public void concat_fast(StrDescriptor other, int from, int count)
		{
			concat_fast(other.content, other.start + from, count);
		}

		public void concat_fast(char[] text, int count)
		{
			concat_fast(text, 0, count);
		}

		private void concat_fast(char[] text, int from, int count)
		{
			if (count <= 0)
				return;
			grow(count);
			Array.Copy(text, from, content, start + len, count);
			len += count;
		}

		/// <summary>
		/// Makes this descriptor the count chars of source from begin; source may be this one.
		/// </summary>
		public void mid_of(StrDescriptor source, int begin, int count)
		{
			if (source != this)
			{
				content = source.content;
				owned = false;
			}
			start = source.start + begin;
			len = count;
		}

		public void substring(int begin, int end)
		{
			start += begin;
			len = end - begin;
		}

		public void substring(int begin)
		{
			start += begin;
			len -= begin;
		}

		public void addToStart(int count)
		{
			start += count;
			len -= count;
		}

		/// <summary>
		/// Index of c from <c>from</c>, searched up to <c>to</c> (or to the end when to is negative
		/// or past it); -1 when absent.
		/// </summary>
		public int indexOf(char c, int from, int to)
		{
			if (to < 0 || to > len)
				to = len;
			for (int i = from; i < to; i++)
			{
				if (content[start + i] == c)
					return i;
			}
			return -1;
		}

		public void stripBlanks(bool left, bool right)
		{
			if (left)
			{
				while (len > 0 && isBlank(content[start]))
				{
					start++;
					len--;
				}
			}
			if (right)
			{
				while (len > 0 && isBlank(content[start + len - 1]))
					len--;
			}
		}

		private static bool isBlank(char c)
		{
			return c == ' ' || c == '\t' || c == '\r' || c == '\n';
		}

		/// <summary>
		/// The decimal number at index from, up to the first other char; -1 when no digit is
		/// there.
		/// </summary>
		public int toInteger(int from)
		{
			int value = 0;
			int i = from;
			for (; i < len; i++)
			{
				char c = content[start + i];
				if (c < '0' || c > '9')
					break;
				value = value * 10 + (c - '0');
			}
			return i == from ? -1 : value;
		}

		/// <summary>
		/// Writes the chars as UTF-16BE, two bytes each.
		/// </summary>
		public void serialize(DataOutputStream output)
		{
			for (int i = 0; i < len; i++)
				output.writeChar(content[start + i]);
		}

		public override string ToString()
		{
			return new string(content, start, len);
		}
	}
}
