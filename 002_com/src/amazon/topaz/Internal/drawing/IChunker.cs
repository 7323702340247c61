using System.Runtime.CompilerServices;
using com.amazon.system.io;
using com.amazon.topaz.exception;
using com.amazon.topaz.Internal.binxml;
using com.amazon.topaz.Internal.performance;
using Com.Amazon.System.Io;
using Records = System.Collections.Generic.Dictionary<string, com.amazon.topaz.Internal.drawing.IChunker.Record[]>;

namespace com.amazon.topaz.Internal.drawing
{
	/// <summary>
	/// Reads the container a Topaz book is stored in: named chunks, each name with any number of
	/// records, read on demand and kept until flushed.
	/// <para/>
	/// Layout. Integers are binxml integers (big-endian base-128, a leading 0xFF marking a
	/// negative value, as ByteArrayDeserializer.readInt reads them); a string is an integer byte
	/// count followed by that many bytes of UTF-8.
	/// <code>
	///   4 bytes   "TPZ0"
	///   integer   length of the header in bytes, followed by the header:
	///     integer flags; bit 0 set means the book is protected by a PID
	///     integer number of chunk names, then for each name:
	///       string  the name ("metadata", "dict", "other", "page", "glyphs", "img", "dkey")
	///       integer number of records with that name, then for each record:
	///         integer offset of the record's data from the start of the file
	///         integer length of the stored data
	///         integer length of the data once inflated, or 0 when it is stored uncompressed
	///         integer 1 when the stored data is encrypted, 0 otherwise
	/// </code>
	/// Compressed data is a zlib stream (RFC 1950), inflated through the InflaterFactory.
	/// Encrypted data is encrypted with Crypto, keyed with the book's PID, after compressing.
	/// A protected book has a "dkey" record holding its PID encrypted with itself; setPID accepts
	/// a PID only when that record decrypts with it to the PID. Reading an encrypted record
	/// before a PID is accepted throws DRMException. The metadata records are left unencrypted,
	/// as the metadata is read before the PID is known.
	/// </summary>
	public sealed class IChunker
	{
		private static readonly byte[] MAGIC = { (byte)'T', (byte)'P', (byte)'Z', (byte)'0' };

		private readonly System.Collections.Generic.Dictionary<string, sbyte[][]> cache = new System.Collections.Generic.Dictionary<string, sbyte[][]>();
		private readonly bool encrypted;
		private readonly InflaterFactory inflaterFactory;
		private sbyte[] pid;
		private readonly Records records = new Records();
		private readonly IFileInputStream stream;

		public IChunker(IFileInputStream stream, InflaterFactory inflaterFactory)
		{
			this.stream = stream;
			this.inflaterFactory = inflaterFactory;
			stream.resetAndSkip(0);
			sbyte[] magic = readFully(MAGIC.Length);
			for (int i = 0; i < MAGIC.Length; i++)
			{
				if ((byte)magic[i] != MAGIC[i])
				{
					throw new MismatchedChunkException("Not a Topaz container");
				}
			}
			int headerLength = new InputStreamDeserializer(stream).readInt();
			ByteArrayDeserializer header = new ByteArrayDeserializer(readFully(headerLength));
			encrypted = (header.readInt() & 1) != 0;
			int numNames = header.readInt();
			for (int n = 0; n < numNames; n++)
			{
				string name = header.readString();
				Record[] list = new Record[header.readInt()];
				for (int i = 0; i < list.Length; i++)
				{
					list[i] = new Record(header.readInt(), header.readInt(), header.readInt(), header.readInt() != 0);
				}
				records[name] = list;
			}
		}

