/*
 * An annotation over a range of book positions. It carries the quoted book text, user text, a
 * numeric type, an action code and a creation time in milliseconds since the epoch, and it can
 * move the reader to its start. clone copies every field including action and creation time, while
 * the navigator reference is shared. getState encodes only the end position.
 */
using System;
using com.amazon.winphone.util;


namespace com.amazon.kcp.reader.models.Internal
{
	public class CTPZAnnotation : IAnnotation, IGoto, IAnnotationData 
	{
		private int annotationAction;
		private String bookText;
		private long creationTime;
		private int endPosition;
		private CTPZBookNavigator navigator;
		private int position;
		private int startPosition;
		private SByte[] state;
		private int type;
		private String userText;

		#region IAnnotation 
		public CTPZAnnotation(String bookText, int type, int startPosition, int endPosition, int position, String userText, CTPZBookNavigator navigator)
		{
			this.startPosition = startPosition; 
			this.endPosition = endPosition;     
			this.position = position;           
			this.type = type;                  
			this.bookText = bookText;           
			this.userText = userText;           

			// Every new annotation starts with action 1 and the current time; clone overwrites
			// both afterwards.
			annotationAction = 1;
			creationTime = DateTimeUtilities.millisecondsSinceEpoch();
			this.navigator = navigator;
		}

		public virtual IAnnotationData clone()
		{
			CTPZAnnotation tpzAnnotation = new CTPZAnnotation(bookText, type, startPosition, endPosition, position, userText, navigator);

			tpzAnnotation.setAnnotationAction(annotationAction);
			tpzAnnotation.setCreationTime(creationTime);

			return tpzAnnotation;
		}

		public virtual int getAction()
		{
			return annotationAction;
		}

		public virtual int getBegin()
		{
			return startPosition;
		}

		public virtual String getBookText()
		{
			return this.bookText;
		}

		/// <summary>
		/// Only annotations of type 5 expose their user text as a collection tag; all other types
		/// return null.
		/// </summary>
		public String getCollectionTag()
		{
			if (this.type == 5)
				return this.userText;
			else
				return null;
		}

		public virtual int getEnd()
		{
			return endPosition;
		}

		public virtual int getPos()
		{
			return position;
		}

		/// <summary>
		/// Packs endPosition big-endian into four signed bytes, allocating a fresh array on each
		/// call and storing it in the state field. For example, 0x00012345 gives 0x00, 0x01, 0x23,
		/// 0x45; bytes of 0x80 or more come out negative.
		/// </summary>
		public virtual SByte[] getState()
		{
			state = new SByte[4];

			state[0] = (SByte) (endPosition >> 24);
			state[1] = (SByte) (endPosition >> 16);
			state[2] = (SByte) (endPosition >> 8);
			state[3] = (SByte) endPosition;

			return state;
		}

		public virtual long getTime()
		{
			return creationTime;
		}

		public virtual int getType()
		{
			return type;
		}

		public virtual int getUserLocation()
		{
			// Derived from position rather than startPosition, so it can differ from where
			// gotoLocation jumps.
			return CTPZUserLocation.getPeldatraUserLocationFromPosition(position);
		}

		public virtual String getUserText()
		{
			return this.userText;
		}

		public virtual void gotoLocation()
		{
			// Navigates to startPosition, not to position.
			navigator.gotoPosition(getBegin());
		}

		public void setAnnotationAction(int action)
		{
			this.annotationAction = action;
		}

		public void setCreationTime(long t)
		{
			this.creationTime = t;
		}
		#endregion
	}
}
