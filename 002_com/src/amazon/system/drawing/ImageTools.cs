namespace com.amazon.system.drawing
{
	/// <summary>
	/// Reads facts about encoded images from their bytes, without decoding them.
	/// </summary>
	public static class ImageTools
	{
		/// <summary>
		/// The width and height stored in a JPEG, PNG, GIF or BMP image; 0 by 0 for other or
		/// damaged data.
		/// </summary>
		public static void getImageInfo(sbyte[] data, out Dimension dimension)
		{
			dimension = new Dimension();
			if (data == null || data.Length < 10)
			{
				return;
			}
			if (at(data, 0) == 0xFF && at(data, 1) == 0xD8)
			{
				readJpeg(data, dimension);
			}
			else if (at(data, 0) == 0x89 && at(data, 1) == 'P' && at(data, 2) == 'N' && at(data, 3) == 'G' && data.Length >= 24)
			{
				dimension.width = bigEndian(data, 16, 4);
				dimension.height = bigEndian(data, 20, 4);
			}
			else if (at(data, 0) == 'G' && at(data, 1) == 'I' && at(data, 2) == 'F')
			{
				dimension.width = littleEndian(data, 6, 2);
				dimension.height = littleEndian(data, 8, 2);
			}
			else if (at(data, 0) == 'B' && at(data, 1) == 'M' && data.Length >= 26)
			{
				dimension.width = System.Math.Abs(littleEndian(data, 18, 4));
				dimension.height = System.Math.Abs(littleEndian(data, 22, 4));
			}
		}

		/// <summary>
		/// Walks the marker segments up to the first start-of-frame, which holds the height and
		/// then the width.
		/// </summary>
		private static void readJpeg(sbyte[] data, Dimension dimension)
		{
			int pos = 2;
			while (pos + 3 < data.Length)
			{
				if (at(data, pos) != 0xFF)
				{
					return;
				}
				int marker = at(data, pos + 1);
				if (marker == 0xFF)
				{
					pos++;
					continue;
				}
				if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
				{
					pos += 2;
					continue;
				}
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					if (pos + 8 < data.Length)
					{
						dimension.height = bigEndian(data, pos + 5, 2);
						dimension.width = bigEndian(data, pos + 7, 2);
					}
					return;
				}
				pos += 2 + bigEndian(data, pos + 2, 2);
			}
		}

		private static int at(sbyte[] data, int pos)
		{
			return data[pos] & 0xFF;
		}

		private static int bigEndian(sbyte[] data, int pos, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
			{
				value = (value << 8) | at(data, pos + i);
			}
			return value;
		}

		private static int littleEndian(sbyte[] data, int pos, int count)
		{
			int value = 0;
			for (int i = count - 1; i >= 0; i--)
			{
				value = (value << 8) | at(data, pos + i);
			}
			return value;
		}
	}
}
