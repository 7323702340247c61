/*
 * Output stream that discards all data while reporting success. initialize and close return true,
 * and writes report the requested byte count, or 0 for a null buffer.
 */
namespace com.amazon.foundation.Internal
{
	public class NullOutputStream : IDataOutputStream
	{
		public virtual void  abort()
		{
		}
		
		public virtual bool close()
		{
			return true;
		}
		
		public virtual bool initialize()
		{
			return true;
		}
		
		public virtual int  write(sbyte[] buf)
		{
			if (buf == null)
				return 0;
			return buf.Length;
		}
		
		public virtual int  write(sbyte[] buf, int offset, int len)
		{
			if (buf == null)
				return 0;
			return len;
		}

        public NullOutputStream()
        {
        }
	}
}
