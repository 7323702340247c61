/*
 * Holds a cover image and an integer download state that starts at 0. The setters overwrite both
 * with no checks and no notification.
 */
using com.amazon.system.drawing;

namespace com.amazon.kcp.application.Internal
{
	public class CDownloadableImage : IDownloadableImage
	{
		private Image image;

		private int state;

		public CDownloadableImage(Image cover)
		{
			image = cover;
			state = 0;
		}

		public virtual int getDownloadState()
		{
			return state;
		}

		public virtual Image getImage()
		{
			return image;
		}

		public void setDownloadState(int state)
		{
			this.state = state;
		}

		public virtual void setImage(Image image)
		{
			this.image = image;
		}
	}
}
