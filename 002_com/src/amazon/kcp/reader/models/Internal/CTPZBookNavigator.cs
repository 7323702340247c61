/*
 * Implements IBookNavigator over a TPZBook and a BookBackgroundWorker. Moves are passed to the
 * worker, and page state is read from the worker's current TPZBookState. Most methods dereference
 * worker or book, so setBookAndWorker must run first; the constructor only creates the object
 * selector. Position-changed events come from the worker, and a callback registered there resets
 * the selector on each one. The last valid position is book.lastID() - 1, and failures reading it
 * are logged rather than thrown.
 */
using System;
using System.IO;
using com;
using com.amazon;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.reader;
using com.amazon.kcp.reader.models;
using com.amazon.topaz;
using com.amazon.topaz.exception;
using com.amazon.topaz.Internal;
using com.selvano.common.log;
namespace com.amazon.kcp.reader.models.Internal
{
	public class CTPZBookNavigator : IBookNavigator
	{
		private TPZBook book;

		public CTPZObjectSelector objectSelector;

		private BookBackgroundWorker worker;

		public CTPZBookNavigator()
		{
			// Created here so getObjectSelector and setDisplay work before a worker exists.
			objectSelector = new CTPZObjectSelector(this);
		}

		public bool back()
		{
			// No event is fired here; notification comes from the worker's position-changed event.
			return worker.goBack();
		}

		/// <summary>
		/// What the area does (a new position, the store's page, a link handed to the application)
		/// is done before this returns.
		/// </summary>
		public void executeActiveArea(CTPZPage.STopazActiveArea activeArea)
		{
			worker.executeActiveArea(activeArea);
			// Waiting on the worker's queue is what lets the action finish before this method
			// returns.
			worker.waitForQueuedWork();
		}

		public TPZBook getBook()
		{
			return book;
		}

		public int getBookLastPeldatraUserLocation()
		{
			int result = 0;
			try
			{
				// Uses the last valid ID; on a Topaz or IO error it logs and returns 0.
				result = CTPZUserLocation.getPeldatraUserLocationFromPosition(book.lastID() - 1);
			}
			catch (TopazException e)
			{
				Log.log(Log.ERROR, "Topaz problem with last user location", e);
			}
			catch (IOException e)
			{
				Log.log(Log.ERROR, "Problem reading last location", e);
			}
			return result;
		}

		public int getCurrentPageFirstLocation()
		{
			return CTPZUserLocation.getPeldatraUserLocationFromPosition(getPosition());
		}

		public int getCurrentPageLastLocation()
		{
			return CTPZUserLocation.getPeldatraUserLocationFromPosition(getCurrentPageLastPosition());
		}

		public int getCurrentPageLastPosition()
		{
			TPZBookState state = (TPZBookState)worker.getState();
			int pageLastPosition = state.getCurrentPage().pageEndPosID;
			// A page end of -1 falls back to the page's first position, so callers get a real ID
			// instead of -1.
			if (pageLastPosition == -1)
			{
				pageLastPosition = getPosition();
			}
			return pageLastPosition;
		}

		public int getFirstWordsLastPosition()
		{
			TPZBookState state = (TPZBookState)worker.getState();
			return state.getCurrentPage().firstWordsEndPosID;
		}

		/// <summary>
		/// Page numbers are not supported for this book type, so callers must not rely on them.
		/// </summary>
		public int getLastPageNumber()
		{
			throw new UnsupportedOperationException();
		}

		public INoteSelectionListener getNoteSelectionListener()
		{
			return (objectSelector != null) ? objectSelector.getNoteSelectionListener() : null;
		}

		public IObjectSelector getObjectSelector()
		{
			return objectSelector;
		}

		public int getPageNumber()
		{
			throw new UnsupportedOperationException();
		}

		public int getPosition()
		{
			return worker.getPosition();
		}

		public IEventProvider getPositionChangedEvent()
		{
			return worker.getPositionChangedEvent();
		}

		public int getProgress()
		{
			// If lastID is 1001, the last position is 1000, and a page ending at 250 gives 25.
			// Errors are logged and give 0.
			int progress = 0;
			try
			{
				int lastPosition = book.lastID() - 1;
				int currentPageLastPosition = getCurrentPageLastPosition();
				return (int)((float)currentPageLastPosition / (float)lastPosition * 100f);
			}
			catch (TopazException e)
			{
				Log.log(Log.ERROR, "Error from Topaz while getting progress", e);
			}
			catch (IOException e)
			{
				Log.log(Log.ERROR, "Error while getting Progress", e);
			}
			return progress;
		}

