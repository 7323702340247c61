using com.amazon.foundation.util;
using com.amazon.topaz.Internal;

namespace com.amazon.topaz
{
    /// <summary>
    /// <para/>
    /// The entry point to the rendering system. The renderer takes in a TPZBook and a
    /// StyleSheet then allows one to get RenderContext instances used to render individual pages of a book.
    /// </summary>
    public class Renderer
    {
        /// <summary>
        /// The book this renderer is bound to.
        /// </summary>
        public readonly TPZBook book;

        /// <summary>
        /// The format code.
        /// </summary>
        public readonly int format;

        /// <summary>
        /// The style sheet to use when rendering.
        /// </summary>
        public readonly com.amazon.topaz.styles.StyleSheet styleSheet;

        public Renderer(TPZBook book, com.amazon.topaz.styles.StyleSheet styleSheet, int format)
        {
            this.book = book;
            this.styleSheet = styleSheet;
            this.format = format;
        }

        /// <summary>
        /// Popup contexts render the given items instead of the book flow. The margins and DPI are
        /// passed through unchanged.
        /// </summary>
        public RenderContext CreatePopupRenderContext(List popupItems, Session session, int screenDPI, int marginL, int marginR)
        {
            return new RenderContext(this, popupItems, session, screenDPI, marginL, marginR);
        }

        public RenderContext CreateRenderContext(Session session, int screenDPI, int marginL, int marginR)
        {
            return new RenderContext(this, null, session, screenDPI, marginL, marginR);
        }
    }
}
