using com.amazon.foundation;

namespace com.amazon.kcp.application.Internal
{
	/// <summary>
    /// This interface should be the standard way of storing images to disk
	/// </summary>
    public interface IDataSerializer
    {
		/// <summary>
		/// Saves the data to disk 
		/// </summary>
		void serialize(sbyte[] data, string id);
    }
}
