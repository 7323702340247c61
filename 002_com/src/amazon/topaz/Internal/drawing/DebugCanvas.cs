/*
 * A Canvas whose drawing calls are turned into class-name lists and rectangles rather than pixels.
 * Most drawing methods first map their target through drawZoom, build a list of class names such
 * as "color" plus the operation, and pass it to printRect, which joins the names with spaces and
 * formats the color as a #rrggbb string. Images are deferred: draw(IImage) only stores the zoomed
 * rectangle, and close later sends each stored rectangle with the class "img". Screen width and
 * height are fixed at construction.
 */
using System;
using System.Text;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system.drawing;
using com.amazon.topaz.exception;
using com.amazon.topaz.Internal.binxml;
using com.amazon.topaz.Internal.book;

namespace com.amazon.topaz.Internal.drawing
{
	internal class DebugCanvas : Canvas
	{
		private readonly Dictionary _dict;
		private int _height;
		/// <summary>
		/// Zoomed rectangles of drawn images, in call order, waiting for close.
		/// </summary>
		private LinkedList _images;
		private int _width;

		internal DebugCanvas(Dictionary dict, int width, int height)
			{
			_dict = dict;
			_width = width;
			_height = height;
			_images = new LinkedList();
			}

		public override void clearRect(Rectangle target)
			{
			target = drawZoom(target);
			LinkedList args = new LinkedList();
			args.add("color");
			args.add("clearRect");
			// backgroundColor comes from the Canvas base; clearing is reported with that color,
			// not a passed one.
			printRect(target, args, backgroundColor);
			}

		public void close()
			{
			LinkedList args = new LinkedList();
			args.add("img");
			// The list is not cleared, so a second close reports the same images again.
			Iterator iter = _images.iterator();
			while (iter.hasNext())
				{
				Rectangle e = (Rectangle) iter.next();
				printRect(e, args);
				}
			}

		public override void draw(Color color, Rectangle target)
			{
			target = drawZoom(target);
			LinkedList args = new LinkedList();
			args.add("color");
			printRect(target, args, color);
			}

		public override void draw(IImage image, Rectangle target)
			{
			target = drawZoom(target);
			// Stores a new Rectangle built from the zoomed target; the image itself is not kept.
			_images.add(new Rectangle(target));
			}

		public override void drawMeta(Word word, Rectangle target)
			{
			string altText = TopazStrings.EMPTY;
			// Alt text that cannot be read, through an IOException or a TopazException, is
			// reported as the empty string.
			try
				{
				altText = word.getAltText(_dict);
				}
			catch (System.IO.IOException)
				{
				
				}
			catch (TopazException)
				{
				
				}
			drawMeta(TopazStrings.CANVAS_TYPE_WORD, altText, target);
			}

		public override void drawMeta(string type, string text, Rectangle target)
			{
			// Glyph metadata is dropped before any zoom or formatting is done.
			if ("Glyph".Equals(type))
				{
					return;
				}
			target = drawZoom(target);
			LinkedList args = new LinkedList();
			args.add(type);
			printRect(target, args, null, text);
			}

		public override int getScreenHeight()
			{
			return _height;
			}

		public override int getScreenWidth()
			{
			return _width;
			}

		/// <summary>
		/// Pads one-digit results to two: 10 gives "a" and then "0a", while 255 gives "ff".
		/// </summary>
		private static string intToZeroPaddedHex(int value)
			{
			string hex = Convert.ToString(value, 16);
			if (hex.Length == 1)
				{
				hex = "0" + hex;
				}
			return hex;
			}

		public override void invert(Color color, Rectangle target)
			{
			target = drawZoom(target);
			LinkedList args = new LinkedList();
			args.add("color");
			args.add("invert");
			printRect(target, args, color);
			}

		private static void printRect(Rectangle target, LinkedList classes)
			{
			printRect(target, classes, null, null);
			}

		private static void printRect(Rectangle target, LinkedList classes, Color c)
			{
			printRect(target, classes, c, null);
			}

		private static void printRect(Rectangle target, LinkedList classes, Color c, string text)
			{
			if (text == null)
				{
				// A missing text becomes a non-breaking space entity, so text is not null below.
				text = "&nbsp;";
				}
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			if (classes != null)
				{
				// Works on a copy so removeFirst does not shorten the caller's list; ["color",
				// "shade"] becomes "color shade", with no leading space.
				LinkedList tmp = new LinkedList(classes);
				if (!tmp.isEmpty())
					{
					buf.Append(tmp.removeFirst());
					}
				Iterator iter = tmp.iterator();
				while (iter.hasNext())
					{
					string e = (string) iter.next();
					buf.Append(' ');
					buf.Append(e);
					}
				}
			if (c != null)
				{
				// Each channel becomes two hex digits: red 255, green 0 and blue 16 give
				// "#ff0010".
				string r = intToZeroPaddedHex(c.getRed());
				string g = intToZeroPaddedHex(c.getGreen());
				string b = intToZeroPaddedHex(c.getBlue());
				string hexColor = "#" + r + g + b;
				}
			}

		public override void shade(Color color, Rectangle target)
			{
			target = drawZoom(target);
			LinkedList args = new LinkedList();
			args.add("color");
			args.add("shade");
			printRect(target, args, color);
			}
		}
	}
