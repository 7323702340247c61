/*
 * Turns one serialized page into a Page: the constructor reads the page's tables and layout tree,
 * and getPage walks that tree. Containers and drawables are each built once, into arrays indexed
 * by layout node id and word row, so a repeated reference reuses the first builder. After the
 * walk, the paragraph and hyphen continuation tables link builders to stems on other pages through
 * stem providers that look the stem up only when asked. A shared lastID counter supplies ids:
 * getPage seeds it from the root, container start ids reset it, and each image node advances it.
 */
using System;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.binxml;
using Collection = com.amazon.topaz.Internal.binxml.Collection;
using com.amazon.topaz.Internal.performance;
using com.amazon.topaz.styles;
using com.selvano.common.log;

namespace com.amazon.topaz.Internal.book
{
	public class PageParser
	{
		/// <summary>
		/// One builder per layout node id, sized to the layout tree in loadPage; an entry stays
		/// null until parseContainer builds it.
		/// </summary>
		private Object[] containers;

		/// <summary>
		/// One builder per word row, sized to the word table in loadPage; an entry stays null until
		/// parseDrawable builds it.
		/// </summary>
		private Object[] drawables;

		private int glyphIDCol;

		protected Table glyphs;

		private int glyphXCol;

		private int glyphYCol;

		/// <summary>
		/// Mutable counter passed to word, line-break and link builders and advanced by parseImage;
		/// its val_ changes as the tree is walked.
		/// </summary>
		private Drawable.DrawableId lastID;

		protected Tree layout;

		private TPZBook owner;

		private int pageNum;

		protected Collection tables;

		private int wordFirstGlyphCol;

		private int wordOCRCol;

		protected Table words;

		/// <summary>
		/// Reads in a fixed order: a sentinel, a string that is discarded, the table collection,
		/// then the layout tree. The word and glyph tables must be fetched before
		/// initCommonColumnIds resolves their columns.
		/// </summary>
		public PageParser(TPZBook owner, int pagenum, Deserializer deserializer)
		{
			this.owner = owner;
			this.lastID = new Drawable.DrawableId(pagenum, 0);
			this.pageNum = pagenum;
			this.words = (Table)null;
			this.glyphs = (Table)null;
			this.wordOCRCol = 0;
			this.wordFirstGlyphCol = 0;
			this.glyphIDCol = 0;
			this.glyphXCol = 0;
			this.glyphYCol = 0;
			Dictionary dict = owner.dict;
			deserializer.skipSentinel(112);
			deserializer.readString();
			this.tables = new Collection(dict, deserializer);
			this.words = this.tables.get(dict.TABLENAME_WORD);
			this.glyphs = this.tables.get(dict.TABLENAME_GLYPH);
			this.initCommonColumnIds();
			this.layout = new Tree(dict, deserializer);
		}

		/// <summary>
		/// True when any word in the node's clamped range [first word, last word) has OCR text
		/// equal to the link marker, or when any descendant's does; a leaf without a last-word
		/// attribute returns false at once.
		/// </summary>
		private bool containsLinkWord(Node node)
		{
			Dictionary dict = owner.dict;
			if (node.numChildren() == 0 && !node.get(dict.NODEATTRIB_LASTWORD).exists())
			{
				return (false);
			}
			int firstWord = Math.Max(0, node.get(dict.NODEATTRIB_FIRSTWORD).toInt());
			int lastWord = Math.Min(words.size(), node.get(dict.NODEATTRIB_LASTWORD).toInt());
			for (int i = firstWord; i < lastWord; i++)
			{
				String text = words.getString(i, wordOCRCol);
				if (TopazStrings._LINK_.Equals(text))
				{
					return (true);
				}
			}
			Iterator childIterator = node.getChildren().iterator();
			while (childIterator.hasNext())
			{
				Node child = (Node)childIterator.next();
				if (containsLinkWord(child))
				{
					return (true);
				}
			}
			return (false);
		}

