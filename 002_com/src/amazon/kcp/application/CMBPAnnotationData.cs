using System;
using com.amazon.kcp.reader.models;
using com.amazon.winphone.util;
using AnnotationExport = com.selvano.common.library.reader.AnnotationExport;
using AnnotationItem = com.selvano.common.library.reader.AnnotationItem;

namespace com.amazon.kcp.application
{
	/// <summary>
	/// A MOBI annotation as the annotation journal carries it: the book's export of the annotation
	/// plus the action done on it and when. The export keeps the book's own type bits; getType and
	/// setType speak the IAnnotationData types.
	/// </summary>
	public class CMBPAnnotationData : IAnnotationData
	{
		public const int ACTION_NEW = IAnnotationDataConstants.ANNOTATION_ACTION_ADDED;
		public const int ACTION_MODIFY = IAnnotationDataConstants.ANNOTATION_ACTION_MODIFIED;
		public const int ACTION_DELETE = IAnnotationDataConstants.ANNOTATION_ACTION_DELETED;

		protected AnnotationExport annotation;
		private int action = ACTION_NEW;
		private long time;

		public CMBPAnnotationData(AnnotationExport annotation)
		{
			this.annotation = annotation;
			this.time = DateTimeUtilities.millisecondsSinceEpoch();
		}

		/// <summary>
		/// Copies the export too, so later changes to either side stay apart.
		/// </summary>
		public IAnnotationData clone()
		{
			AnnotationExport copy = new AnnotationExport()
			{
				begin = annotation.begin,
				effect = annotation.effect,
				end = annotation.end,
				page = annotation.page,
				pos = annotation.pos,
				subject = annotation.subject,
				state = annotation.state == null ? null : (sbyte[])annotation.state.Clone(),
				text = annotation.text,
				type = annotation.type
			};
			CMBPAnnotationData clone = new CMBPAnnotationData(copy);
			clone.setAction(action);
			clone.setTime(time);
			return clone;
		}

		public int getAction()
		{
			return action;
		}

		public int getBegin()
		{
			return annotation.begin;
		}

		public int getEnd()
		{
			return annotation.end;
		}

		public int getPos()
		{
			return annotation.pos;
		}

		public sbyte[] getState()
		{
			return annotation.state;
		}

		public long getTime()
		{
			return time;
		}

		/// <summary>
		/// Bookmark 0, note 1, highlight 2, last page read 3; -1 for any other export type.
		/// </summary>
		public int getType()
		{
			switch (annotation.type)
			{
				case AnnotationItem.BT_BOOKMARK:
					return IAnnotationDataConstants.ANNOTATION_TYPE_BOOKMARK;
				case AnnotationItem.BT_NOTE:
					return IAnnotationDataConstants.ANNOTATION_TYPE_NOTE;
				case AnnotationItem.BT_HIGHLIGHT:
					return IAnnotationDataConstants.ANNOTATION_TYPE_HIGHLIGHT;
				case AnnotationExport.BT_LAST_READ_PAGE:
					return IAnnotationDataConstants.ANNOTATION_TYPE_LAST_PAGE_READ;
			}
			return -1;
		}

		public string getUserText()
		{
			return annotation.text;
		}

		public void setAction(int action)
		{
			this.action = action;
		}

		public void setBegin(int begin)
		{
			annotation.begin = begin;
		}

		public void setPos(int pos)
		{
			annotation.pos = pos;
		}

		/// <summary>
		/// Takes the state as the journal writes it, two hex digits a byte: "0AFF" gives 0x0A,
		/// 0xFF.
		/// </summary>
		public void setState(string hex)
		{
			sbyte[] state = new sbyte[hex.Length / 2];
			for (int i = 0; i < state.Length; i++)
			{
				state[i] = (sbyte)Convert.ToByte(hex.Substring(i * 2, 2), 16);
			}
			annotation.state = state;
		}

		public void setTime(long time)
		{
			this.time = time;
		}

		/// <summary>
		/// Takes an IAnnotationData type and keeps it as the matching export type bits.
		/// </summary>
		public void setType(int type)
		{
			switch (type)
			{
				case IAnnotationDataConstants.ANNOTATION_TYPE_BOOKMARK:
					annotation.type = AnnotationItem.BT_BOOKMARK;
					break;
				case IAnnotationDataConstants.ANNOTATION_TYPE_NOTE:
					annotation.type = AnnotationItem.BT_NOTE;
					break;
				case IAnnotationDataConstants.ANNOTATION_TYPE_HIGHLIGHT:
					annotation.type = AnnotationItem.BT_HIGHLIGHT;
					break;
				case IAnnotationDataConstants.ANNOTATION_TYPE_LAST_PAGE_READ:
					annotation.type = AnnotationExport.BT_LAST_READ_PAGE;
					break;
			}
		}

		public void setUserText(string text)
		{
			annotation.text = text;
		}
	}
}
