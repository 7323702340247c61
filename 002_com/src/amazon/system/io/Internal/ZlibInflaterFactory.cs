using Com.Amazon.System.Io;

namespace com.amazon.system.io.Internal
{
	/// <summary>
	/// Hands out a new zlib inflater for each use.
	/// </summary>
	public class ZlibInflaterFactory : InflaterFactory
	{
		public Inflater NewInflater()
		{
			return new ZlibInflater();
		}
	}
}
