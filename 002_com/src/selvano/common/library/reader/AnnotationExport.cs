namespace com.selvano.common.library.reader
{

	/// <summary> This class is used to represent an annotation from the user.
	/// 
	/// </summary>
	public class AnnotationExport
	{
		/// <summary>
		/// Public constant of 128. Nothing in this class assigns it, so the field it applies to is
		/// left to callers.
		/// </summary>
		public const int BT_LAST_READ_PAGE = 128;
		
		/// <summary> The byte position of the use note</summary>
		public int begin;
		
		/// <summary> The highlighting effect on the highlighted text</summary>
		public int effect;
		
		/// <summary> The byte position of the end of the use note</summary>
		public int end;
		
		/// <summary> The page where the note should appear</summary>
		public int page;
		
		/// <summary> The y position inside the page</summary>
		public int pos;
		
		/// <summary>
		/// Raw signed bytes kept with the annotation and carried as is.
		/// </summary>
		public sbyte[] state;
		
		/// <summary> Subject of the note</summary>
		public System.String subject;
		
		/// <summary> Body of the note</summary>
		public System.String text;
		
		/// <summary> Type of note</summary>
		public int type;
	}
}