		private void dehyphen()
		{
			Table dehyphenTable = tables.get(owner.dict.TABLENAME_DEHYPHEN);
			Table wordStemsTable = tables.get(owner.dict.TABLENAME_WORDSTEMS);
			doContinuation(dehyphenTable, wordStemsTable, new PageParser.DehyphenBehavior(this, dehyphenTable));
		}

		/// <summary>
		/// Works in two passes: each local row whose root id resolves has its stem page and stem id
		/// recorded, then each foreign row whose stem id resolves is marked as a continuation. Ids
		/// that don't resolve are logged by getObject and skipped. Both tables are cleared
		/// afterwards.
		/// </summary>
		private void doContinuation(Table localTable, Table foreignTable, PageParser.ContinuationBehavior behavior)
		{
			Dictionary dict = owner.dict;
			Iterator localIterator = localTable.iterator();
			while (localIterator.hasNext())
			{
				int row = (int)localIterator.next();
				int rootID = localTable.getInt(row, dict.TABLECOL_ROOTID);
				int stemPage = localTable.getInt(row, dict.TABLECOL_STEMPAGE);
				int stemID = localTable.getInt(row, dict.TABLECOL_STEMID);
				Object root = behavior.getObject(rootID);
				if (root != null)
				{
					behavior.setContinued(root, row, stemPage, stemID);
				}
			}
			Iterator foreignIterator = foreignTable.iterator();
			while (foreignIterator.hasNext())
			{
				int foreignRow = (int)foreignIterator.next();
				int stemID = foreignTable.getInt(foreignRow, dict.TABLECOL_STEMID);
				Object stem = behavior.getObject(stemID);
				if (stem != null)
				{
					behavior.setIsContinuation(stem);
				}
			}
			localTable.clear();
			foreignTable.clear();
		}

		public Page getPage()
		{
			Node root = this.layout.root();
			int startID = root.get(owner.dict.NODEATTRIB_STARTID).toInt();
			setLastID(startID);
			return (this.loadPage(root));
		}

		protected void initCommonColumnIds()
		{
			Dictionary dict = owner.dict;
			wordOCRCol = words.getColNum(dict.TABLECOL_OCRTEXT);
			wordFirstGlyphCol = words.getColNum(dict.TABLECOL_FIRSTGLYPH);
			glyphIDCol = glyphs.getColNum(dict.TABLECOL_GLYPHID);
			glyphXCol = glyphs.getColNum(dict.TABLECOL_X);
			glyphYCol = glyphs.getColNum(dict.TABLECOL_Y);
		}

		protected Page loadPage(Node node)
		{
			TopazInstrumentation.OPS.LAYOUT_PARSE_PAGE.startCallStackTimer(node.getID());
			Page page = null;
			try
			{
				Dictionary dict = owner.dict;
				// Width and height are floored at 10, so a zero or negative attribute gives 10.
				int w = Math.Max(10, node.get(dict.NODEATTRIB_W).toInt());
				int h = Math.Max(10, node.get(dict.NODEATTRIB_H).toInt());
				// Both arrays are rebuilt on every call, which drops builders from an earlier
				// parse.
				containers = (new Object[this.layout.size()]);
				drawables = (new Object[words.size()]);
				Page.InnerBuilder pb = new Page.InnerBuilder(pageNum, w, h, tables.getAllocSize());
				setStyle(pb, node);
				pb.reserveDrawables(0);
				ArrayList children = node.getChildren();
				Iterator childIterator = children.iterator();
				pb.reserveChildren(children.size());
				while (childIterator.hasNext())
				{
					Node child = (Node)childIterator.next();
					if (parseContainer(child))
					{
						pb.addChild(child.getID());
					}
				}
				// Continuations run only after every container and word is parsed, because
				// getObject looks builders up in the filled arrays.
				paraCont();
				dehyphen();
				page = (Page)pb.build(drawables, containers);
			}
			finally
			{
				TopazInstrumentation.OPS.LAYOUT_PARSE_PAGE.stopCallStackTimer();
			}
			return (page);
		}

