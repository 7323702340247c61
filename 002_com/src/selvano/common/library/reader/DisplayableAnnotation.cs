using com.selvano.common.library.reader;

namespace com.selvano.common.library.reader
{
	/// <summary>
	/// Immutable
	/// This class will be used to know the annotation to display in the page
	/// </summary>
	internal class DisplayableAnnotation
	{
		/// <summary>
		/// Fields are set once in the constructor and never changed.
		/// </summary>
		private readonly AnnotationItem annotation;
		private int beginPos = - 1;
		private int endPos = - 1;
		private int number;
		private bool selectable;
		private int type;
		
		/// <param name="annotation">may be null</param>
		internal DisplayableAnnotation(AnnotationItem annotation, bool selectable, int annotationNumber)
		{
			if (annotation != null)
			{
				beginPos = annotation.getBeginPosition();
				endPos = annotation.getEndPosition();
				// Type stays 0 for a null annotation or any type other than highlight or note. A
				// null annotation also keeps positions of -1.
				if (annotation.getType() == AnnotationItem.BKM_HIGHLIGHT)
				{
					type = 2;
				}
				else if (annotation.getType() == AnnotationItem.BKM_NOTE)
				{
					type = 1;
				}
			}
			
			this.annotation = annotation;
			this.selectable = selectable;
			number = annotationNumber;
		}
		
		internal AnnotationItem getAnnotation()
		{
			return annotation;
		}
		
		internal int getBeginPos()
		{
			return beginPos;
		}
		
		/// <returns>
		/// the number representing the page number of an annotation in a section only showing annotated of a chapter
		/// </returns>
		public int getDisplayableNumber()
		{
			return number;
		}
		internal int getEndPos()
		{
			return endPos;
		}
		
		public int getType()
		{
			return type;
		}
		
		public bool isSelectable()
		{
			return selectable;
		}
	}
}
