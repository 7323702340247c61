/*
 * An image callback that reports info type "image" and exposes the image's destination rectangle.
 * Running it does nothing and returns null.
 */
namespace com.amazon.topaz.Internal.layout
{
	using com.amazon.@system.drawing;
	using Image = com.amazon.topaz.Internal.book.Image;
	public sealed class ImageCallback : Callback
	{
		private static string INFO_TYPE = "image";
		private static string LABEL = "Image";

		private Image image;

		public ImageCallback(Image image) : base(LABEL)
		{
			this.image = image;
		}

		public override Callback.Info getInfo()
		{
			return new Callback.Info(INFO_TYPE);
		}

		public Rectangle getRect()
		{
			return image.getDestinationRect();
		}

		public override string run(Viewer viewer)
		{
			// Nothing to do...
			return null;
		}
	}

}
