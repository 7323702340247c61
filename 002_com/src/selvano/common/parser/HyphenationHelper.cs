using com.selvano.common.library.reader.bookreader;

namespace com.selvano.common.parser
{
	/// <summary>
	/// Finds where a piece of text lies in the book text, reading the text as shown: markup is
	/// skipped and an entity counts as the character it stands for. The layout uses it to give
	/// the first part of a hyphenated word its book position.
	/// </summary>
	public class HyphenationHelper
	{
		private readonly EBook book;
		private readonly bool html;

		public HyphenationHelper(EBook book)
		{
			this.book = book;
			html = HTMLEBookParser.isHtml(book);
		}

		/// <summary>
		/// The book position just after the first occurrence of text that starts after
		/// fromPosition and before toPosition, or -1 when there is none.
		/// </summary>
		public int getEndPosition(string text, int fromPosition, int toPosition)
		{
			if (text == null || text.Length == 0)
			{
				return -1;
			}
			Reader reader = new Reader(book, fromPosition < 0 ? 0 : fromPosition);
			int[] ends = new int[text.Length];
			int matched = 0;
			while (reader.position < toPosition)
			{
				int c = html ? reader.readShownChar() : reader.readChar();
				if (c < 0)
				{
					return -1;
				}
				if (c == text[matched])
				{
					ends[matched] = reader.position;
					matched++;
					if (matched == text.Length)
					{
						return reader.position;
					}
					continue;
				}
				if (matched > 0)
				{
					// The text read does not continue the match; the next try starts one
					// character after the start of this one.
					reader = new Reader(book, ends[0]);
					matched = 0;
				}
			}
			return -1;
		}

		/// <summary>
		/// Reads the characters of the book text one by one and tells the book position after each.
		/// </summary>
		private class Reader
		{
			internal int position;

			private readonly EBook book;
			private EBook.SBuffer buffer;
			private int index;

			internal Reader(EBook book, int position)
			{
				this.book = book;
				this.position = position;
				buffer = book.getSBuffer(position);
				index = buffer == null ? 0 : buffer.currentPos;
			}

			/// <summary>
			/// The next character, or -1 at the end of the text.
			/// </summary>
			internal int readChar()
			{
				while (buffer != null && index >= buffer.length)
				{
					buffer = book.getSBuffer(book.getNextBufferPos(buffer));
					index = buffer == null ? 0 : buffer.currentPos;
				}
				if (buffer == null)
				{
					return -1;
				}
				char c = buffer._text[index];
				index++;
				position = index < buffer.length ? buffer.getFilePosition(index) : book.getNextBufferPos(buffer);
				return c;
			}

			/// <summary>
			/// The next character shown: tags are skipped and entities decoded.
			/// </summary>
			internal int readShownChar()
			{
				int c = readChar();
				while (c == '<')
				{
					do
					{
						c = readChar();
					}
					while (c >= 0 && c != '>');
					c = c < 0 ? c : readChar();
				}
				if (c != '&')
				{
					return c;
				}
				int afterAmpersand = position;
				EBook.SBuffer bufferAfterAmpersand = buffer;
				int indexAfterAmpersand = index;
				System.Text.StringBuilder name = new System.Text.StringBuilder();
				int n = readChar();
				while (n >= 0 && n != ';' && name.Length < 10 && (char.IsLetterOrDigit((char)n) || n == '#'))
				{
					name.Append((char)n);
					n = readChar();
				}
				int decoded = n == ';' ? decodeEntity(name.ToString()) : -1;
				if (decoded < 0)
				{
					// No entity: the ampersand is shown as it is.
					position = afterAmpersand;
					buffer = bufferAfterAmpersand;
					index = indexAfterAmpersand;
					return '&';
				}
				return decoded;
			}

			private static int decodeEntity(string name)
			{
				if (name.StartsWith("#x") || name.StartsWith("#X"))
				{
					int value;
					return int.TryParse(name.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out value) ? value : -1;
				}
				if (name.StartsWith("#"))
				{
					int value;
					return int.TryParse(name.Substring(1), out value) ? value : -1;
				}
				switch (name)
				{
					case "amp":
						return '&';
					case "lt":
						return '<';
					case "gt":
						return '>';
					case "quot":
						return '"';
					case "apos":
						return '\'';
					case "nbsp":
						return 0xA0;
					default:
						return -1;
				}
			}
		}
	}
}
