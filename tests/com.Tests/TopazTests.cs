using System.IO;
using System.Text;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.kcp.library.models.Internal;
using com.amazon.system.drawing;
using com.amazon.system.drawing.Internal;
using com.amazon.system.io.Internal;
using com.amazon.system.xml.Internal;
using com.amazon.topaz;
using com.amazon.topaz.exception;
using com.amazon.topaz.Internal.drawing;
using com.amazon.topaz.Internal.layout;
using com.amazon.topaz.styles;
using com.Tests.Topaz;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// Topaz page-image books: the container and its metadata, laying out and rendering a page
	/// through the Viewer, paging, links, and the refusal of protected books without their PID.
	/// </summary>
	public class TopazTests
	{
		private const long MEMORY = 64 * 1024 * 1024;

		private static TPZBook open(byte[] book)
		{
			return new TPZBook(TopazTestBook.Open(book), new ZlibInflaterFactory(), MEMORY);
		}

		/// <summary>
		/// A viewer of the test book, 200 by 70 pixels (three lines a screen), styled as the
		/// reader styles Topaz books: from an XML stylesheet. With figureRules, the image of page 1
		/// is a region of its own, styled by them.
		/// </summary>
		private static Viewer openViewer(string pageRules = "", bool continued = false, string figureRules = null)
		{
			Viewer.setImageFactory(new GdiImageFactory());
			Viewer viewer = new Viewer(open(TopazTestBook.Write(null, continued, figureRules != null)));
			viewer.resize(200, 70);
			string xml = "<stylesheet><style><rule attr='line-space' value='300'/><rule attr='tracking' value='30'/></style>"
				+ "<style _tag='page'><rule attr='display' value='block'/><rule attr='layout' value='reflow'/>" + pageRules + "</style>"
				+ (figureRules == null ? "" : "<style _tag='region' class='figure'><rule attr='layout' value='relative'/>" + figureRules + "</style>") + "</stylesheet>";
			viewer.setStyleSheet(new StyleSheet.Builder(new MemoryStream(Encoding.UTF8.GetBytes(xml)), new XmlSAXParserFactory()).build());
			return viewer;
		}

		[Fact]
		public void BookReadsItsMetadataAndPages()
		{
			TPZBook book = open(TopazTestBook.Write(null));
			Assert.Equal("A Topaz Test", book.getMetadata("Title"));
			Assert.Equal("B000TEST01", book.getMetadata("ASIN"));
			Assert.Equal("Ann Author", book.getMetadata("Authors"));
			Assert.False(book.isPIDEncrypted());
			Assert.Equal(2, book.lastPage());
			Assert.Equal(TopazTestBook.FIRST_ID, book.getPage(1).firstID());
			Assert.Equal(TopazTestBook.PAGE2_FIRST_ID, book.getPage(2).firstID());
			Assert.Equal(2, book.pageForID(TopazTestBook.PAGE2_FIRST_ID + 1));
			Assert.Equal("w0 w1\n", book.getText(1, 2));
		}

		[Fact]
		public void ViewerLaysOutAndRendersThePage()
		{
			Viewer viewer = openViewer();
			Assert.Equal(1, viewer.getPageNum());
			Assert.Equal(TopazTestBook.FIRST_ID, viewer.getStartID());
			List lines = viewer.getLines(new SimpleCanceler());
			Assert.Equal(3, lines.size());
			Assert.Equal(TopazTestBook.FIRST_ID, ((Line)lines.get(0)).GetStartID());
			Assert.True(((Line)lines.get(0)).GetElements().size() > 1);

			Assert.True(viewer.prepareScreens(new SimpleCanceler()));
			BufferedImageExtended buffer = viewer.createScreenBuffer();
			Assert.True(viewer.render(buffer.createGraphics(), new SimpleCanceler()));
			int[] pixels = new int[200 * 70];
			buffer.getRaster().getPixels(0, 0, 200, 70, pixels);
			int inked = 0;
			foreach (int p in pixels)
			{
				if ((p & 0xFFFFFF) != 0xFFFFFF)
				{
					inked++;
				}
			}
			Assert.True(inked > 100, "only " + inked + " pixels are not background");
		}

		/// <summary>
		/// A page styled inverted shows its words light on a dark ground.
		/// </summary>
		[Fact]
		public void InvertedPageIsDrawnLightOnDark()
		{
			Viewer viewer = openViewer("<rule attr='invert' value='#FFFFFF'/>");
			Assert.True(viewer.prepareScreens(new SimpleCanceler()));
			BufferedImageExtended buffer = viewer.createScreenBuffer();
			Assert.True(viewer.render(buffer.createGraphics(), new SimpleCanceler()));
			int[] pixels = new int[200 * 70];
			buffer.getRaster().getPixels(0, 0, 200, 70, pixels);
			int dark = 0;
			foreach (int p in pixels)
			{
				dark += (p & 0xFF) < 128 ? 1 : 0;
			}
			Assert.True(dark > 1000, "only " + dark + " pixels are dark");
		}

		/// <summary>
		/// A figure floated right takes the right of the paragraph's lines beside it, so they end
		/// at its left side.
		/// </summary>
		[Fact]
		public void LinesBesideARightFloatEndAtItsLeftSide()
		{
			Viewer viewer = openViewer(figureRules: "<rule attr='float' value='right'/>");
			List lines = viewer.getLines(new SimpleCanceler());
			Line figure = (Line)lines.get(2);
			Line beside = (Line)lines.get(3);
			Assert.Equal(TopazTestBook.FIRST_ID + 8, figure.GetStartID());
			Assert.True(beside.GetPos().y < figure.GetPos().y + figure.GetPos().height, "the line is not beside the figure");
			Assert.Equal(figure.GetPos().x, beside.GetPos().x + beside.GetPos().width);
		}

		[Fact]
		public void FirstPageOpeningOnAContinuedParagraphLaysOut()
		{
			Viewer viewer = openViewer(continued: true);
			System.Threading.Tasks.Task<List> lines = System.Threading.Tasks.Task.Run(() => viewer.getLines(new SimpleCanceler()));
			Assert.True(lines.Wait(20000), "the search for the paragraph's start never ends");
			Assert.False(lines.Result.isEmpty());
		}

		[Fact]
		public void NextPageAndBackReturnToTheSameLocation()
		{
			Viewer viewer = openViewer();
			int start = viewer.getStartID();
			Assert.True(viewer.nextPage(new SimpleCanceler()));
			int second = viewer.getStartID();
			Assert.True(second > start);
			Assert.True(viewer.prevPage(new SimpleCanceler()));
			Assert.Equal(start, viewer.getStartID());
			Assert.False(viewer.prevPage(new SimpleCanceler()));

			Assert.True(viewer.nextLine(new SimpleCanceler()));
			Assert.True(viewer.prevLine(new SimpleCanceler()));
			Assert.Equal(start, viewer.getStartID());

			// The pages flow on: the last screen ends with page 2's words, and there is no next.
			Assert.True(viewer.nextPage(new SimpleCanceler()));
			Assert.False(viewer.nextPage(new SimpleCanceler()));
			List lines = viewer.getLines(new SimpleCanceler());
			Assert.Equal(TopazTestBook.PAGE2_FIRST_ID + 1, ((Line)lines.get(lines.size() - 1)).GetEndID());
		}

		[Fact]
		public void LinkOnThePageGoesToItsTarget()
		{
			Viewer viewer = openViewer();
			Callback link = null;
			while (link == null)
			{
				Iterator lines = viewer.getLines(new SimpleCanceler()).iterator();
				while (lines.hasNext() && link == null)
				{
					Iterator callbacks = ((Line)lines.next()).GetCallbacks().iterator();
					while (callbacks.hasNext() && link == null)
					{
						Callback cb = (Callback)callbacks.next();
						link = cb is FollowLinkCallback ? cb : null;
					}
				}
				Assert.True(link != null || viewer.nextPage(new SimpleCanceler()), "no line carries the link");
			}
			Assert.Equal("Chapter two", link.getLabel());
			Assert.Equal("direct", link.getInfo().getType());
			Assert.Equal("2", link.getInfo().getData().get("page"));

			int before = viewer.getStartID();
			Assert.Equal("", link.run(viewer));
			Assert.Equal(2, viewer.getPageNum());
			Assert.Equal(TopazTestBook.PAGE2_FIRST_ID, viewer.getStartID());
			Assert.True(viewer.goBack());
			Assert.Equal(before, viewer.getStartID());
		}

		private sealed class ZoomCallback : Callback
		{
			public override string run(Viewer viewer) { return ""; }
			public override Info getInfo() { return new Info("zoom"); }
		}

		/// <summary>
		/// A page of one line holding one word, at 10,10 and 30 by 20, with those callbacks.
		/// </summary>
		private static com.amazon.kcp.reader.models.Internal.CTPZPage pageOfOneWord(com.amazon.foundation.util.Internal.ArrayList callbacks)
		{
			com.amazon.foundation.util.Internal.ArrayList elements = new com.amazon.foundation.util.Internal.ArrayList();
			elements.add(new LineElement(1, new Rectangle(10, 10, 30, 20), false, callbacks));
			com.amazon.foundation.util.Internal.ArrayList lines = new com.amazon.foundation.util.Internal.ArrayList();
			lines.add(new Line(1, 1, new Rectangle(10, 10, 30, 20), elements, false, new com.amazon.foundation.util.Internal.ArrayList()));
			com.amazon.kcp.reader.models.Internal.CTPZPage page = new com.amazon.kcp.reader.models.Internal.CTPZPage();
			page.updatePositions(lines, 0, 0);
			return page;
		}

		/// <summary>
		/// A tap on a word that zooms finds its area among the page's fullscreen areas, and not
		/// among its links.
		/// </summary>
		[Fact]
		public void TapOnAZoomAreaFindsIt()
		{
			com.amazon.foundation.util.Internal.ArrayList callbacks = new com.amazon.foundation.util.Internal.ArrayList();
			callbacks.add(new ZoomCallback());
			com.amazon.kcp.reader.models.Internal.CTPZPage page = pageOfOneWord(callbacks);
			page.updateAreas(new com.amazon.foundation.util.Internal.ArrayList(), new com.amazon.foundation.util.Internal.ArrayList());
			Assert.Equal(0, page.getFullscreenArea(20, 20, 0));
			Assert.Equal(-1, page.getLinkArea(20, 20, 0));
		}

		/// <summary>
		/// A tap within the margin of a note finds it, and leaves its area as it was: a later tap
		/// farther off than the margin misses it.
		/// </summary>
		[Fact]
		public void TapsNearANoteLeaveItsAreaAsItWas()
		{
			com.amazon.kcp.reader.models.Internal.CTPZPage page = pageOfOneWord(null);
			page.computeDecorations(new[] { new com.amazon.kcp.reader.models.Internal.CTPZAnnotation("w", 1, 1, 1, 1, "a note", null) });
			Assert.Equal(0, page.getNoteArea(5, 20, 10));
			Assert.Equal(-1, page.getNoteArea(60, 20, 10));
		}

		[Fact]
		public void ProtectedBookOpensOnlyWithItsPid()
		{
			byte[] protectedBook = TopazTestBook.Write("TZPID042");

			TPZBook locked = open(protectedBook);
			Assert.True(locked.isPIDEncrypted());
			Assert.Equal("A Topaz Test", locked.getMetadata("Title"));
			Assert.Throws<DRMException>(() => locked.getPage(1));

			Assert.Throws<DRMException>(() => CTPZBookBuilder.build(TopazTestBook.Open(protectedBook), new ZlibInflaterFactory(), new TestSecurity("WRONGPID"), MEMORY));

			TPZBook book = CTPZBookBuilder.build(TopazTestBook.Open(protectedBook), new ZlibInflaterFactory(), new TestSecurity("TZPID042"), MEMORY);
			Assert.Equal(TopazTestBook.PAGE2_FIRST_ID, book.getPage(2).firstID());
		}

		/// <summary>
		/// Where the graphics cannot draw glyph paths, glyphs are filled by the rasteriser into
		/// spans: a 20 by 20 pixel square comes out covered inside and empty outside.
		/// </summary>
		[Fact]
		public void GlyphOutlineFillsIntoSpans()
		{
			FreeType.TRaster raster = new FreeType.TRaster(new com.amazon.topaz.Internal.caching.Cache(com.amazon.topaz.Internal.caching.Cache.STORE_AS_IS));
			raster.reset();
			FreeType.FT_Outline outline = raster.getOutline();
			int[] x = { 40, 60, 100, 100, 100, 100, 60, 40, 0, 0, 0, 0 };
			int[] y = { 0, 0, 0, 40, 60, 100, 100, 100, 100, 60, 40, 0 };
			outline.setOutline(x, y, 0, 12, new int[] { 11 }, 0, 1, new Rectangle(100, 100), new ScaledRectangle(new Rectangle(10 << 6, 5 << 6, 20 << 6, 20 << 6), 6), FreeType.FT_OUTLINE_EVEN_ODD_FILL);
			FreeType.TRaster.Params p = raster.getBlankParams();
			p.source = outline;
			p.flags = FreeType.FT_RASTER_FLAG_AA | FreeType.FT_RASTER_FLAG_DIRECT | FreeType.FT_RASTER_FLAG_CLIP;
			Spans spans = new Spans();
			p.renderer = spans;
			p.cacheID = 7;
			Assert.Equal(0, raster.render(p));
			// About 400 pixels: libgdiplus grows anti-aliased fills by up to half a pixel a side.
			Assert.InRange(spans.area, 390, 445);
			Assert.Equal(255, spans.at(20, 15));
			Assert.Equal(0, spans.at(5, 15));
			Assert.Equal(0, spans.at(20, 30));
		}

		private sealed class Spans : FreeType.IRenderSpans
		{
			public double area;
			private readonly int[,] cover = new int[64, 64];

			public int at(int x, int y)
			{
				return cover[x, y];
			}

			public void gray_spans(int y, int count, int[] spans_x, int[] spans_len, int[] spans_cover)
			{
				for (int i = 0; i < count; i++)
				{
					for (int x = spans_x[i]; x < spans_x[i] + spans_len[i]; x++)
					{
						cover[x, y] = spans_cover[i];
						area += spans_cover[i] / 255.0;
					}
				}
			}
		}
	}
}
