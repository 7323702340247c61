/*
 * Scripted reader test driver that hands out a fixed sequence of action codes, with a fixed delay
 * between them, and picks jump targets from the book navigator.
 */
using com.amazon.kcp.reader.models;

namespace com.amazon.kcp.testing
{
	public class ReaderPageAndJumpTestDriver : IReaderTestDriver
	{
		private readonly bool _exitAfterLastPage;
		private bool _runningTests;
		private int curAction;
		private readonly int delay;
		private readonly int fontSize;
		private int numActions;

		public ReaderPageAndJumpTestDriver(int delay, bool exitAfterLastPage):this(delay, exitAfterLastPage, -1)
		{
		}

		public ReaderPageAndJumpTestDriver(int delay, bool exitAfterLastPage, int fontSize)
		{
			this.delay = delay;
			_exitAfterLastPage = exitAfterLastPage;
			this.fontSize = fontSize;
			this.numActions = 0;
			this._runningTests = true;
		}

	    public virtual bool exitAfterLastPage()
		{
			return this._exitAfterLastPage;
		}

		public virtual int getAction()
		{
			return this.curAction;
		}

		public virtual int getActionDelay()
		{
			return this.delay;
		}

		public virtual int getFontSize()
		{
			return this.fontSize;
		}

		public virtual int getJumpTarget()
		{
			IBookNavigator navigator = ReaderTesting.getBookNavigator();
			int currentTopOfPage = navigator.getCurrentPageFirstLocation();
			int lastPossiblePosition = navigator.getBookLastPeldatraUserLocation();
			// With a last location of 1000 the middle is 500: a page starting at 100 jumps to 750,
			// and a page starting at 600 jumps to 250.
			int middleOfBook = lastPossiblePosition / 2;

			return (currentTopOfPage < middleOfBook ?
                // it's near the top, so go farther down
                (middleOfBook + lastPossiblePosition) / 2 : 
                // go up, but positive
                middleOfBook / 2);
		}

		/// <summary>
		/// Each call advances the script: calls 1 to 10 give action 1, call 11 gives action 2 and
		/// calls 12 to 21 give action 1. Call 22 gives action 3 only when exiting after the last
		/// page, and the call after that stops the run.
		/// </summary>
		public virtual void next()
		{
			if (this.numActions < 10)
			{
				this.curAction = 1;
			}
			else if (this.numActions == 10)
			{
				this.curAction = 2;
			}
			else if (this.numActions < 21)
			{
				this.curAction = 1;
			}
			else if (this._exitAfterLastPage && this.curAction != 3)
			{
				this.curAction = 3;
			}
			else
			{
				this._runningTests = false;
			}
			this.numActions++;
		}

		public virtual bool runningTests()
		{
			return this._runningTests;
		}

		public virtual void stopTests()
		{
			this._runningTests = false;
		}
	}
}
