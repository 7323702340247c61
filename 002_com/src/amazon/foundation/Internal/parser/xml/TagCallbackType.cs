namespace com.amazon.foundation.Internal.parser.xml
{
	/// <summary>
	/// The tag callback indexes of SAXDescriberNode.setTagCallback, under their short names.
	/// </summary>
	public static class TagCallbackType
	{
		public const int TCT_START = (int)SAXDescriberNode.TagCallbackType.START_TAG_CALLBACK;
		public const int TCT_ATTRIBUTES_PROCESSED = (int)SAXDescriberNode.TagCallbackType.ATTRIBUTES_PROCESSED_CALLBACK;
		public const int TCT_END = (int)SAXDescriberNode.TagCallbackType.END_TAG_CALLBACK;
	}
}
