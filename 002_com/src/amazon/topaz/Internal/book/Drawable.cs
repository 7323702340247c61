using com.amazon.system.drawing;
using com.amazon.topaz.Internal.binxml;
using com.amazon.topaz.Internal.drawing;

namespace com.amazon.topaz.Internal.book
{
	/// <summary>
	/// Something placed on a page: a word, an image, a link marker or a line break. It has a
	/// page, a location ID, bounds in page coordinates (twips), a baseline measured down from the
	/// top of its bounds, and optionally the dictionary index of its alternate text (-1 for none).
	/// </summary>
	public abstract class Drawable
	{
		private readonly int altTextID;
		private readonly int baseline;
		private readonly Rectangle bounds;
		private readonly int id;
		private readonly int pageNum;

		protected Drawable(int pageNum, int id, Rectangle bounds, int baseline, int altTextID)
		{
			this.pageNum = pageNum;
			this.id = id;
			this.bounds = new Rectangle(bounds);
			this.baseline = baseline;
			this.altTextID = altTextID;
		}

		public virtual void draw(Canvas c)
		{
			draw(c, getBounds());
		}

		/// <summary>
		/// Draws the drawable scaled into the target rectangle, in book coordinates.
		/// </summary>
		public abstract void draw(Canvas c, Rectangle target);

		public virtual string getAltText(Dictionary dict)
		{
			if (altTextID < 0)
			{
				return TopazStrings.EMPTY;
			}
			return dict.get(altTextID);
		}

		protected int getAltTextID()
		{
			return altTextID;
		}

		public int getBaseline()
		{
			return baseline;
		}

		/// <summary>
		/// Returns a copy, so callers may change it.
		/// </summary>
		public Rectangle getBounds()
		{
			return new Rectangle(bounds);
		}

		public int getID()
		{
			return id;
		}

		public int getPageNum()
		{
			return pageNum;
		}

		public override string ToString()
		{
			return "(" + pageNum + ":" + id + ")";
		}

		/// <summary>
		/// The running position of a page parser: the page and the next free location ID.
		/// </summary>
		public sealed class DrawableId
		{
			public int pageNum_;
			public int val_;

			public DrawableId(int pageNum, int val)
			{
				pageNum_ = pageNum;
				val_ = val;
			}
		}

		/// <summary>
		/// Collects what a drawable needs while its page is parsed. Creating a builder takes the
		/// next location ID from the running DrawableId, so drawables number in parse order.
		/// </summary>
		public abstract class Builder
		{
			private readonly int id;
			private readonly int pageNum;

			protected Builder(DrawableId id)
			{
				pageNum = id.pageNum_;
				this.id = id.val_++;
			}

			public abstract Drawable build();

			public int getID()
			{
				return id;
			}

			public int getPageNum()
			{
				return pageNum;
			}
		}
	}
}
