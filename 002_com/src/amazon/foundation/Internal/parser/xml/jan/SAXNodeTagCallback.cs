namespace com.amazon.foundation.Internal.parser.xml.jan
{
	/// <summary>
	/// A callback given to SAXDescriberNode.setTagCallback.
	/// </summary>
	public interface SAXNodeTagCallback : ICallback
	{
	}
}