		private void paraCont()
		{
			Table paraContTable = tables.get(owner.dict.TABLENAME_PARACONT);
			Table paraStemsTable = tables.get(owner.dict.TABLENAME_PARASTEMS);
			doContinuation(paraContTable, paraStemsTable, new PageParser.ParaContBehavior(this));
		}

		/// <summary>
		/// Returns false for ids outside the containers array and for leaves with no children, last
		/// word or last glyph, and such nodes are not added as children. A node that is already
		/// built returns true without being parsed again.
		/// </summary>
		private bool parseContainer(Node node)
		{
			int nodeId = node.getID();
			if (nodeId < 0 || nodeId >= containers.Length)
			{
				return (false);
			}
			if (containers[nodeId] == null)
			{
				Dictionary dict = owner.dict;
				if (node.numChildren() == 0 && !node.get(dict.NODEATTRIB_LASTWORD).exists() && !node.get(dict.NODEATTRIB_LASTGLYPH).exists())
				{
					return (false);
				}
				Container.Builder builder = new Container.Builder(dict.get(node.getType()), pageNum);
				// Only a region node whose type attribute is TOCENTRY and that contains a link
				// word is underlined.
				if (dict.NODETYPE_REGION.intValue() == node.getType() && TopazStrings.TOCENTRY.Equals(node.get(dict.NODEATTRIB_TYPE).ToString()) && containsLinkWord(node))
				{
					builder.setUnderlined(true);
				}
				setStyle(builder, node);
				Attrib idAttrib = node.get(dict.NODEATTRIB_ID);
				if (idAttrib.toInt() != 0)
				{
					builder.setID(idAttrib.ToString());
				}
				int startId = node.get(dict.NODEATTRIB_STARTID).toInt();
				if (startId != 0)
				{
					// A non-zero start id resets the shared counter, so drawables built below it
					// take their ids from there.
					lastID.val_ = startId;
				}
				ArrayList images = new ArrayList();
				ArrayList children = node.getChildren();
				builder.reserveChildren(children.size());
				Iterator childIterator = children.iterator();
				while (childIterator.hasNext())
				{
					Node child = (Node)childIterator.next();
					int childType = child.getType();
					// Line-break nodes are skipped, image nodes are collected and added once
					// drawable space is reserved, and every other child recurses.
					if (dict.NODETYPE_LB.intValue() != childType)
					{
						if (dict.NODETYPE_IMAGE.intValue() == childType)
						{
							Image image = parseImage(child);
							if (image != null)
							{
								images.add(image);
							}
						}
						else if (parseContainer(child))
						{
							builder.addChild(child.getID());
						}
					}
				}
				// The word range is clamped to [0, word count); each word is parsed into drawables
				// and added by its row index.
				int firstWord = Math.Max(0, node.get(dict.NODEATTRIB_FIRSTWORD).toInt());
				int lastWord = Math.Min(words.size(), node.get(dict.NODEATTRIB_LASTWORD).toInt());
				builder.reserveDrawables(lastWord - firstWord);
				Iterator imageIterator = images.iterator();
				while (imageIterator.hasNext())
				{
					builder.addImage((Image)imageIterator.next());
				}
				int wordIndex;
				for (wordIndex = firstWord; wordIndex < lastWord; wordIndex++)
				{
					parseDrawable(wordIndex);
					builder.addDrawable(wordIndex);
				}
				int firstGlyph = Math.Max(0, node.get(dict.NODEATTRIB_FIRSTGLYPH).toInt());
				int lastGlyph = Math.Min(glyphs.size(), node.get(dict.NODEATTRIB_LASTGLYPH).toInt());
				// An implicit word is built from the glyph range when either bound is non-zero, so
				// a range from 0 to 5 still counts. Its alt text id is -1, and it takes the node's
				// baseline only when that baseline is non-zero.
				if (firstGlyph != 0 || lastGlyph != 0)
				{
					Word.InnerBuilder wordBuilder = new Word.InnerBuilder(lastID);
					wordBuilder.setAltTextID(-1);
					wordBuilder.reserveGlyphSpace(lastGlyph - firstGlyph + 1);
					for (int glyphIndex = firstGlyph; glyphIndex < lastGlyph; glyphIndex++)
					{
						int glyphId = glyphs.getInt(glyphIndex, dict.TABLECOL_GLYPHID);
						// The scale column is optional; when getColNum reports it missing
						// (negative), scale 0 is used.
						int scale = glyphs.getColNum(dict.TABLECOL_SCALE) >= 0 ? glyphs.getInt(glyphIndex, dict.TABLECOL_SCALE) : 0;
						int x = glyphs.getInt(glyphIndex, dict.TABLECOL_X);
						int y = glyphs.getInt(glyphIndex, dict.TABLECOL_Y);
						wordBuilder.addGlyph(owner.getGlyph(glyphId, scale), x, y);
					}
					if (node.get(dict.NODEATTRIB_BL).toInt() != 0)
					{
						wordBuilder.setBaseline(node.get(dict.NODEATTRIB_BL).toInt());
					}
					builder.setImplicitDrawable(wordBuilder);
				}
				containers[nodeId] = builder;
			}
			return (true);
		}

