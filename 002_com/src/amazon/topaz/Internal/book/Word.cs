using com.amazon.foundation.util.Internal;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.binxml;
using com.amazon.topaz.Internal.drawing;

namespace com.amazon.topaz.Internal.book
{
	/// <summary>
	/// A word drawn from glyphs. Each glyph sits at its own position in page coordinates (the
	/// top left of the glyph's box); the word's bounds are the union of the glyph boxes. A word
	/// hyphenated across a line or page knows where its continuation (stem) is and can be joined
	/// with it into one glommed word; the continuation itself is marked foreign.
	/// </summary>
	public sealed class Word : Drawable
	{
		private Word _comesFrom;
		private Word _glommed;
		private readonly bool foreign;
		private readonly Glyph[] glyphs;
		private readonly Word stem;
		private PageParser.WordStemProvider stemProvider;
		private readonly int[] xs;
		private readonly int[] ys;

		private Word(InnerBuilder b, Rectangle bounds, int baseline, Glyph[] glyphs, int[] xs, int[] ys)
			: base(b.getPageNum(), b.getID(), bounds, baseline, b.altTextID)
		{
			this.glyphs = glyphs;
			this.xs = xs;
			this.ys = ys;
			foreign = b.foreign;
			stemProvider = b.stemProvider;
			stem = b.stem;
		}

		/// <summary>
		/// The word this one continues, once that word has been joined with it; null otherwise.
		/// </summary>
		public Word comesFrom()
		{
			return _comesFrom;
		}

		public override void draw(Canvas c, Rectangle target)
		{
			Rectangle bounds = getBounds();
			if (!bounds.isEmpty())
			{
				for (int i = 0; i < glyphs.Length; i++)
				{
					if (glyphs[i] != null)
					{
						Rectangle size = glyphs[i].getSize();
						Rectangle box = new Rectangle(xs[i], ys[i], size.width, size.height);
						c.draw(glyphs[i].getImage(), RectangleUtils.remap(box, bounds, target));
					}
				}
			}
			c.drawMeta(this, target);
		}

		/// <summary>
		/// For a glommed word, the joined text: the first part without its trailing hyphen, then
		/// the stem's text.
		/// </summary>
		public override string getAltText(Dictionary dict)
		{
			string text = base.getAltText(dict);
			if (stem == null)
			{
				return text;
			}
			if (text.EndsWith("-"))
			{
				text = text.Substring(0, text.Length - 1);
			}
			return text + stem.getAltText(dict);
		}

		/// <summary>
		/// The word joined with its stem: this word's glyphs left of the hyphen (the last shWidth
		/// of its width), followed by the stem's glyphs set on this word's baseline. Null when the
		/// word is not hyphenated or its stem cannot be found. The stem then records that it comes
		/// from this word.
		/// </summary>
		public Word glommed()
		{
			if (_glommed == null && stemProvider != null)
			{
				int shWidth = stemProvider.getShWidth();
				Word stemWord = stemProvider.getStem();
				stemProvider = null;
				if (stemWord != null)
				{
					Rectangle bounds = getBounds();
					Rectangle stemBounds = stemWord.getBounds();
					int cut = RectangleUtils.X2(bounds) - shWidth;
					int dx = cut - stemBounds.x;
					int dy = (bounds.y + getBaseline()) - (stemBounds.y + stemWord.getBaseline());
					InnerBuilder b = new InnerBuilder(new Drawable.DrawableId(getPageNum(), getID()));
					b.setAltTextID(getAltTextID());
					b.reserveGlyphSpace(glyphs.Length + stemWord.glyphs.Length);
					for (int i = 0; i < glyphs.Length; i++)
					{
						if (xs[i] < cut)
						{
							b.addGlyph(glyphs[i], xs[i], ys[i]);
						}
					}
					for (int i = 0; i < stemWord.glyphs.Length; i++)
					{
						b.addGlyph(stemWord.glyphs[i], stemWord.xs[i] + dx, stemWord.ys[i] + dy);
					}
					b.setBaseline(bounds.y + getBaseline());
					b.stem = stemWord;
					_glommed = (Word)b.build();
					stemWord._comesFrom = this;
				}
			}
			return _glommed;
		}

		public bool isForeign()
		{
			return foreign;
		}

		/// <summary>
		/// Collects the glyphs of one word row while its page is parsed.
		/// </summary>
		public sealed class InnerBuilder : Drawable.Builder
		{
			internal int altTextID = -1;
			private int baseline;
			private bool baselineSet;
			internal bool foreign;
			private readonly ArrayList glyphs = new ArrayList();
			internal Word stem;
			internal PageParser.WordStemProvider stemProvider;
			private readonly ArrayList xs = new ArrayList();
			private readonly ArrayList ys = new ArrayList();

			public InnerBuilder(Drawable.DrawableId id) : base(id)
			{
			}

			/// <summary>
			/// A glyph that could not be loaded (null) keeps its place and draws nothing.
			/// </summary>
			public void addGlyph(Glyph glyph, int x, int y)
			{
				glyphs.add(glyph);
				xs.add(x);
				ys.add(y);
			}

			/// <summary>
			/// The baseline was given as a page y; the word keeps it relative to the top of its
			/// bounds. Without one, the baseline is the bottom of the bounds.
			/// </summary>
			public override Drawable build()
			{
				int n = glyphs.size();
				Glyph[] g = new Glyph[n];
				int[] x = new int[n];
				int[] y = new int[n];
				Rectangle bounds = null;
				for (int i = 0; i < n; i++)
				{
					g[i] = (Glyph)glyphs.get(i);
					x[i] = (int)xs.get(i);
					y[i] = (int)ys.get(i);
					if (g[i] != null)
					{
						Rectangle size = g[i].getSize();
						Rectangle box = new Rectangle(x[i], y[i], size.width, size.height);
						bounds = bounds == null ? box : bounds.union(box);
					}
				}
				if (bounds == null)
				{
					bounds = new Rectangle();
				}
				return new Word(this, bounds, baselineSet ? baseline - bounds.y : bounds.height, g, x, y);
			}

			public void reserveGlyphSpace(int count)
			{
				glyphs.ensureCapacity(count);
				xs.ensureCapacity(count);
				ys.ensureCapacity(count);
			}

			public void setAltTextID(int altTextID)
			{
				this.altTextID = altTextID;
			}

			public void setBaseline(int baseline)
			{
				this.baseline = baseline;
				baselineSet = true;
			}

			public void setForeign(bool foreign)
			{
				this.foreign = foreign;
			}

			public void setStemProvider(PageParser.WordStemProvider stemProvider)
			{
				this.stemProvider = stemProvider;
			}
		}
	}
}
