/*
 * Defines int codes for annotation records as two separate sets, actions and types, whose numbers
 * overlap, so a value only means something next to the field it came from.
 */
namespace com.amazon.kcp.reader.models
{
	public static class IAnnotationDataConstants
	{
		/// <summary>
		/// Actions are 0 added, 1 modified and 2 deleted; the declarations are not in numeric
		/// order.
		/// </summary>
		public const int ANNOTATION_ACTION_ADDED = 0;
		
		public const int ANNOTATION_ACTION_DELETED = 2;
		
		public const int ANNOTATION_ACTION_MODIFIED = 1;
		
		/// <summary>
		/// Types fill 0 to 5 with no gaps: bookmark 0, note 1, highlight 2, last page read 3,
		/// clipping 4, collection tag 5.
		/// </summary>
		public const int ANNOTATION_TYPE_BOOKMARK = 0;
		
		public const int ANNOTATION_TYPE_CLIPPING = 4;
		
		public const int ANNOTATION_TYPE_COLLECTION_TAG = 5;
		
		public const int ANNOTATION_TYPE_HIGHLIGHT = 2;
		
		public const int ANNOTATION_TYPE_LAST_PAGE_READ = 3;
		
		public const int ANNOTATION_TYPE_NOTE = 1;
	}
}