		private void parseDrawable(int id)
		{
			if (id < 0 || id >= drawables.Length)
			{
				return;
			}
			if (drawables[id] == null)
			{
				// A word's glyphs run from its own first glyph up to the next word's first glyph,
				// or to the end of the glyph table for the last word, clamped to the glyph count.
				// If word 3 starts at 12 and word 4 at 17, word 3 uses glyphs 12 to 16.
				int firstGlyph = Math.Max(0, words.getInt(id, wordFirstGlyphCol));
				int endGlyph = 0;
				if (id < words.size() - 1)
				{
					endGlyph = words.getInt(id + 1, wordFirstGlyphCol);
				}
				else
				{
					endGlyph = glyphs.size();
				}
				endGlyph = Math.Min(endGlyph, glyphs.size());
				int ocrText = words.getInt(id, wordOCRCol);
				Dictionary dict = owner.dict;
				// A word with no glyphs whose OCR id is the line-break marker becomes a LineBreak.
				if (firstGlyph == endGlyph && dict._LB_.intValue() == ocrText)
				{
					drawables[id] = new LineBreak.InnerBuilder(lastID);
					return;
				}
				int linkId = words.getColNum(dict.TABLECOL_LINKID) >= 0 ? words.getInt(id, dict.TABLECOL_LINKID) : 0;
				if (dict._LINK_.intValue() == ocrText && linkId != 0)
				{
					String title = TopazStrings.EMPTY;
					// The link row is |linkId| - 1, and the sign marks an opening or closing link:
					// 3 opens row 2, -3 closes row 2. The title is read only for an opening link
					// whose row exists in the links table.
					int linkRow = linkId >= 0 ? linkId - 1 : -linkId - 1;
					Table linksTable = tables.get(dict.TABLENAME_LINKS);
					bool isClose = linkId < 0;
					if (linkId > 0 && linkRow < linksTable.size())
					{
						title = linksTable.getString(linkRow, dict.TABLECOL_TITLE);
					}
					Link.InnerBuilder linkBuilder = new Link.InnerBuilder(lastID, title, linkId);
					drawables[id] = linkBuilder;
					linkBuilder.setClose(isClose);
					linkBuilder.setResolver(new Link.LinkResolver(owner, linksTable, linkRow));
					return;
				}
				// Every other word becomes a Word with its OCR id as alt text; its baseline is set
				// only when it has at least one glyph.
				Word.InnerBuilder wordBuilder = new Word.InnerBuilder(lastID);
				wordBuilder.setAltTextID(ocrText);
				wordBuilder.reserveGlyphSpace(endGlyph - firstGlyph + 1);
				for (int i = firstGlyph; i < endGlyph; i++)
				{
					int glyphId = glyphs.getInt(i, glyphIDCol);
					int scale = glyphs.getColNum(dict.TABLECOL_SCALE) >= 0 ? glyphs.getInt(i, dict.TABLECOL_SCALE) : 0;
					int x = glyphs.getInt(i, glyphXCol);
					int y = glyphs.getInt(i, glyphYCol);
					wordBuilder.addGlyph(owner.getGlyph(glyphId, scale), x, y);
				}
				if (firstGlyph < endGlyph)
				{
					int baseline = words.getInt(id, dict.TABLECOL_BL);
					wordBuilder.setBaseline(baseline);
				}
				drawables[id] = wordBuilder;
			}
		}

