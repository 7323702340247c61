/*
 * Tracks the selection among the current page's active areas and note areas, re-reading both lists
 * from the worker's TPZBookState on each call. There is one index per list, -1 meaning no
 * selection in that list, and currentSelectionType says which of the two counts. selectNext and
 * selectPrevious step through both lists in reading order, choosing between candidates by the
 * first item position of each, top to bottom and then left to right; selectAt picks by hit test.
 * setState and setDisplay must be called before the selection methods, which dereference the
 * worker and the display.
 */
using System.Collections.Generic;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util.Internal;
using com.selvano.common.log;
using com.amazon.foundation.util;

namespace com.amazon.kcp.reader.models.Internal
{
	public class CTPZObjectSelector :IObjectSelector
	{
		/// <summary>
		/// Result of getSelectedPositions: the pos of every item in the selected area, its kind and
		/// its typeIndex. When nothing is selected the kind is unknown, typeIndex is -1 and the
		/// list is empty.
		/// </summary>
		public class SelectedPositions
		{
			public ArrayList list = new ArrayList();

			public int selectionType = SELECTION_TYPE_UNKNOWN;

			public int typeIndex = -1;
			#region Constructors and Destructors

			public SelectedPositions()
			{
			}

			#endregion
		}

		/// <summary>
		/// Kind codes stored in currentSelectionType and in SelectedPositions.selectionType.
		/// </summary>
		internal static int SELECTION_TYPE_ACTIVE_AREA = 1;

		internal static int SELECTION_TYPE_NOTE = 2;

		internal static int SELECTION_TYPE_UNKNOWN = 0;
		private int currentSelectionType = SELECTION_TYPE_UNKNOWN;

		private CTPZBookDisplay display;

		private CTPZBookNavigator navigator;

		private INoteSelectionListener noteSelectionListener;

		/// <summary>
		/// Set to -1 by the constructor, whereas selectedNoteIndex starts at 0 until reset or
		/// selectNone runs.
		/// </summary>
		private int selectedActiveAreaIndex;

		private int selectedNoteIndex;

		private BookBackgroundWorker worker;
		#region Constructors and Destructors

