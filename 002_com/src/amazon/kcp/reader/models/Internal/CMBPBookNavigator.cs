/*
 * Adapts a BookViewManager to IBookNavigator. Each move delegates to the manager's navigator or
 * annotations, then fires changedEvent so listeners can react, while queries read its position or
 * navigator and fire nothing. Locations reach callers in hundredths of the manager's user
 * locations: getters divide by 100 and gotoPeldatraUserLocation multiplies by 100. The nested
 * ObjectSelector shares the outer manager and event. It notifies only when a selection call
 * reports a change, except selectNone, which always notifies.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.selvano.common.library.reader;
namespace com.amazon.kcp.reader.models.Internal
{
	public class CMBPBookNavigator : IBookNavigator
	{
		/// <summary>
		/// Keeps no selection state of its own; it reaches through the outer navigator to the
		/// manager's objectSelection and to changedEvent.
		/// </summary>
		internal class ObjectSelector : IObjectSelector
		{
			private CMBPBookNavigator outerNavigator;

			public ObjectSelector(CMBPBookNavigator navigator)
			{
				outerNavigator = navigator;
			}

			public virtual bool hasSelectableObjects()
			{
				return outerNavigator.bookViewManager.objectSelection.pageHasObjectSelection();
			}

			/// <summary>
			/// Returns NO_ACTION_PERFORMED without notifying when the type is UNKNOW or the action
			/// fails. Otherwise it notifies, then reads the type again after the action: ANNOTATION
			/// needs no refresh and every other type does.
			/// </summary>
			public virtual int performAction()
			{
				if (outerNavigator.bookViewManager.objectSelection.getType() == BookViewManager.ObjectSelection.UNKNOW || !outerNavigator.bookViewManager.objectSelection.performAction())
				{
					return IObjectSelectorContants.NO_ACTION_PERFORMED;
				}
				outerNavigator.changedEvent.notifyListeners();
				if (outerNavigator.bookViewManager.objectSelection.getType() == BookViewManager.ObjectSelection.ANNOTATION)
				{
					return IObjectSelectorContants.ACTION_PERFORMED_NO_REFRESH_REQUIRED;
				}
				return IObjectSelectorContants.ACTION_PERFORMED_REFRESH_REQUIRED;
			}

			public virtual int selectAt(int x, int y, int margin)
			{
				// A miss returns -1 and fires nothing; the hit index is passed back either way.
				int hitIndex = outerNavigator.bookViewManager.objectSelection.selectAt(x, y, margin, visual: true);
				if (-1 != hitIndex)
				{
					outerNavigator.changedEvent.notifyListeners();
				}
				return hitIndex;
			}

			public virtual bool selectNext()
			{
				if (outerNavigator.bookViewManager.objectSelection.selectNext())
				{
					outerNavigator.changedEvent.notifyListeners();
					return true;
				}
				return false;
			}

			/// <summary>
			/// Notifies even when nothing was selected, since stop is called unconditionally.
			/// </summary>
			public virtual void selectNone()
			{
				outerNavigator.bookViewManager.objectSelection.stop();
				outerNavigator.changedEvent.notifyListeners();
			}

			public virtual bool selectPrevious()
			{
				if (outerNavigator.bookViewManager.objectSelection.selectPrevious())
				{
					outerNavigator.changedEvent.notifyListeners();
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Internal so the nested ObjectSelector can reach the same manager and event.
		/// </summary>
		internal BookViewManager bookViewManager;

		internal EventProvider changedEvent;

		private ObjectSelector objectSelector;

		/// <summary>
		/// True when the table can scroll left; otherwise it depends only on whether it can scroll
		/// right.
		/// </summary>
		public bool HasWideTable
		{
			get
			{
				if (!bookViewManager.tableNavigation.canMove(BookViewManager.TableNavigation.LEFT))
				{
					return bookViewManager.tableNavigation.canMove(BookViewManager.TableNavigation.RIGHT);
				}
				return true;
			}
		}

		public CMBPBookNavigator(BookViewManager bookViewManager)
		{
			this.bookViewManager = bookViewManager;
			changedEvent = new EventProvider();
			objectSelector = new ObjectSelector(this);
		}

		public virtual bool back()
		{
			// Listeners hear only about a back step that actually happened.
			bool wentBack = bookViewManager.navigator.back();
			if (wentBack)
			{
				changedEvent.notifyListeners();
			}
			return wentBack;
		}

		public virtual int getBookLastPeldatraUserLocation()
		{
			// Integer division truncates, so a user location of 12345 reports as 123.
			return BookViewManager.getUserLocationFromPosition(bookViewManager.position.getMaxPosition()) / 100;
		}

		public virtual int getCurrentPageFirstLocation()
		{
			return bookViewManager.position.getPageBeginUserLocation() / 100;
		}

		/// <summary>
		/// Positions are returned raw, unlike the location getters, which are divided by 100.
		/// </summary>
		public int getCurrentPageFirstPosition()
		{
			return bookViewManager.position.getCurrentPageBeginPosition();
		}

		public virtual int getCurrentPageLastLocation()
		{
			return bookViewManager.position.getPageEndUserLocation() / 100;
		}

		public int getCurrentPageLastPosition()
		{
			return bookViewManager.position.getCurrentPosition();
		}

		public virtual int getLastPageNumber()
		{
			return bookViewManager.position.getLastEstimatedPageNumber();
		}

		public virtual IObjectSelector getObjectSelector()
		{
			return objectSelector;
		}

		public virtual int getPageNumber()
		{
			return bookViewManager.position.getCurrentPageNumber();
		}

		internal IEventProvider getPositionChangedEvent()
		{
			return changedEvent;
		}

		/// <summary>
		/// Casting to float before dividing keeps the fraction: a page ending at 450 of 1000 gives
		/// 45, where integer division would give 0 for any position below the maximum.
		/// </summary>
		public virtual int getProgress()
		{
			int currentPageLastPosition = getCurrentPageLastPosition();
			int maxPosition = bookViewManager.position.getMaxPosition();
			return (int)((float)currentPageLastPosition / (float)maxPosition * 100f);
		}

		public virtual void gotoPeldatraUserLocation(int location)
		{
			// Inverse of the getters' division, so going to 123 targets user location 12300, the
			// start of that hundred-wide block.
			bookViewManager.navigator.gotoUserLocation(location * 100);
			changedEvent.notifyListeners();
		}

		public virtual void gotoCover()
		{
			bookViewManager.navigator.gotoCoverPage();
			changedEvent.notifyListeners();
		}

		public virtual void gotoFirstPage()
		{
			bookViewManager.navigator.firstPage();
			changedEvent.notifyListeners();
		}

		public virtual void gotoPosition(int position)
		{
			bookViewManager.navigator.gotoPosition(position, 0);
			changedEvent.notifyListeners();
		}

		public virtual void gotoStartReadingLocation()
		{
			bookViewManager.navigator.gotoStartReading();
			changedEvent.notifyListeners();
		}

		public virtual void gotoTOC()
		{
			bookViewManager.navigator.gotoTOC();
			changedEvent.notifyListeners();
		}

		public virtual bool hasCoverPage()
		{
			return bookViewManager.navigator.hasCoverView();
		}

		public virtual bool hasTOC()
		{
			return bookViewManager.navigator.hasTOC();
		}

		public virtual bool isBackAvailable()
		{
			return bookViewManager.navigator.isBackPossible();
		}

		public virtual bool isNextLineAvailable()
		{
			return bookViewManager.navigator.isNextLinePossible();
		}

		public virtual bool isNextPageAvailable()
		{
			return bookViewManager.navigator.isNextPagePossible();
		}

		/// <summary>
		/// Uses the previous-page test, so line and page availability backwards always agree.
		/// </summary>
		public virtual bool isPreviousLineAvailable()
		{
			return isPreviousPageAvailable();
		}

		public virtual bool isPreviousPageAvailable()
		{
			return bookViewManager.navigator.isPreviousPagePossible();
		}

		public virtual void nextLine()
		{
			bookViewManager.navigator.nextLine();
			changedEvent.notifyListeners();
		}

		public virtual void nextPage()
		{
			bookViewManager.navigator.nextPage();
			changedEvent.notifyListeners();
		}

		public void openAnnotation(AnnotationItem annotation)
		{
			bookViewManager.annotations.open(annotation);
			changedEvent.notifyListeners();
		}

		public virtual void previousLine()
		{
			bookViewManager.navigator.previousLine();
			changedEvent.notifyListeners();
		}

		public virtual void previousPage()
		{
			bookViewManager.navigator.previousPage();
			changedEvent.notifyListeners();
		}

		/// <summary>
		/// Accepts the server's position only if it is past the end of the current page and within
		/// the book's maximum. With a page end of 500 and a maximum of 2000, positions 501 to 2000
		/// give true, while 500 and 2001 give false.
		/// </summary>
		public virtual bool proposeFurthestReadLocation(ServerLastPageReadDesc lastPageRead)
		{
			int maxPosition = bookViewManager.getCurrentBook().getMaxPosition();
			int currentPageLastPosition = getCurrentPageLastPosition();
			return lastPageRead.position > currentPageLastPosition && lastPageRead.position <= maxPosition;
		}
	}
}
