using com.amazon.topaz.Internal.book;
namespace com.amazon.foundation.Internal
{
	/// <summary>
	/// @category EventCallback
	/// </summary>
	public interface IImageCallback
	{
		/// <summary>
		/// Called with the image the event concerns.
		/// </summary>
		void execute(IImage arg);
	}
}
