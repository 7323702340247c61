/*
 * Forwards each IDataOutputStream call to an inner stream chosen through setStream, which may be
 * replaced at any time.
 */
namespace com.amazon.foundation.Internal
{
	
	public class DataOutputStreamAdapter : IDataOutputStream
	{
		/// <summary>
		/// Null until setStream is called; while null, close and initialize return false, writes
		/// return 0 and abort does nothing.
		/// </summary>
		private IDataOutputStream stream;
		
		public virtual void  abort()
		{
			if (stream != null)
                stream.abort();
		}
		
		public virtual bool close()
		{
			return stream != null && stream.close();
		}
		
		public virtual bool initialize()
		{
			return stream != null && stream.initialize();
		}
		
		public virtual void  setStream(IDataOutputStream stream)
		{
			this.stream = stream;
		}
		
		public virtual int  write(sbyte[] buf)
		{
			if (stream != null)
				return stream.write(buf);
			return 0;
		}
		
		public virtual int  write(sbyte[] buf, int offset, int len)
		{
			if (stream != null)
				return stream.write(buf, offset, len);
			return 0;
		}

        public DataOutputStreamAdapter()
        {
        }
	}
}
