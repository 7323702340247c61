/*
 * A callback that collects containers in insertion order and, when run, asks the viewer to show
 * them as a popup. It reports itself with the info type "popup".
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util.Internal;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.exception;

namespace com.amazon.topaz.Internal.layout
{
	public sealed class ShowPopupCallback:Callback
	{
		public ShowPopupCallback(string label):base(label)
		{
			items_ = new LinkedList();
		}
		
		public void  addItem(Container item)
		{
			items_.add(item);
		}
		
		public override Callback.Info getInfo()
		{
			return new Callback.Info(INFO_TYPE);
		}
		
		public override string run(Viewer viewer)
		{
			try
			{
				viewer.showPopup(items_, new SimpleCanceler());
			}
			catch (System.IO.IOException e)
			{
				// I/O failures from the viewer surface as TopazException, keeping the original
				// message and cause.
				throw new TopazException(e.Message, e);
			}
			return "";
		}
		
		private LinkedList items_;
		
		private static string INFO_TYPE = "popup";
	}
}