		/// <summary>
		/// Each image node advances lastID by one: with val_ at 5, a node without a source leaves 6
		/// and returns null, while a node with a source gets id 5 and also leaves 6.
		/// </summary>
		private Image parseImage(Node node)
		{
			lastID.val_++;
			Dictionary dict = owner.dict;
			if (!node.get(dict.NODEATTRIB_SRC).exists())
			{
				return (null);
			}
			lastID.val_--;
			int id = node.get(dict.NODEATTRIB_SRC).toInt();
			Rectangle bounds = new Rectangle(node.get(dict.NODEATTRIB_X).toInt(), node.get(dict.NODEATTRIB_Y).toInt(), node.get(dict.NODEATTRIB_W).toInt(), node.get(dict.NODEATTRIB_H).toInt());
			return (new Image(lastID.pageNum_, lastID.val_++, bounds, new PageParser.GetImage(this, id)));
		}

		protected void setLastID(int lastID)
		{
			this.lastID.val_ = lastID;
		}

		/// <summary>
		/// Extends the builder's existing style rule with the node's tag name, and with its type
		/// and class attributes when they aren't empty.
		/// </summary>
		private static void setStyle(Container.Builder cb, Node node)
		{
			Dictionary dict = node.getDictionary();
			MatchRule.Builder ruleBuilder = new MatchRule.Builder((AbstractMatchRule)cb.getStyleRule());
			ruleBuilder.put(dict.get(dict.MATCHRULEKEY_TAG), dict.get(node.getType()));
			if (node.get(dict.NODEATTRIB_TYPE).ToString().Length > 0)
			{
				ruleBuilder.put(dict.get(dict.MATCHRULEKEY_TYPE), node.get(dict.NODEATTRIB_TYPE).ToString());
			}
			if (node.get(dict.NODEATTRIB_CLASS).ToString().Length > 0)
			{
				ruleBuilder.put(dict.get(dict.MATCHRULEKEY_CLASS), node.get(dict.NODEATTRIB_CLASS).ToString());
			}
			cb.setStyleRule(ruleBuilder.build());
		}

		/// <summary>
		/// Resolves a paragraph stem lazily: the stem container is fetched by row from
		/// owner.getPage(stemPageNum) only when getStem is called.
		/// </summary>
		public class ContainerStemProvider
		{
			private PageParser parser;

			private int stemID;

			private int stemPageNum;

			public ContainerStemProvider(PageParser parser, int stemPageNum, int stemID)
			{
				this.parser = parser;
				this.stemPageNum = stemPageNum;
				this.stemID = stemID;
			}

			public Container getStem()
			{
				return (this.parser.owner.getPage(stemPageNum).getContainerForRow(stemID));
			}
		}

		/// <summary>
		/// Continuation behaviour for hyphenated words: the objects are builders from drawables,
		/// and the SH value of the dehyphen row is passed to the WordStemProvider along with the
		/// stem's location.
		/// </summary>
		private class DehyphenBehavior : PageParser.ContinuationBehavior
		{
			private Table dehyphenTable;

