/*
 * Reads a group of Tables from a Deserializer and keeps them keyed by their name's StringID. Every
 * table shares the same Dictionary. The constructor deserializes right away and times the work
 * with a call-stack timer that is stopped in finally, even when reading throws. After
 * construction, get and getAllocSize are synchronized on the instance.
 */
using System.Runtime.CompilerServices;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system.io;
using com.amazon.system.util;
using com.amazon.system.io.Internal;
using com.amazon.topaz.Internal.performance;

namespace com.amazon.topaz.Internal.binxml
{
	public sealed class Collection
	{
		private readonly Dictionary _dict;
		private readonly HashMap _tables;

		public Collection(Dictionary dict, Deserializer ins0)
		{
			this._dict = dict;
			this._tables = new HashMap();
			TopazInstrumentation.OPS.DESERIALIZE_COLLECTION.startCallStackTimer(0);
			try
			{
				Deserialize (ins0);
			}
			finally
			{
				TopazInstrumentation.OPS.DESERIALIZE_COLLECTION.stopCallStackTimer();
			}

		}

		private void Deserialize (Deserializer ins)
		{
			// Expects sentinel 95, then a count, then that many pairs of a name id and a table.
			ins.skipSentinel(95);
			int len = ins.readInt();
			for (int i = 0; i < len; i++)
			{
				int nameId = ins.readInt();
				var table = new Table(_dict);
				// Each table is stored in the map before it reads its own data. A repeated name id
				// replaces the earlier table.
				_tables.put(new Dictionary.StringID(nameId), table);
				table.deserialize(ins);
			}
		}

        [MethodImpl(MethodImplOptions.Synchronized)]
		public Table get(Dictionary.StringID tableID)
		{
			// A missing id is not an error: an empty table is created and stored, so later calls
			// with the same id get that same instance.
			var table = (Table) _tables.get(tableID);
			if (table == null)
			{
				table = new Table(_dict);
				_tables.put(tableID, table);
				return table;
			}
			else
			{
				return table;
			}
		}

        [MethodImpl(MethodImplOptions.Synchronized)]
		public int getAllocSize()
		{
			// Adds up each table's own allocation size, so the total covers both deserialized
			// tables and tables created lazily by get.
			int size = 0;
			Iterator tableIt = _tables.keySet().iterator();
			while (tableIt.hasNext())
			{
				var nid = (Dictionary.StringID) tableIt.next();
				var table = (Table) _tables.get(nid);
				size += table.getAllocSize();
			}
			return size;
		}
	}
}
