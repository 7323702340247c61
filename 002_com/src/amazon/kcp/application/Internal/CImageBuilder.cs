/*
 * Collects streamed image bytes in memory and decodes them on demand. initialize must run before
 * write, because the buffer starts null and abort and release set it back to null. After that,
 * both getters return null until the next initialize.
 */
using System.IO;
using com.amazon.foundation.Internal;
using com.amazon.system.drawing;

namespace com.amazon.kcp.application.Internal
{
	public class CImageBuilder : IStreamedImageBuilder, IDataOutputStream
	{
		private ImageFactory imageFactory;

		private MemoryStream imageStream;

		public CImageBuilder(ImageFactory imageFactory)
		{
			this.imageFactory = imageFactory;
		}

		public virtual void abort()
		{
			imageStream = null;
		}

		public virtual bool close()
		{
			return true;
		}

		public virtual Image getImage(Dimension dimensionMax)
		{
			if (imageStream != null)
			{
				// The cast through object reinterprets the array in place, which the runtime
				// allows for same-size element types, so no per-element conversion is done.
				return imageFactory.getImage((sbyte[])(object)imageStream.ToArray(), dimensionMax, 2);
			}
			return null;
		}

		public virtual sbyte[] getImageData()
		{
			if (imageStream != null)
			{
				return (sbyte[])(object)imageStream.ToArray();
			}
			return null;
		}

		public virtual bool initialize()
		{
			imageStream = null;
			// Any bytes from an earlier image are discarded, so one builder can be reused for
			// several images in turn.
			imageStream = new MemoryStream();
			return imageStream != null;
		}

		public virtual void release()
		{
			imageStream = null;
		}

		public virtual int write(sbyte[] buf)
		{
			return write(buf, 0, buf.Length);
		}

		public virtual int write(sbyte[] buf, int offset, int len)
		{
			// Throws when initialize has not run or the buffer was released, because imageStream
			// is null then.
			imageStream.Write((byte[])(object)buf, offset, len);
			return len;
		}
	}
}