			private PageParser parser;

			public DehyphenBehavior(PageParser parser, Table dehyphenTable)
			{
				this.parser = parser;
				this.dehyphenTable = dehyphenTable;
			}

			public Object getObject(int objID)
			{
				Object drawable = objID >= 0 && objID < parser.drawables.Length ? parser.drawables[objID] : null;
				if (drawable == null)
				{
					Log.log(Log.WARNING, "Couldn\'t get word " + objID + " on page " + parser.pageNum);
				}
				return (drawable);
			}

			public void setContinued(Object root, int localTableRow, int stemPageNum, int stemID)
			{
				Word.InnerBuilder word = (Word.InnerBuilder)root;
				int shWidth = dehyphenTable.getInt(localTableRow, parser.owner.dict.TABLECOL_SH);
				word.setStemProvider(new PageParser.WordStemProvider(parser, stemPageNum, stemID, shWidth));
			}

			public void setIsContinuation(Object stem)
			{
				if (stem != null)
				{
					((Word.InnerBuilder)stem).setForeign(true);
				}
			}
		}

		/// <summary>
		/// Leaves the image data unloaded until load is called, then asks the owner for it by
		/// source id.
		/// </summary>
		private class GetImage : Image.ImageLoader
		{
			private int imageId;

			private PageParser parser;

			public GetImage(PageParser parser, int imageId)
			{
				this.parser = parser;
				this.imageId = imageId;
			}

			public IImage load()
			{
				return (parser.owner.getImage(imageId));
			}
		}

		/// <summary>
		/// Continuation behaviour for paragraphs: the objects are container builders, which get a
		/// ContainerStemProvider when continued and are flagged when they are a continuation.
		/// </summary>
		private class ParaContBehavior : PageParser.ContinuationBehavior
		{
			private PageParser parser;

			public ParaContBehavior(PageParser parser)
			{
				this.parser = parser;
			}

			public Object getObject(int objID)
			{
				Object object_ = objID >= 0 && objID < parser.containers.Length ? parser.containers[objID] : null;
				if (object_ == null)
				{
					Log.log(Log.WARNING, "Couldn\'t get container " + objID + " on page " + parser.pageNum);
				}
				return (object_);
			}

			public void setContinued(Object root, int localTableRow, int stemPage, int stemID)
			{
				if (root != null)
				{
					((Container.Builder)root).setStemProvider(new PageParser.ContainerStemProvider(parser, stemPage, stemID));
				}
			}

			public void setIsContinuation(Object stem)
			{
				if (stem != null)
				{
					((Container.Builder)stem).setIsContinuation(true);
				}
			}
		}

		/// <summary>
		/// Word counterpart of ContainerStemProvider; it also keeps the SH width from the dehyphen
		/// table.
		/// </summary>
		public class WordStemProvider
		{
			private PageParser parser;

			private int shWidth;

			private int stemID;

			private int stemPageNum;

			public WordStemProvider(PageParser parser, int stemPageNum, int stemID, int shWidth)
			{
				this.parser = parser;
				this.stemPageNum = stemPageNum;
				this.stemID = stemID;
				this.shWidth = shWidth;
			}

			public int getShWidth()
			{
				return (shWidth);
			}

			public Word getStem()
			{
				return ((Word)this.parser.owner.getPage(stemPageNum).getDrawableForRow(stemID));
			}
		}


		/// <summary>
		/// Lets doContinuation treat words and containers alike: getObject maps an id to a builder
		/// or null, setContinued links a root to its stem, and setIsContinuation flags a stem.
		/// </summary>
		private interface ContinuationBehavior
		{
			Object getObject(int objID);

			void setContinued(Object root, int localTableRow, int stemPage, int stemID);

			void setIsContinuation(Object stem);
		}
	}
}
