namespace com.amazon.foundation.Internal.parser.xml
{
	/// <summary>
	/// Moments in the handling of a described element, as tag callback indexes.
	/// </summary>
	public static class SAXDescriberHandlerLifetimeEnum
	{
		/// <summary>
		/// The element and all its children have been handled: its end tag.
		/// </summary>
		public const int NODE_HANDLING_COMPLETE = (int)SAXDescriberNode.TagCallbackType.END_TAG_CALLBACK;
	}
}
