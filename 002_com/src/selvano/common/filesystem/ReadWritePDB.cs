using System;
using System.Collections.Generic;
using com.amazon.winphone.util;
using com.selvano.common.log;

namespace com.selvano.common.filesystem
{
	/// <summary>
	/// A PDB file held in memory for editing: the records of the file are read when it is opened,
	/// changed here, and written back as a whole by save. Each record has an ID, the PDB unique
	/// ID, that stays the same while other records are added or deleted; a new record gets the
	/// highest ID plus one (0 in an empty file). With a comparator, a new record is placed before
	/// the first record that sorts after it, otherwise at the end.
	/// </summary>
	public class ReadWritePDB
	{
		private const string CREATOR = "MOBI";
		/// <summary>
		/// The two zero bytes that by custom sit between the record list and the first record.
		/// </summary>
		private const int GAP_SIZE = 2;

		private readonly RecordComparator comparator;
		private readonly PDBFactory factory;
		/// <summary>
		/// The 78 fixed header bytes: those of the file when it existed, else made from the name
		/// and type given.
		/// </summary>
		private readonly sbyte[] fixedHeader;
		private readonly string identifier;
		private readonly List<int> ids = new List<int>();
		/// <summary>
		/// Held as objects: a record may be a byte[] seen as sbyte[], which a typed sbyte[] list
		/// refuses to store on Mono.
		/// </summary>
		private readonly List<object> records = new List<object>();

		/// <summary>
		/// name and type are used only when the file does not exist yet (or cannot be read), in
		/// which case the PDB starts empty. comparator may be null.
		/// </summary>
		public ReadWritePDB(PDBFactory factory, string identifier, string name, string type, RecordComparator comparator)
		{
			this.factory = factory;
			this.identifier = identifier;
			this.comparator = comparator;
			ReadPDB pdb = factory.getReadPDB(identifier);
			if (pdb != null)
			{
				try
				{
					sbyte[] header = pdb.getHeader();
					int count = PDBUtilities.getRecordCount(header);
					for (int i = 0; i < count; i++)
					{
						sbyte[] record = pdb.getRecord(i);
						if (record == null)
						{
							throw new System.IO.IOException("record " + i + " unreadable");
						}
						records.Add(record);
						ids.Add(PDBUtilities.getUniqueID(header, i));
					}
					fixedHeader = new sbyte[PDBUtilities.FIXED_HEADER_SIZE];
					Array.Copy(header, 0, fixedHeader, 0, fixedHeader.Length);
				}
				catch (System.IO.IOException e)
				{
					Log.log(Log.ERROR, "ReadWritePDB: cannot read " + identifier + ", starting empty", e);
					records.Clear();
					ids.Clear();
				}
				finally
				{
					pdb.close();
				}
			}
			if (fixedHeader == null)
			{
				fixedHeader = PDBUtilities.createFixedHeader(name, type, CREATOR, DateTimeUtilities.secondsSinceEpoch());
			}
		}

		/// <summary>
		/// Returns the ID of the new record.
		/// </summary>
		public int addRecord(sbyte[] record)
		{
			int id = 0;
			foreach (int existing in ids)
			{
				id = Math.Max(id, existing + 1);
			}
			int index = records.Count;
			if (comparator != null)
			{
				for (int i = 0; i < records.Count; i++)
				{
					if (comparator.compare(record, (sbyte[])records[i]) < 0)
					{
						index = i;
						break;
					}
				}
			}
			records.Insert(index, record);
			ids.Insert(index, id);
			return id;
		}

		public void deleteAll()
		{
			records.Clear();
			ids.Clear();
		}

		/// <summary>
		/// An unknown ID is logged and ignored.
		/// </summary>
		public void deleteRecordOfID(int id)
		{
			int index = ids.IndexOf(id);
			if (index < 0)
			{
				Log.log(Log.WARNING, "ReadWritePDB.deleteRecordOfID: no record " + id);
				return;
			}
			records.RemoveAt(index);
			ids.RemoveAt(index);
		}

		public int getIDOfRecord(int index)
		{
			return ids[index];
		}

		public sbyte[] getRecord(int index)
		{
			return (sbyte[])records[index];
		}

		public int getRecordCount()
		{
			return records.Count;
		}

		/// <summary>
		/// Null for an unknown ID.
		/// </summary>
		public sbyte[] getRecordOfId(int id)
		{
			int index = ids.IndexOf(id);
			return index < 0 ? null : (sbyte[])records[index];
		}

		public void modifyRecord(sbyte[] record, int index)
		{
			records[index] = record;
		}

		/// <summary>
		/// An unknown ID is logged and ignored.
		/// </summary>
		public void modifyRecordOfID(sbyte[] record, int id)
		{
			int index = ids.IndexOf(id);
			if (index < 0)
			{
				Log.log(Log.WARNING, "ReadWritePDB.modifyRecordOfID: no record " + id);
				return;
			}
			records[index] = record;
		}

		/// <summary>
		/// Writes the whole file: the header with the new modification date and record list, then
		/// the records in order. Returns false when the file could not be written.
		/// </summary>
		public bool save()
		{
			int count = records.Count;
			int headerSize = PDBUtilities.FIXED_HEADER_SIZE + count * PDBUtilities.PER_RECORD_HEADER_SIZE + GAP_SIZE;
			sbyte[] header = new sbyte[headerSize];
			Array.Copy(fixedHeader, 0, header, 0, fixedHeader.Length);
			PDBUtilities.setLastModificationDate(header, DateTimeUtilities.secondsSinceEpoch());
			PDBUtilities.setRecordCount(header, count);
			int offset = headerSize;
			int seed = 0;
			for (int i = 0; i < count; i++)
			{
				PDBUtilities.setRecordEntry(header, i, offset, ids[i]);
				offset += ((sbyte[])records[i]).Length;
				seed = Math.Max(seed, ids[i] + 1);
			}
			PDBUtilities.setUniqueIDSeed(header, seed);
			WritePDB writer = null;
			try
			{
				writer = factory.getWritePDB(identifier, header);
				if (writer == null)
				{
					return false;
				}
				for (int i = 0; i < count; i++)
				{
					if (!writer.addRecord((sbyte[])records[i]))
					{
						return false;
					}
				}
				return true;
			}
			catch (System.IO.IOException e)
			{
				Log.log(Log.ERROR, "ReadWritePDB.save: cannot write " + identifier, e);
				return false;
			}
			finally
			{
				if (writer != null)
				{
					writer.close();
				}
			}
		}
	}
}
