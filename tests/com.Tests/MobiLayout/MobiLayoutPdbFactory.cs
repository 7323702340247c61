/*
 * Keeps PDB files as byte arrays in memory, keyed by identifiers that are used as given. A writer
 * collects the header and records and stores them under its identifier only on close. A reader
 * copies the stored bytes and cuts records out of them using the offsets in the PDB header.
 * Settings files (".mbp") and the cache file share the same store but are kept out of the book
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.amazon.system.io;
using com.selvano.common.filesystem;

namespace com.Tests
{
	/// <summary>
	/// PDB files kept in memory under their identifiers, for the reader tests.
	/// </summary>
	internal class MobiLayoutPdbFactory : PDBFactory
	{
		/// <summary>
		/// Tests may put book bytes here directly, such as those built by MobiLayoutBook, or let a
		/// writer add them on close.
		/// </summary>
		internal readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

		public bool canRemoveFromCache(string identifier)
		{
			// Only identifiers that are not stored count as removable.
			return !files.ContainsKey(identifier);
		}

		public string createBookIdentifier(string pName)
		{
			return pName;
		}

		public bool deletePDB(string identifier)
		{
			return files.Remove(identifier);
		}

		public string getBookSettings(string bookIdentifier)
		{
			return bookIdentifier + ".mbp";
		}

		public string getCacheIdentifier()
		{
			return "cache.par";
		}

		public long getLastModifiedDate(string identifier)
		{
			// No real dates are kept: 1 for a stored file and -1 for an absent one.
			return files.ContainsKey(identifier) ? 1 : -1;
		}

		public ReadPDB getReadPDB(string identifier)
		{
			byte[] data;
			// Returns null for an unknown identifier. The reader works on its own sbyte copy of
			// the stored bytes.
			return files.TryGetValue(identifier, out data) ? new MemoryReadPDB(data) : null;
		}

		public WritePDB getWritePDB(string identifier, sbyte[] header)
		{
			return new MemoryWritePDB(this, identifier, header);
		}

		public List<string> listEBooks()
		{
			List<string> books = new List<string>();
			foreach (string identifier in files.Keys)
			{
				// Settings files and the cache file are stored alongside the books but are not
				// books.
				if (!identifier.EndsWith(".mbp") && identifier != getCacheIdentifier())
				{
					books.Add(identifier);
				}
			}
			return books;
		}

		private class MemoryReadPDB : ReadPDB
		{
			private readonly sbyte[] data;
			private readonly sbyte[] header;
			private readonly int count;

			internal MemoryReadPDB(byte[] bytes)
			{
				data = new sbyte[bytes.Length];
				Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
				// The record count is the big-endian 16-bit value at bytes 76 and 77. The header
				// is those 78 bytes plus 8 bytes of offset and attributes per record; for 3
				// records that is 102 bytes.
				count = (bytes[76] << 8) | bytes[77];
				header = new sbyte[78 + 8 * count];
				Array.Copy(data, header, header.Length);
			}

			public void close()
			{
			}

			public int fileSize()
			{
				return data.Length;
			}

			public sbyte[] getHeader()
			{
				return header;
			}

			public int getLastModificationDate()
			{
				return PDBUtilities.getLastModificationDate(header);
			}

			public sbyte[] getRecord(int index)
			{
				if (index < 0 || index >= count)
				{
					return null;
				}
				int start = PDBUtilities.getOffset(header, index);
				// A record runs to the next record's offset, and the last one runs to the end of
				// the file. An index out of range gives null instead.
				int end = index < count - 1 ? PDBUtilities.getOffset(header, index + 1) : data.Length;
				sbyte[] record = new sbyte[end - start];
				Array.Copy(data, start, record, 0, record.Length);
				return record;
			}

			public IFileInputStream GetFileInputStream()
			{
				return null;
			}

			public int getRecordCount()
			{
				return count;
			}
		}

		private class MemoryWritePDB : WritePDB
		{
			private readonly MobiLayoutPdbFactory factory;
			private readonly string identifier;
			private readonly MemoryStream stream = new MemoryStream();

			internal MemoryWritePDB(MobiLayoutPdbFactory factory, string identifier, sbyte[] header)
			{
				this.factory = factory;
				this.identifier = identifier;
				// The header goes into the stream first and records follow in the order added.
				// Nothing is visible in the factory until close.
				write(header);
			}

			public bool addRecord(sbyte[] record)
			{
				write(record);
				return true;
			}

			private void write(sbyte[] bytes)
			{
				byte[] copy = new byte[bytes.Length];
				// BlockCopy keeps each byte's bits, so negative sbytes become the matching byte
				// values.
				Buffer.BlockCopy(bytes, 0, copy, 0, bytes.Length);
				stream.Write(copy, 0, copy.Length);
			}

			public void close()
			{
				// Replaces any file already stored under the identifier.
				factory.files[identifier] = stream.ToArray();
			}
		}
	}
}
