using System.Collections.Generic;
using System.Linq;
using com.amazon.system.drawing;
using com.amazon.system.drawing.Internal;

namespace com.Tests
{
	/// <summary>
	/// A Graphics that records what is drawn on it: the texts with their positions, the images
	/// and the rectangles.
	/// </summary>
	internal class MobiLayoutScreen : Graphics
	{
		internal readonly List<KeyValuePair<string, int[]>> texts = new List<KeyValuePair<string, int[]>>();
		internal readonly List<int[]> images = new List<int[]>();
		internal readonly List<int[]> rectangles = new List<int[]>();
		private int color;
		private Font font;

		/// <summary>
		/// The words drawn, line by line (same y), each line in x order joined by blanks.
		/// </summary>
		internal List<string> lines()
		{
			return texts.Where(t => t.Key.Trim().Length > 0).GroupBy(t => t.Value[1]).OrderBy(g => g.Key)
				.Select(g => string.Join(" ", g.OrderBy(t => t.Value[0]).Select(t => t.Key.Trim()))).ToList();
		}

		public void drawArc(int x, int y, int width, int height, int startAngle, int arcAngle)
		{
		}

		public void drawBufferedImage(BufferedImage bufferedImage, int x, int y)
		{
		}

		public void drawImage(Image image, int x, int y)
		{
			images.Add(new int[] { x, y, image.getWidth(), image.getHeight() });
		}

		public void drawLine(int x1, int y1, int x2, int y2)
		{
		}

		public void drawRect(int x, int y, int width, int height)
		{
			rectangles.Add(new int[] { x, y, width, height });
		}

		public void drawText(char[] text, int offset, int length, int x, int y, int width)
		{
			texts.Add(new KeyValuePair<string, int[]>(new string(text, offset, length), new int[] { x, y, width }));
		}

		public void fillArc(int x, int y, int width, int height, int startAngle, int arcAngle)
		{
		}

		public void fillRect(int x, int y, int width, int height)
		{
		}

		public int getColor()
		{
			return color;
		}

		public Font getFont()
		{
			return font;
		}

		public void invert(int x, int y, int width, int height)
		{
		}

		public void setColor(int rgb)
		{
			color = rgb;
		}

		public void setFont(Font font)
		{
			this.font = font;
		}
	}

	/// <summary>
	/// The images of System.Drawing, without page buffers, so pages are drawn straight on the
	/// screen they are shown on.
	/// </summary>
	internal class MobiLayoutImageFactory : ImageFactory
	{
		private readonly GdiImageFactory images = new GdiImageFactory();

		public BufferedImage getBufferedImage(int width, int height)
		{
			return null;
		}

		public Image getImage(sbyte[] imageData, Dimension maxDimension, int sourceType)
		{
			return images.getImage(imageData, maxDimension, sourceType);
		}

		public Image getNotCachedImage(sbyte[] imageData, Dimension maxDimension, int sourceType)
		{
			return images.getNotCachedImage(imageData, maxDimension, sourceType);
		}
	}

	/// <summary>
	/// The security of a device that reads only books without encryption.
	/// </summary>
	internal class MobiLayoutSecurity : com.amazon.system.security.Security
	{
		public override string[] getAccountSecrets()
		{
			return new string[0];
		}

		public override com.amazon.system.security.IBase64 getBase64()
		{
			return null;
		}

		public override string getDeviceSerialNumber()
		{
			return "";
		}

		public override string getPassword(int nbAttemptLeft, int nbAttempt)
		{
			return null;
		}

		public override string getPID()
		{
			return "";
		}

		public override com.amazon.system.security.IMessageDigest getSHA1MessageDigest()
		{
			return null;
		}

		public override string getStorageSerialNumber(string identifier)
		{
			return "";
		}

		public override int getStorageType(string identifier)
		{
			return 0;
		}
	}
}
