using System;
using System.IO;
using System.Text;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.system.drawing.Internal;
using com.amazon.system.io.Internal;
using com.amazon.system.xml.Internal;
using com.amazon.topaz;
using com.amazon.topaz.styles;
using com.Tests.Topaz;
using Xunit;

namespace com.Tests
{
	public class TopazDebug
	{
		[Fact]
		public void Dump()
		{
			Viewer.setImageFactory(new GdiImageFactory());
			Viewer viewer = new Viewer(new TPZBook(TopazTestBook.Open(TopazTestBook.Write(null)), new ZlibInflaterFactory(), 64*1024*1024));
			viewer.resize(200, 70);
			string xml = "<stylesheet><style><rule attr='line-space' value='300'/><rule attr='tracking' value='30'/></style>"
				+ "<style _tag='page'><rule attr='display' value='block'/><rule attr='layout' value='reflow'/></style></stylesheet>";
			viewer.setStyleSheet(new StyleSheet.Builder(new MemoryStream(Encoding.UTF8.GetBytes(xml)), new XmlSAXParserFactory()).build());
			for (int k = 0; k < 8; k++)
			{
				Console.WriteLine("page " + viewer.getPageNum() + " start " + viewer.getStartID());
				Iterator it = viewer.getLines(new SimpleCanceler()).iterator();
				while (it.hasNext())
				{
					Line l = (Line)it.next();
					Console.WriteLine("  line " + l.GetStartID() + "-" + l.GetEndID() + " pos " + l.GetPos().x + "," + l.GetPos().y + " " + l.GetPos().width + "x" + l.GetPos().height + " elements " + l.GetElements().size() + " cbs " + l.GetCallbacks().size());
				}
				if (!viewer.nextPage(new SimpleCanceler())) { Console.WriteLine("no next"); break; }
			}
		}
	}
}