		public CTPZObjectSelector(CTPZBookNavigator navigator)
		{
			this.navigator = navigator;
			display = null;

			selectedActiveAreaIndex = -1;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Orders by y first and uses x only when the y values are equal; 0 means both coordinates
		/// match. For example, (10,50) against (40,20) gives 1 because 50 &gt; 20, whatever the x
		/// values.
		/// </summary>
		public int compareTopazItemPosition(CTPZPage.STopazItemPosition tpzItemPosition1, CTPZPage.STopazItemPosition tpzItemPosition2)
		{
			int result = 0;
			if (tpzItemPosition1.pos.y < tpzItemPosition2.pos.y)
			{
				return -1;
			}

			if (tpzItemPosition1.pos.y > tpzItemPosition2.pos.y)
			{
				return 1;
			}

			if (tpzItemPosition1.pos.x < tpzItemPosition2.pos.x)
			{
				return -1;
			}

			if (tpzItemPosition1.pos.x > tpzItemPosition2.pos.x)
			{
				result = 1;
			}

			return result;
		}

		public INoteSelectionListener getNoteSelectionListener()
		{
			return noteSelectionListener;
		}

		/// <summary>
		/// validateIndices runs first so that indices left over from another page are cleared. A
		/// kind is reported only when the type and that kind's index agree; otherwise an empty
		/// result is returned.
		/// </summary>
		public SelectedPositions getSelectedPositions()
		{
			SelectedPositions selectedPositions = new SelectedPositions();
			validateIndices();

			// Ok we are going to check if there are some selected positions
			// in an active area
			if (currentSelectionType == SELECTION_TYPE_ACTIVE_AREA && selectedActiveAreaIndex != -1)
			{
				// The result list (link list) will only contains one link
				selectedPositions.selectionType = SELECTION_TYPE_ACTIVE_AREA;
				// An active area's positions are a list of lists, which are flattened here in
				// order into one list of points.
				CTPZPage.STopazActiveArea area = (CTPZPage.STopazActiveArea)((TPZBookState)worker.getState()).getCurrentPage().getAllActiveAreas().get(selectedActiveAreaIndex);

				selectedPositions.typeIndex = area.typeIndex;
				for (int i = 0; i < area.positions.size(); i++)
				{
					for (int j = 0; j < ((ArrayList)area.positions.get(i)).size(); j++)
					{
						selectedPositions.list.add(((CTPZPage.STopazItemPosition)((ArrayList)area.positions.get(i)).get(j)).pos);
					}
				}
				return selectedPositions;
			}
			else
			// Ok we are going to check if there are some selected position
			// in a note area
			if (currentSelectionType == SELECTION_TYPE_NOTE && selectedNoteIndex != -1)
			{
				// The result list (links list) will only contains one link
				selectedPositions.selectionType = SELECTION_TYPE_NOTE;
				CTPZPage.STopazAnnotationArea area = (CTPZPage.STopazAnnotationArea)((TPZBookState)worker.getState()).getCurrentPage().getAllNotesAreas().get(selectedNoteIndex);

				selectedPositions.typeIndex = area.typeIndex;
				for (int i = 0; i < area.areas.size(); i++)
				{
					selectedPositions.list.add(((CTPZPage.STopazItemPosition)area.areas.get(i)).pos);
				}
			}
			return selectedPositions;
		}

		public virtual bool hasSelectableObjects()
		{
			// True if the current page has at least one active area or note area.
			List activeAreas = ((TPZBookState)worker.getState()).getCurrentPage().getAllActiveAreas();

			List allNotesAreas = ((TPZBookState)worker.getState()).getCurrentPage().getAllNotesAreas();

			return (activeAreas.size() > 0 || allNotesAreas.size() > 0);
		}

		private bool isNoObjectSelected()
		{
			return (selectedActiveAreaIndex < 0 && selectedNoteIndex < 0);
		}

		/// <summary>
		/// Returns NO_ACTION_PERFORMED only when both indices are -1. An active area is handed to
		/// the navigator to execute. A note is looked up in the display by the area's index and
		/// passed to the listener, which must have been set. A missing annotation is logged and
		/// falls through to REFRESH_REQUIRED, as does an unknown selection type.
		/// </summary>
		public virtual int performAction()
		{
			validateIndices();
			if (selectedActiveAreaIndex == -1 && selectedNoteIndex == -1)
			{
				return IObjectSelectorContants.NO_ACTION_PERFORMED;
			}
			if (currentSelectionType == SELECTION_TYPE_ACTIVE_AREA)
			{
				List allActiveAreas = ((TPZBookState)worker.getState()).getCurrentPage().getAllActiveAreas();

				navigator.executeActiveArea((CTPZPage.STopazActiveArea)allActiveAreas.get(selectedActiveAreaIndex));
				return IObjectSelectorContants.ACTION_PERFORMED_REFRESH_REQUIRED;
			}
			else
			if (currentSelectionType == SELECTION_TYPE_NOTE)
			{
				List allNotesAreas = ((TPZBookState)worker.getState()).getCurrentPage().getAllNotesAreas();

				IAnnotation annotation = display.getAnnotation(((CTPZPage.STopazAnnotationArea)allNotesAreas.get(selectedNoteIndex)).index);
				if (annotation != null)
				{
					noteSelectionListener.onNoteSelection(annotation);
					return IObjectSelectorContants.ACTION_PERFORMED_NO_REFRESH_REQUIRED;
				}
				Log.log(Log.ERROR, "Can' find the annotation selected by the user to popup an edit box !");
			}
			return IObjectSelectorContants.ACTION_PERFORMED_REFRESH_REQUIRED;
		}

		public void reset()
		{
			selectedActiveAreaIndex = -1;
			selectedNoteIndex = -1;
		}

		/**
		 * Selects the active area by index if there are no notes
		 * @param index to use for selection
		 * @return TRUE if an active area was selected, FALSE otherwise
		 */
		private bool selectActiveAreaFromIndexIfNoNote(int index)
		{
			// Used with index 0 by selectNext and with the last index by selectPrevious; it does
			// nothing when the page also has notes.
			List areas = ((TPZBookState)worker.getState()).getCurrentPage().getAllActiveAreas();

			List notes = ((TPZBookState)worker.getState()).getCurrentPage().getAllNotesAreas();

			if (areas.size() > 0 && notes.size() <= 0)
			{
				selectedActiveAreaIndex = index;
				currentSelectionType = SELECTION_TYPE_ACTIVE_AREA;
				display.refreshOverlay();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Note areas are tested first, so a note wins over an active area at the same point. The
		/// return value is the hit index of whichever kind was selected, or -1. A miss keeps the
		/// previous selection and skips the refresh. A note hit leaves selectedActiveAreaIndex as
		/// it was, and currentSelectionType decides which index counts.
		/// </summary>
		public virtual int selectAt(int x, int y, int margin)
		{
			bool selectSomething = false;
			bool selectNote = false;
			CTPZPage page = ((TPZBookState)worker.getState()).getCurrentPage();
			int hitIndex = page.getNoteArea(x, y, margin);
			if (hitIndex != -1)
			{
				selectSomething = true;

				selectedNoteIndex = hitIndex;
				currentSelectionType = SELECTION_TYPE_NOTE;

				selectNote = true;
			}

			if (!selectSomething)
			{
				hitIndex = page.getLinkArea(x, y, margin);
				{
					if (hitIndex != -1)
					{
						selectedActiveAreaIndex = hitIndex;
						currentSelectionType = SELECTION_TYPE_ACTIVE_AREA;

						selectSomething = true;
					}
				}
			}

			if (selectSomething)
			{
				display.refreshOverlay();
			}

			if (!selectSomething)
			{
				return -1;
			}
			else if (!selectNote)
			{
				return selectedActiveAreaIndex;
			}
			else
			{
				return selectedNoteIndex;
			}
		}

		/**
		 * Selects the first selectable object if no objects 
		 * were selected after points were recalculated
		 */
		private bool selectFirstSelectableObject()
		{
			// Reached from selectNext only when both lists are non-empty, the single-kind helpers
			// having declined. A compare result of 1 means the first active area comes later, so
			// note 0 is selected; -1 selects active area 0. Equal positions set neither index.
			List activeAreas = ((TPZBookState)worker.getState()).getCurrentPage().getAllActiveAreas();

			List notes = ((TPZBookState)worker.getState()).getCurrentPage().getAllNotesAreas();

			if (activeAreas.size() <= 0 || notes.size() <= 0)
			{
				return false;
			}

			CTPZPage.STopazActiveArea firstActiveArea = (CTPZPage.STopazActiveArea)activeAreas.get(0);
			CTPZPage.STopazAnnotationArea firstAnnotationArea = (CTPZPage.STopazAnnotationArea)notes.get(0);

			int areaCompareValue = compareTopazItemPosition((CTPZPage.STopazItemPosition)((ArrayList)firstActiveArea.positions.get(0)).get(0), (CTPZPage.STopazItemPosition)firstAnnotationArea.areas.get(0));
			switch (areaCompareValue)
			{
			case 1:
				selectedNoteIndex = 0;
				currentSelectionType = SELECTION_TYPE_NOTE;
				break;
			case -1:
				selectedActiveAreaIndex = 0;
				currentSelectionType = SELECTION_TYPE_ACTIVE_AREA;
				break;
			}

			display.refreshOverlay();
			return true;
		}

		/**
		 * Selects the last selectable object if no objects 
		 * were selected after points were recalculated
		 */
		private bool selectLastSelectableObject()
		{
			// Mirror of selectFirstSelectableObject: a result of 1 means the last active area
			// comes later in reading order, so that area is selected; -1 selects the last note.
			List activeAreas = ((TPZBookState)worker.getState()).getCurrentPage().getAllActiveAreas();

			List notes = ((TPZBookState)worker.getState()).getCurrentPage().getAllNotesAreas();

			if (activeAreas.size() <= 0 || notes.size() <= 0)
			{
				return false;
			}

			CTPZPage.STopazActiveArea lastActiveArea = (CTPZPage.STopazActiveArea)activeAreas.get(activeAreas.size() - 1);
			CTPZPage.STopazAnnotationArea lastAnnotationArea = (CTPZPage.STopazAnnotationArea)notes.get(notes.size() - 1);

			int areaCompareValue = compareTopazItemPosition((CTPZPage.STopazItemPosition)((ArrayList)lastActiveArea.positions.get(0)).get(0), (CTPZPage.STopazItemPosition)lastAnnotationArea.areas.get(0));
			switch (areaCompareValue)
			{
			case 1:
				selectedActiveAreaIndex = activeAreas.size() - 1;
				currentSelectionType = SELECTION_TYPE_ACTIVE_AREA;
				break;
			case -1:
				selectedNoteIndex = notes.size() - 1;
				currentSelectionType = SELECTION_TYPE_NOTE;
				break;
			}

			display.refreshOverlay();
			return true;
		}

		/// <summary>
		/// With nothing selected, selects the first object. Otherwise it stops once both indices
		/// sit at or beyond their last element. Each list's candidate is its index + 1, so an index
		/// of -1 offers element 0. Only one index advances; the other keeps its value. For example,
		/// with the active index at 0 and the note index at -1, active area 1 is compared against
		/// note 0 and the earlier one wins.
		/// </summary>
		public virtual bool selectNext()
		{
			validateIndices();
			if (isNoObjectSelected())
			{
				return (selectActiveAreaFromIndexIfNoNote(0) || selectNoteAreaFromIndexIfNoActiveArea(0) || selectFirstSelectableObject());
			}

			List activeAreas = ((TPZBookState)worker.getState()).getCurrentPage().getAllActiveAreas();

			List notes = ((TPZBookState)worker.getState()).getCurrentPage().getAllNotesAreas();

			if ((selectedActiveAreaIndex >= activeAreas.size() - 1) && (selectedNoteIndex >= notes.size() - 1))
			{
				return false;
			}

			CTPZPage.STopazActiveArea nextActiveArea = null;
			if ((selectedActiveAreaIndex >= -1) && (selectedActiveAreaIndex < activeAreas.size() - 1))
			{
				nextActiveArea = (CTPZPage.STopazActiveArea)activeAreas.get(selectedActiveAreaIndex + 1);
			}

			CTPZPage.STopazAnnotationArea nextNoteArea = null;
			if ((selectedNoteIndex >= -1) && (selectedNoteIndex < notes.size() - 1))
			{
				nextNoteArea = (CTPZPage.STopazAnnotationArea)notes.get(selectedNoteIndex + 1);
			}

			if (nextActiveArea == null && nextNoteArea == null)
			{
				Log.log(Log.ERROR, "Strange behaviour in CTPZObjectSelector !!!");
				return false;
			}

			if (nextActiveArea == null)
			{
				currentSelectionType = SELECTION_TYPE_NOTE;
				selectedNoteIndex++;
			}
			else if (nextNoteArea == null)
			{
				currentSelectionType = SELECTION_TYPE_ACTIVE_AREA;
				selectedActiveAreaIndex++;
			}
			else
			{
				currentSelectionType = SELECTION_TYPE_UNKNOWN;

				// Ties go to the active area because the test is <= 0.
				if (compareTopazItemPosition((CTPZPage.STopazItemPosition)((ArrayList)nextActiveArea.positions.get(0)).get(0), (CTPZPage.STopazItemPosition)nextNoteArea.areas.get(0)) <= 0)
				{
					currentSelectionType = SELECTION_TYPE_ACTIVE_AREA;
					selectedActiveAreaIndex++;
				}

				if (currentSelectionType == SELECTION_TYPE_UNKNOWN)
				{
					currentSelectionType = SELECTION_TYPE_NOTE;
					selectedNoteIndex++;
				}
			}

			display.refreshOverlay();
			return true;
		}

		/// <summary>
		/// Unlike reset, also clears the kind and repaints the overlay.
		/// </summary>
		public virtual void selectNone()
		{
			selectedActiveAreaIndex = -1;
			selectedNoteIndex = -1;
			currentSelectionType = SELECTION_TYPE_UNKNOWN;
			display.refreshOverlay();
		}

		/**
		 * Selects a note area at the index if there are no active areas
		 * @param index to use for selection
		 * @return TRUE if a note was selected, FALSE otherwise
		 */
		private bool selectNoteAreaFromIndexIfNoActiveArea(int index)
		{
			// Counterpart of selectActiveAreaFromIndexIfNoNote for pages that have notes but no
			// active areas.
			List areas = ((TPZBookState)worker.getState()).getCurrentPage().getAllActiveAreas();

			List notes = ((TPZBookState)worker.getState()).getCurrentPage().getAllNotesAreas();

			if (areas.size() <= 0 && notes.size() > 0)
			{
				selectedNoteIndex = index;
				currentSelectionType = SELECTION_TYPE_NOTE;
				display.refreshOverlay();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Decrements only the index of the current kind, then compares the elements now at both
		/// indices and selects the later one in reading order, with ties going to the active area.
		/// For example, after stepping the notes back from 2 to 1, while the active index is 3: if
		/// active area 3 lies below note 1, the active area becomes the selection.
		/// </summary>
		public virtual bool selectPrevious()
		{
			validateIndices();

			List activeAreas = ((TPZBookState)worker.getState()).getCurrentPage().getAllActiveAreas();

			List notes = ((TPZBookState)worker.getState()).getCurrentPage().getAllNotesAreas();

			if (!hasSelectableObjects())
			{
				return false;
			}

			if (isNoObjectSelected())
			{
				return (selectActiveAreaFromIndexIfNoNote(activeAreas.size() - 1) || selectNoteAreaFromIndexIfNoActiveArea(notes.size() - 1) || selectLastSelectableObject());
			}

			if (currentSelectionType == SELECTION_TYPE_ACTIVE_AREA)
			{
				selectedActiveAreaIndex--;
			}
			else if (currentSelectionType == SELECTION_TYPE_NOTE)
			{
				selectedNoteIndex--;
			}

			CTPZPage.STopazActiveArea previousActiveArea = null;
			if (selectedActiveAreaIndex >= 0)
			{
				previousActiveArea = (CTPZPage.STopazActiveArea)activeAreas.get(selectedActiveAreaIndex);
			}

			CTPZPage.STopazAnnotationArea previousNoteArea = null;
			if (selectedNoteIndex >= 0)
			{
				previousNoteArea = (CTPZPage.STopazAnnotationArea)notes.get(selectedNoteIndex);
			}

			if (previousActiveArea == null && previousNoteArea == null)
			{
				Log.log(Log.ERROR, "Strange behaviour in CTPZObjectSelector !!!");
				return false;
			}

			if (previousActiveArea == null)
			{
				currentSelectionType = SELECTION_TYPE_NOTE;
			}
			else if (previousNoteArea == null)
			{
				currentSelectionType = SELECTION_TYPE_ACTIVE_AREA;
			}
			else
			{
				currentSelectionType = SELECTION_TYPE_UNKNOWN;

				if (compareTopazItemPosition((CTPZPage.STopazItemPosition)((ArrayList)previousActiveArea.positions.get(0)).get(0), (CTPZPage.STopazItemPosition)previousNoteArea.areas.get(0)) >= 0)
				{
					currentSelectionType = SELECTION_TYPE_ACTIVE_AREA;
				}

				if (currentSelectionType == SELECTION_TYPE_UNKNOWN)
				{
					currentSelectionType = SELECTION_TYPE_NOTE;
				}
			}

			display.refreshOverlay();
			return true;
		}

		public void setDisplay(CTPZBookDisplay display)
		{
			this.display = display;
		}

		public void setNoteSelectionListener(INoteSelectionListener listener)
		{
			// A null listener is ignored and the previous listener stays.
			if (listener != null)
			{
				noteSelectionListener = listener;
			}
		}

		public void setState(BookBackgroundWorker worker)
		{
			this.worker = worker;
		}

		/// <summary>
		/// Resets both indices when there is no worker or page, or when either index is at or past
		/// its list's count, as after moving to a page with fewer areas. currentSelectionType is
		/// not reset.
		/// </summary>
		private void validateIndices()
		{
			CTPZPage page = null;
			if (worker != null)
			{
				page = ((TPZBookState)worker.getState()).getCurrentPage();
			}

			if (worker == null || page == null || selectedNoteIndex >= page.getNoteAreaCount() || selectedActiveAreaIndex >= page.getActiveAreaCount())
			{
				reset();
			}
		}

		#endregion
	}
}