		/// <summary>
		/// Drops the kept data of one record; it is read again when next asked for.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void flush(string name, int index)
		{
			sbyte[][] kept;
			if (cache.TryGetValue(name, out kept) && index >= 0 && index < kept.Length)
			{
				kept[index] = null;
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void flushAll()
		{
			cache.Clear();
		}

		/// <summary>
		/// The data of one record, decrypted and inflated. A missing record throws
		/// MismatchedChunkException.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public sbyte[] getChunkData(string name, int index)
		{
			Record[] list;
			if (!records.TryGetValue(name, out list) || index < 0 || index >= list.Length)
			{
				throw new MismatchedChunkException("No chunk " + name + " " + index);
			}
			sbyte[][] kept;
			if (!cache.TryGetValue(name, out kept))
			{
				kept = new sbyte[list.Length][];
				cache[name] = kept;
			}
			if (kept[index] == null)
			{
				kept[index] = read(list[index]);
			}
			return kept[index];
		}

		public int getFileSize()
		{
			return (int)stream.size();
		}

		private sbyte[] inflate(sbyte[] data, int inflatedLength)
		{
			Inflater inflater = inflaterFactory.NewInflater();
			inflater.SetInput(data, 0, data.Length);
			sbyte[] result = new sbyte[inflatedLength];
			int done = 0;
			while (done < inflatedLength)
			{
				int n = inflater.Inflate(result, done, inflatedLength - done);
				if (n <= 0)
				{
					throw new DecompressionException("Chunk inflated to " + done + " of " + inflatedLength + " bytes");
				}
				done += n;
			}
			return result;
		}

		public bool isPIDEncrypted()
		{
			return encrypted;
		}

		/// <summary>
		/// Counts the records with this name; 0 when there are none.
		/// </summary>
		public int numChunks(string name)
		{
			Record[] list;
			return records.TryGetValue(name, out list) ? list.Length : 0;
		}

		private sbyte[] read(Record r)
		{
			sbyte[] data;
			lock (stream)
			{
				stream.resetAndSkip(r.offset);
				data = readFully(r.length);
			}
			TopazPerfCounters.CHUNK_BYTES_LOADED.increment(r.length);
			if (r.encrypted)
			{
				if (pid == null)
				{
					throw new DRMException("The book is protected and no PID has been accepted");
				}
				new Crypto(pid).decrypt(data, data.Length);
			}
			if (r.inflatedLength > 0)
			{
				data = inflate(data, r.inflatedLength);
			}
			return data;
		}

		private sbyte[] readFully(int length)
		{
			if (length < 0)
			{
				throw new EndOfFileException("readFully");
			}
			sbyte[] buffer = new sbyte[length];
			int done = 0;
			while (done < length)
			{
				int n = stream.Read((byte[])(object)buffer, done, length - done);
				if (n <= 0)
				{
					throw new EndOfFileException("readFully");
				}
				done += n;
			}
			return buffer;
		}

		/// <summary>
		/// Accepts the PID when the book is not protected, or when the "dkey" record decrypts with
		/// it to the PID itself. Returns whether the PID was accepted.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool setPID(sbyte[] pid)
		{
			if (!encrypted)
			{
				return true;
			}
			if (pid == null || pid.Length == 0 || numChunks(TopazStrings.CHUNKNAME_DKEY) == 0)
			{
				return false;
			}
			Record r = records[TopazStrings.CHUNKNAME_DKEY][0];
			sbyte[] check;
			lock (stream)
			{
				stream.resetAndSkip(r.offset);
				check = readFully(r.length);
			}
			if (check.Length != pid.Length)
			{
				return false;
			}
			new Crypto(pid).decrypt(check, check.Length);
			for (int i = 0; i < check.Length; i++)
			{
				if (check[i] != pid[i])
				{
					return false;
				}
			}
			this.pid = (sbyte[])pid.Clone();
			return true;
		}

		/// <summary>
		/// Where one record's data is and how it is stored.
		/// </summary>
		internal sealed class Record
		{
			public readonly bool encrypted;
			public readonly int inflatedLength;
			public readonly int length;
			public readonly int offset;

			public Record(int offset, int length, int inflatedLength, bool encrypted)
			{
				this.offset = offset;
				this.length = length;
				this.inflatedLength = inflatedLength;
				this.encrypted = encrypted;
			}
		}
	}
}
