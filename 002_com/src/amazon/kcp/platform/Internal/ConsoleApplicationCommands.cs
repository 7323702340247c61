using System.IO;
using com.amazon.system.drawing;
using com.selvano.common.library.reader;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// The host actions a book asks for, carried out for a console user: links, phone numbers, tool
	/// tips, buy and details requests, annotations and indexes are printed; an image is saved to a
	/// file of the data folder and its path printed. The table-navigation arrows are small triangles
	/// in the middle of the left and right margins of the page.
	/// </summary>
	public class ConsoleApplicationCommands : ApplicationCommands
	{
		private const int ARROW_SIZE = 12;
		// The direction of BookViewManager.TableNavigation that points left (right is 0).
		private const int LEFT = 2;

		private readonly string imageFolder;
		private int imageCount;
		private readonly TextWriter output;
		private int pageHeight = 800;
		private int pageWidth = 480;

		public ConsoleApplicationCommands(TextWriter output, string imageFolder)
		{
			this.output = output;
			this.imageFolder = imageFolder;
		}

		public void setPageSize(int width, int height)
		{
			pageWidth = width;
			pageHeight = height;
		}

		public void buyBook(BookItem book, string fallBackURL)
		{
			output.WriteLine("Buy \"" + book.getTitle() + "\": " + fallBackURL);
		}

		public void drawTableNavigation(Graphics graphics, int direction, bool selected)
		{
			Rectangle area = arrowArea(direction);
			int middle = area.y + ARROW_SIZE / 2;
			int tip = direction == LEFT ? area.x : area.x + ARROW_SIZE;
			int back = direction == LEFT ? area.x + ARROW_SIZE : area.x;
			int step = tip < back ? 1 : -1;
			graphics.setColor(selected ? 0x0000FF : 0x000000);
			// A filled triangle, one vertical line per column from the tip to the back.
			for (int x = tip, half = 0; x != back + step; x += step, half++)
			{
				graphics.drawLine(x, middle - half / 2, x, middle + half / 2);
			}
		}

		public void makePhoneCall(string phoneNumber)
		{
			output.WriteLine("Phone: " + phoneNumber);
		}

		public bool onTableNavigation(int x, int y, int direction)
		{
			Rectangle area = arrowArea(direction);
			return x >= area.x && x <= area.x + area.width && y >= area.y && y <= area.y + area.height;
		}

		public void openAnnotation(AnnotationItem annotation)
		{
			output.WriteLine("Annotation at " + annotation.getBeginPosition() + ": " + annotation.getTitle());
		}

		public void openExternalLink(string url)
		{
			output.WriteLine("Link: " + url);
		}

		public void openImage(sbyte[] data)
		{
			imageCount++;
			string path = Path.Combine(imageFolder, "image" + imageCount + ".img");
			File.WriteAllBytes(path, (byte[])(object)data);
			output.WriteLine("Image: " + path);
		}

		public void openIndex(IndexDescriptor index)
		{
			output.WriteLine("Index: " + index.pIndexName + " of \"" + index.pBookTitle + "\"");
		}

		public void refreshBookScreen()
		{
			output.WriteLine("(page changed)");
		}

		public void showMarketingBookDetails(BookItem book, string fallBackURL)
		{
			output.WriteLine("Details of \"" + book.getTitle() + "\": " + fallBackURL);
		}

		public void toolTip(string text)
		{
			output.WriteLine("Tip: " + text);
		}

		private Rectangle arrowArea(int direction)
		{
			int x = direction == LEFT ? 2 : pageWidth - ARROW_SIZE - 2;
			return new Rectangle(x, (pageHeight - ARROW_SIZE) / 2, ARROW_SIZE, ARROW_SIZE);
		}
	}
}
