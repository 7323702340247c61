using System.IO;
using System.IO.Compression;
using Com.Amazon.System.Io;

namespace com.amazon.system.io.Internal
{
	/// <summary>
	/// Inflates a zlib stream (a two-byte header, then deflate data) over System.IO.Compression; raw
	/// deflate data without the header is taken too. SetInput starts a new stream; successive Inflate
	/// calls continue it and return 0 once it is exhausted.
	/// </summary>
	public class ZlibInflater : Inflater
	{
		private DeflateStream stream;

		public void SetInput(sbyte[] b, int off, int len)
		{
			byte[] data = new byte[len];
			System.Buffer.BlockCopy(b, off, data, 0, len);
			int start = 0;
			// A zlib header: compression method 8 and a check value that makes the pair a multiple of 31.
			if (len >= 2 && (data[0] & 0x0F) == 8 && ((data[0] << 8) | data[1]) % 31 == 0)
			{
				start = 2;
			}
			stream = new DeflateStream(new MemoryStream(data, start, len - start), CompressionMode.Decompress);
		}

		public int Inflate(sbyte[] b, int off, int len)
		{
			if (stream == null)
			{
				return 0;
			}
			byte[] buffer = new byte[len];
			int total = 0;
			while (total < len)
			{
				int read = stream.Read(buffer, total, len - total);
				if (read <= 0)
				{
					break;
				}
				total += read;
			}
			System.Buffer.BlockCopy(buffer, 0, b, off, total);
			return total;
		}
	}
}
