using com.amazon.system.drawing;
using com.amazon.topaz.Internal.drawing;

namespace com.amazon.topaz.Internal.book {
	/// <summary> A placeholder drawable for a line break in HTML.
	/// It draws nothing.
	/// </summary>
	public sealed class LineBreak : Drawable {
		/// <summary>
		/// Zero-size bounds, so a line break takes no width in a line.
		/// </summary>
		public LineBreak(int pageNum, int id)
			: base(pageNum, id, new Rectangle(), 0, -1) {
		}

		public override void draw(Canvas c, Rectangle r) {
		}

		public sealed class InnerBuilder : Drawable.Builder {
			public InnerBuilder(Drawable.DrawableId id) :base(id) {
			}

			public override Drawable build() {
				return new LineBreak(getPageNum(), getID());
			}
		}
	}
}