		public void gotoPeldatraUserLocation(int location)
		{
			// Every goto here passes saveCurrentLocation: true to the worker.
			worker.gotoPeldatraUserLocation(location, saveCurrentLocation: true);
		}

		public void gotoCover()
		{
			// The cover and the first page both go to user location 1, which is consistent with
			// hasCoverPage always returning true.
			gotoPeldatraUserLocation(1);
		}

		public void gotoFirstPage()
		{
			gotoPeldatraUserLocation(1);
		}

		public void gotoPosition(int position)
		{
			worker.gotoPosition(position, saveCurrentLocation: true);
		}

		public void gotoStartReadingLocation()
		{
			worker.gotoStartReadingLocation(saveCurrentLocation: true);
		}

		public void gotoTOC()
		{
			worker.gotoTOC(saveCurrentLocation: true);
		}

		public bool hasCoverPage()
		{
			return true;
		}

		public bool hasTOC()
		{
			string metadata = book.getMetadata(TopazStrings.METADATA_FIRSTTOCPAGE);
			// A TOC counts as present only when the first-TOC-page metadata is non-empty.
			return metadata != null && metadata.Length > 0;
		}

		public bool isBackAvailable()
		{
			return worker.isBackAvailable();
		}

		public bool isNextLineAvailable()
		{
			// Line availability forward reuses the page test.
			return isNextPageAvailable();
		}

		public bool isNextPageAvailable()
		{
			// Checked before touching the worker, so an unset book reads as no next page.
			if (book == null)
			{
				return false;
			}
			try
			{
				TPZBookState state = (TPZBookState)worker.getState();
				int pageEndPosID = state.getCurrentPage().pageEndPosID;
				int lastId = book.lastID();
				// With lastID 1001, a page ending at 999 gives true, and one ending at 1000 gives
				// false.
				return pageEndPosID < lastId - 1;
			}
			catch (IOException e)
			{
				Log.log(Log.ERROR, "Error reading next available page", e);
				return false;
			}
			catch (TopazException e)
			{
				Log.log(Log.ERROR, "Error from topaz about next available page", e);
				return false;
			}
		}

		public bool isPreviousLineAvailable()
		{
			return isPreviousPageAvailable();
		}

		public bool isPreviousPageAvailable()
		{
			// Positions are the book's IDs, which start at the first ID of page 1 (0 is no ID),
			// so anything past that has something before it.
			return getPosition() > book.firstID(1);
		}

		public void nextLine()
		{
			worker.nextLine();
		}

		public void nextPage()
		{
			worker.nextPage();
		}

		public void previousLine()
		{
			worker.prevLine();
		}

		public void previousPage()
		{
			worker.previousPage();
		}

		public bool proposeFurthestReadLocation(ServerLastPageReadDesc lastPageRead)
		{
			// If lastID cannot be read, int.MaxValue leaves only the past-the-current-page check
			// in effect.
			int lastPosition = int.MaxValue;
			try
			{
				lastPosition = getBook().lastID() - 1;
			}
			catch (TopazException e)
			{
				Log.log(Log.DEBUG, "Got a topaz exception while trying to get the last page read: " + e);
			}
			catch (IOException e)
			{
				Log.log(Log.DEBUG, "Got IO exception while trying to get the last page read: " + e);
			}
			int currentPageLastPosition = getCurrentPageLastPosition();
			return lastPageRead.position > currentPageLastPosition && lastPageRead.position <= lastPosition;
		}

		public void setBookAndWorker(TPZBook book, BookBackgroundWorker worker)
		{
			this.worker = worker;
			// The selector gets the worker before the book is stored.
			objectSelector.setState(worker);
			this.book = book;
			// Each position change from the worker resets the selector.
			this.worker.getPositionChangedEvent().register(new GenericCallback(new EventProviderCallback(() =>
			{
				objectSelector.reset();
			})));
		}

		public void setDisplay(CTPZBookDisplay display)
		{
			objectSelector.setDisplay(display);
		}

		public void setNoteSelectionListener(INoteSelectionListener listener)
		{
			// A null listener, or a missing selector, is ignored, leaving any earlier listener in
			// place.
			if (listener != null && objectSelector != null)
			{
				objectSelector.setNoteSelectionListener(listener);
			}
		}
	}
}
