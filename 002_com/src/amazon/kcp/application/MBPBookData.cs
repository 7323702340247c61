/*
 * Holds a book's asin, guid, type and version behind IBookData. The type starts as MOBI, and
 * setType only assigns it (again as MOBI) when the string is ordinally equal to "EBOK"; any other
 * string leaves the type as it was.
 */
using com.amazon.kcp.reader.models;

namespace com.amazon.kcp.application
{
    using System;
	public class MBPBookData : IBookData
	{
		internal String asin;
		internal String guid;
		internal IBookType type;
		internal int version;

		public MBPBookData(String asin, String guid) 
		{
			this.asin = asin;
			this.guid = guid;
			this.type = IBookType.MOBI;
		}

		/// <summary>
		/// The copy carries only asin and guid, so its version goes back to zero and its type to
		/// MOBI whatever this instance holds.
		/// </summary>
		public virtual IBookData clone() 
		{
			return new MBPBookData(getAsin(), getGuid());
		}

		public virtual String getAsin() 
		{
			return this.asin;
		}

		public virtual String getGuid() 
		{
			return this.guid;
		}

		public virtual IBookType getType() 
		{
			return this.type;
		}

		public virtual int getVersion() 
		{
			return this.version;
		}
		public void setAsin(String asin) 
		{
			this.asin = asin;
		}
		public void setGuid(String guid) 
		{
			this.guid = guid;
		}

		public void setType(String type) 
		{
			if (String.CompareOrdinal(type, "EBOK") == 0) 
			{
				this.type = IBookType.MOBI;
			}
		}

		public void setVersion(int version) 
		{
			this.version = version;
		}
	}
}
