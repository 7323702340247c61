namespace com.selvano.common.parser.styles
{
	/// <summary>
	/// Paragraph styles as StyleDescriptor.getParagraphStyle returns them; DEFAULT means the
	/// paragraph takes the style of the default style.
	/// </summary>
	public static class StyleTextProperties
	{
		public const short STYLE_PG_DEFAULT = StyleDescriptor.ALIGNNOTSET;
		public const short STYLE_PG_LEFT = StyleDescriptor.LEFT;
		public const short STYLE_PG_RIGHT = StyleDescriptor.RIGHT;
		public const short STYLE_PG_CENTER = StyleDescriptor.CENTER;
		public const short STYLE_PG_JUSTIFY = StyleDescriptor.JUSTIFY;
	}
}
