using System.Collections.Generic;
using System.IO;
using System.Text;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.winphone.util;
using com.selvano.common.library.reader;
using com.selvano.common.library.reader.book;
using com.selvano.common.library.reader.bookreader;
using com.selvano.common.parser;
using com.selvano.common.parser.styles;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// Reading the text of MOBI books: records decoded by code page and compression, HTML and
	/// plain text lexed and parsed into entities, XML lexed for the web services, and the
	/// refusal of encrypted books.
	/// </summary>
	public class MobiTextTests
	{
		private static EBook open(string text, int encoding, bool compressed, int recordSize)
		{
			MobiLayoutPdbFactory books = new MobiLayoutPdbFactory();
			Encoding codePage = encoding == 65001 ? Encoding.UTF8 : Encoding.GetEncoding(1252);
			books.files["book"] = new MobiLayoutBook("book", codePage.GetBytes(text)) { encoding = encoding, compressed = compressed, recordSize = recordSize }.build();
			return new EBook("book", books, null);
		}

		/// <summary>The whole text, buffer after buffer, as the lexer reads it.</summary>
		private static string readText(EBook book)
		{
			StringBuilder text = new StringBuilder();
			int position = 0;
			EBook.SBuffer buffer;
			while ((buffer = book.getSBuffer(position)) != null)
			{
				text.Append(buffer._text, buffer.currentPos, buffer.length - buffer.currentPos);
				position = book.getNextBufferPos(buffer);
			}
			return text.ToString();
		}

		/// <summary>
		/// The entities a parser returns: "&lt;code&gt;", "&lt;/code&gt;", "&lt;code/&gt;" for
		/// tags, the text of texts, "_" for blanks.
		/// </summary>
		private static List<string> parse(EBookParser parser, System.Action<short, AttributeStack> onTag)
		{
			List<string> entities = new List<string>();
			int entity;
			while ((entity = parser.get_next_entity()) != EBookParser.None)
			{
				if (entity == EBookParser.Tag)
				{
					bool[] closing = new bool[1];
					bool[] neutral = new bool[1];
					short tag = parser.get_tag(closing, neutral);
					entities.Add(closing[0] ? "</" + tag + ">" : neutral[0] ? "<" + tag + "/>" : "<" + tag + ">");
					if (onTag != null)
						onTag(tag, parser.getAttributeStack());
				}
				else if (entity == EBookParser.Text || entity == EBookParser.BreakText)
					entities.Add(parser.get_text().ToString());
				else if (entity == EBookParser.Blank)
					entities.Add("_");
			}
			return entities;
		}

		private static string open(int tag)
		{
			return "<" + tag + ">";
		}

		private static string close(int tag)
		{
			return "</" + tag + ">";
		}

		[Fact]
		public void htmlBookIsParsedIntoTagsTextAndPageBreak()
		{
			string html = "<html><head><title>T</title><guide><reference title=\"Start\" type=\"text\" filepos=0000000123 /></guide></head>"
				+ "<body><p align=\"center\">Caf&eacute; <b>bold</b> &amp; &#8212;<!-- a > b --></p><mbp:pagebreak/>"
				+ "<P>Next&nbsp;page</P></body></html>";
			EBook book = open(html, 65001, false, 4096);
			Assert.True(HTMLEBookParser.isHtml(book));
			HTMLEBookParser parser = new HTMLEBookParser(book);
			parser.init(0, false, null);
			List<int> align = new List<int>();
			string reference = null;
			List<string> entities = parse(parser, (tag, attributes) =>
			{
				if (tag == TagID.P && attributes.Count > 0)
					align.Add(attributes.attributeIntValue(AttributeID.ALIGN));
				if (tag == TagID.REFERENCE)
					reference = attributes.attributeStringValue(TagAndAttributeStack.ATTRIB_TITLE) + "@"
						+ attributes.attributeIntValue(TagAndAttributeStack.ATTRIB_POSITION);
			});

			Assert.Equal(new List<string> {
				open(TagID.HTML), open(TagID.HEAD), open(TagID.TITLE), "T", close(TagID.TITLE), open(TagID.GUIDE),
				"<" + TagID.REFERENCE + "/>", close(TagID.GUIDE), close(TagID.HEAD), open(TagID.BODY), open(TagID.P),
				"Café", "_", open(TagID.B), "bold", close(TagID.B), "_", "&", "_", "\u2014", close(TagID.P),
				"<" + TagID.PAGEBREAK + "/>", open(TagID.P), "Next\u00A0", "page", close(TagID.P), close(TagID.BODY), close(TagID.HTML) }, entities);
			Assert.Equal("Start@123", reference);
			Assert.Equal(new List<int> { 18 }, align);
			Assert.Equal(EBookCSS.PAGE_JUMP_BREAK, EBookCSS.isFlowBreakTag(TagID.PAGEBREAK, false, true));
			Assert.Equal(EBookCSS.PARAGRAPH_BREAK, EBookCSS.isFlowBreakTag(TagID.P, true, true));
		}

		[Fact]
		public void entityWithoutSemicolonEndsBeforeItsTerminator()
		{
			HTMLEBookParser parser = new HTMLEBookParser(open("<html><body><p title=\"R&amp,D &lt&gt\">x</p></body></html>", 65001, false, 4096));
			parser.init(0, false, null);
			string title = null;
			parse(parser, (tag, attributes) => { if (tag == TagID.P && attributes.Count > 0) title = attributes.attributeStringValue(AttributeID.TITLE); });

			Assert.Equal("R&,D <>", title);
		}

		[Fact]
		public void htmlAttributesAreDecodedByKind()
		{
			string html = "<html><body><p align=center width=\"-2em\" height=10%><font color=\"#f80\" size=+2>x</font>"
				+ "<img recindex=\"00007\" align=middle></p><script>if (a < b) document.write('</b>');</script>"
				+ "<div bgcolor=navy unknown=\"1 > 0\" class='no-ncx-support'>y</div></body></html>";
			EBook book = open(html, 65001, false, 4096);
			HTMLEBookParser parser = new HTMLEBookParser(book);
			parser.init(0, false, null);
			List<string> decoded = new List<string>();
			List<string> entities = parse(parser, (tag, attributes) =>
			{
				for (int i = 0; i < attributes.Count; i++)
					decoded.Add(tag + "." + attributes.attributeNameAt(i) + "=" + attributes.attributeIntValue(attributes.attributeNameAt(i)));
			});

			Assert.Equal(new List<string> {
				TagID.P + "." + AttributeID.ALIGN + "=18", TagID.P + "." + AttributeID.WIDTH + "=" + (-2 & ~0x70000000 | 0x10000000),
				TagID.P + "." + AttributeID.HEIGHT + "=" + (10 | 0x20000000),
				TagID.FONT + "." + AttributeID.COLOR + "=" + 0xFF8800, TagID.FONT + "." + AttributeID.SIZE + "=" + (2 | 0x40000000),
				TagID.IMG + "." + AttributeID.RECINDEX + "=7", TagID.IMG + "." + AttributeID.ALIGN + "=24",
				TagID.DIV + "." + AttributeID.BGCOLOR + "=" + 0x000080, TagID.DIV + "." + AttributeID.CLASS + "=-1" }, decoded);
			Assert.Contains("y", entities);
			Assert.DoesNotContain("if", string.Join(" ", entities));
		}

		[Fact]
		public void unclosedNoNcxSpanEndsTheTextInsteadOfHanging()
		{
			HTMLEBookParser parser = new HTMLEBookParser(open("<html><body><p>a<span class=\"no-ncx-support\">b</p></body></html>", 65001, false, 4096));
			parser.init(0, false, null);
			List<string> entities = null;
			System.Threading.Thread reading = new System.Threading.Thread(() => entities = parse(parser, null)) { IsBackground = true };
			reading.Start();

			Assert.True(reading.Join(5000));
			Assert.Equal(new List<string> { open(TagID.HTML), open(TagID.BODY), open(TagID.P), "a" }, entities);
		}

		/// <summary>Record 0 of the book after its metadata is read and written back.</summary>
		private static sbyte[][] headerWrittenBack(MobiLayoutBook book)
		{
			byte[] file = book.build();
			int start = (file[78] << 24) | (file[79] << 16) | (file[80] << 8) | file[81];
			int end = (file[86] << 24) | (file[87] << 16) | (file[88] << 8) | file[89];
			sbyte[] header = new sbyte[end - start];
			System.Buffer.BlockCopy(file, start, header, 0, header.Length);
			sbyte[] original = (sbyte[])header.Clone();
			ExtraHeaderData metadata = new ExtraHeaderData();
			metadata.loadFromBookHeader((sbyte[])null, header);
			metadata.writeToBookHeader(ref header);
			return new sbyte[][] { original, header };
		}

		[Fact]
		public void metadataWrittenBackLeavesTheHeaderAndTitleAsTheyWere()
		{
			MobiLayoutBook longHeader = new MobiLayoutBook("Long Header", "<html><body>x</body></html>") { headerSize = 264 };
			longHeader.setMetadata("Marlow, Edith", "B00HEADER12", -1);
			sbyte[][] written = headerWrittenBack(longHeader);
			Assert.Equal(written[0], written[1]);

			written = headerWrittenBack(new MobiLayoutBook("No Metadata", "<html><body>x</body></html>"));
			Assert.Equal(written[0], written[1]);
		}

		[Fact]
		public void compressedAndUncompressedRecordsGiveTheSameText()
		{
			string text = "<html><body><p>lalalalala, the cat sat on the mattress of \u00C9t\u00E9\u2014 the cat sat on the hat.</p></body></html>";
			string stored = readText(open(text, 65001, false, 32));
			string compressed = readText(open(text, 65001, true, 32));

			Assert.Equal(text, stored);
			Assert.Equal(text, compressed);
		}

		[Fact]
		public void huffDicRecordsGiveTheText()
		{
			string text = "<html><body><p>The cat sat on the mattress of \u00C9t\u00E9\u2014 the cat sat on the hat.</p></body></html>";
			MobiLayoutPdbFactory books = new MobiLayoutPdbFactory();
			books.files["book"] = new MobiLayoutBook("book", text) { huffDic = true, recordSize = 32 }.build();

			Assert.Equal(text, readText(new EBook("book", books, null)));
		}

		[Fact]
		public void westernAndUtf8BooksDecode()
		{
			string text = "Caf\u00E9 \u20AC5 \u2013 \u0152uvre";
			EBook western = open(text, 1252, true, 4096);
			EBook utf8 = open(text, 65001, false, 4096);

			Assert.Equal(text, readText(western));
			Assert.Equal(text, readText(utf8));
			// In UTF-8 the file position of a char counts the bytes before it: "Caf\u00E9 " takes
			// 6 bytes and "\u20AC" 3 more.
			EBook.SBuffer buffer = utf8.getSBuffer(0);
			Assert.Equal(9, buffer.getFilePosition(6));
			Assert.Equal(6, western.getSBuffer(0).getFilePosition(6));
		}

		[Fact]
		public void positionInsideAMultiByteCharGivesThatChar()
		{
			// "\u2013" is the first char of its group of four and takes the bytes 11 to 13.
			EBook utf8 = open("Caf\u00E9 \u20AC5 \u2013 \u0152uvre", 65001, false, 4096);

			Assert.Equal(8, utf8.getSBuffer(12).currentPos);
		}

		[Fact]
		public void encryptedBookIsRefused()
		{
			MobiLayoutPdbFactory books = new MobiLayoutPdbFactory();
			books.files["locked"] = new MobiLayoutBook("locked", "<html><body>secret</body></html>") { encryption = 2 }.build();

			InvalidBookException refused = Assert.Throws<InvalidBookException>(() => new EBook("locked", books, null));
			Assert.Equal(InvalidBookException.EXPIRED, refused.Message);
		}

		[Fact]
		public void plainTextBookGivesWordsBlanksAndLineBreaks()
		{
			EBook book = open("Hello  world\r\nA\tB", 0, false, 4096);
			Assert.False(HTMLEBookParser.isHtml(book));
			TXTEBookParser parser = new TXTEBookParser(book);
			parser.init(0, false, null);

			Assert.Equal(new List<string> {
				open(TagID.HTML), open(TagID.BODY), "Hello", "_", "_", "world", "<" + TagID.BR + "/>", "A" + new string(' ', 6), "_", "B",
				close(TagID.BODY), close(TagID.HTML) }, parse(parser, null));
		}

		[Fact]
		public void tagStackIsGivenBackAtAnEarlierPosition()
		{
			TagAndAttributeStack stack = new TagAndAttributeStack();
			stack.addTag((short)TagID.HTML, new AttributeStack(), 6);
			stack.addTag((short)TagID.BODY, new AttributeStack(), 12);
			stack.startSavingClosedTags(12);
			AttributeStack link = new AttributeStack();
			link.pushNewDecodedAttribute(AttributeID.FILEPOS, 400);
			link.pushNewAttribute(AttributeID.HREF);
			link.peekAttributeValue().concat("#note");
			stack.addTag((short)TagID.A, link, 20);
			stack.addTag((short)TagID.B, new AttributeStack(), 25);
			stack.closeTag((short)TagID.A, 40);
			stack.addTag((short)TagID.P, new AttributeStack(), 50);
			stack.stopSavingClosedTags(60);

			TagAndAttributeStack at30 = stack.getTagAndAttributeStackAt(30);
			Assert.Equal("<1>:@6;<2>:@12;<48>:@20;<13>:@25;", at30.ToString());
			Assert.Equal(400, at30.attributeStackAt(2).attributeIntValue(AttributeID.FILEPOS));

			// Saved with the page (as for an annotation) and loaded back.
			MemoryStream saved = new MemoryStream();
			at30.saveState(new DataOutputStream(saved));
			sbyte[] bytes = new sbyte[saved.Length];
			System.Buffer.BlockCopy(saved.ToArray(), 0, bytes, 0, bytes.Length);
			Assert.Equal(at30.getSaveStateSize(), bytes.Length);
			TagAndAttributeStack loaded = new TagAndAttributeStack(bytes);
			Assert.Equal(at30.ToString(), loaded.ToString());
			Assert.Equal("#note", loaded.attributeStackAt(2).attributeStringValue(AttributeID.HREF));
			Assert.Equal("<1>:@6;<2>:@12;<31>:@50;", stack.getTagAndAttributeStackAt(55).ToString());
			Assert.Null(stack.getTagAndAttributeStackAt(10));
			Assert.Null(stack.getTagAndAttributeStackAt(61));
		}

		private class FoundRecorder : SearchEvents
		{
			internal readonly List<string> items = new List<string>();

			public void close(bool wasFound)
			{
			}

			public void found(FoundItem item)
			{
				items.Add(item.getBeginPosition() + "-" + item.getEndPosition());
			}

			public void init(int currentProgression, int maxProgression)
			{
			}

			public bool mustStop()
			{
				return false;
			}

			public void setPogression(int currentProgression)
			{
			}
		}

		[Fact]
		public void searchFindsWordsOverTagsAndEntities()
		{
			string html = "<html><body><p>The <b>cat</b> sat.</p><p>Caf&eacute; is here; the cat sat again.</p></body></html>";
			EBook book = open(html, 65001, false, 4096);
			FoundRecorder events = new FoundRecorder();
			new SearchManager(book).search(events, "the cat", BookViewManager.Search.SEARCH_MATCH_CASE, false, 1, 0, int.MaxValue).Join();
			new SearchManager(book).search(events, "CAFÉ IS", 0, false, 1, 0, int.MaxValue).Join();
			new SearchManager(book).search(events, "cat", BookViewManager.Search.SEARCH_WHOLE_WORD, true, 10, 0, int.MaxValue).Join();

			// An occurrence runs from its first char to its last, the markup inside it
			// ("&eacute;") included; a whole word without the blanks and tags around it.
			int second = html.IndexOf("the cat");
			int cafe = html.IndexOf("Caf&eacute; is");
			Assert.Equal(new List<string> { second + "-" + (second + 7), cafe + "-" + (cafe + 14), "22-25", (second + 4) + "-" + (second + 7) }, events.items);
		}

		private class RecordingHandler : ISAXContentHandler
		{
			internal readonly StringBuilder events = new StringBuilder();

			public bool characters(string text)
			{
				events.Append(text.Trim().Length > 0 ? "[" + text + "]" : "");
				return true;
			}

			public bool endDocument(bool error)
			{
				events.Append(error ? "!error" : "!end");
				return true;
			}

			public bool endElement(string name)
			{
				events.Append("</" + name + ">");
				return true;
			}

			public bool startDocument()
			{
				return true;
			}

			public bool startElement(string name, SAXAttributes attributes)
			{
				events.Append("<" + name);
				for (int i = 0; i < attributes.get_length(); i++)
					events.Append(" " + attributes.get_name(i) + "=" + attributes.get_value(i));
				events.Append(">");
				return true;
			}
		}

		[Fact]
		public void xmlIsLexedInPiecesOfAnySize()
		{
			string xml = "<?xml version=\"1.0\"?>\n<!-- answer --><response status='ok'>"
				+ "<item id=\"a&amp;b\" empty=\"\"><title>Tom &lt;&#65;&#x42;&gt; &apos;s</title><note/></item>"
				+ "<data><![CDATA[<b>raw</b>]]></data></response>\n";
			string expected = "<response status=ok><item id=a&b empty=><title>[Tom <AB> 's]</title><note></note></item>"
				+ "<data>[<b>raw</b>]</data></response>!end";
			foreach (int piece in new int[] { xml.Length, 1, 3, 7 })
			{
				RecordingHandler handler = new RecordingHandler();
				SAXParser parser = new SAXParser(handler);
				Assert.True(parser.initialize());
				for (int i = 0; i < xml.Length; i += piece)
					Assert.True(parser.write(xml.Substring(i, System.Math.Min(piece, xml.Length - i)).ToCharArray()) > 0);
				Assert.True(parser.close());
				Assert.Equal(expected, handler.events.ToString());
			}
		}

		[Fact]
		public void badXmlIsReported()
		{
			RecordingHandler handler = new RecordingHandler();
			SAXParser parser = new SAXParser(handler);
			parser.initialize();
			parser.write("<a><b x=1></b></a>".ToCharArray());

			Assert.False(parser.close());
			Assert.EndsWith("!error", handler.events.ToString());
		}
	}
}
