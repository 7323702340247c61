/*
 * Keeps three page slots (previous, current and next) and rotates them as the reader moves, so a
 * neighbour that is already rendered becomes current without new work. An offscreen that leaves
 * the slots through clear or a move is queued in a recycle list instead of being disposed; callers
 * read that list with GetOffscreensToRecycle and empty it with clearOffscreensToRecycle. dispose
 * releases only the offscreens still held by the three slots.
 */
using System.Collections.Generic;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;

namespace com.amazon.kcp.reader.models.Internal
{
	internal class TPZBookState : BookBackgroundWorker.State
	{
		private CTPZPage nextPage;

		private List offscreensToRecycle;

		private CTPZPage page;

		private CTPZPage prevPage;

		public TPZBookState()
		{
			page = new CTPZPage();
			nextPage = new CTPZPage();
			prevPage = new CTPZPage();
			offscreensToRecycle = new ArrayList();
		}

		/// <summary>
		/// The copy refers to the same three CTPZPage objects as other, so invalidate or empty
		/// calls made through one state reach pages the other still holds; its recycle list starts
		/// empty.
		/// </summary>
		public TPZBookState(TPZBookState other) : base((BookBackgroundWorker.State)other)
		{
			page = new CTPZPage();
			nextPage = new CTPZPage();
			prevPage = new CTPZPage();
			offscreensToRecycle = new ArrayList();
			prevPage = other.prevPage;
			page = other.page;
			nextPage = other.nextPage;
		}

		/// <summary>
		/// Offscreens are queued before invalidation, and fresh CTPZPage objects then replace the
		/// old ones.
		/// </summary>
		public override void clear()
		{
			base.clear();
			if (nextPage.offscreen != null)
			{
				offscreensToRecycle.add(nextPage.offscreen);
			}
			if (page.offscreen != null)
			{
				offscreensToRecycle.add(page.offscreen);
			}
			if (prevPage.offscreen != null)
			{
				offscreensToRecycle.add(prevPage.offscreen);
			}
			nextPage.invalidate();
			page.invalidate();
			prevPage.invalidate();
			nextPage = new CTPZPage();
			page = new CTPZPage();
			prevPage = new CTPZPage();
		}

		public void clearOffscreensToRecycle()
		{
			offscreensToRecycle.clear();
		}

		public override void dispose()
		{
			if (prevPage.offscreen != null)
			{
				prevPage.offscreen.dispose();
			}
			if (page.offscreen != null)
			{
				page.offscreen.dispose();
			}
			if (nextPage.offscreen != null)
			{
				nextPage.offscreen.dispose();
			}
		}

		public CTPZPage getCurrentPage()
		{
			return page;
		}

		public CTPZPage getNextPage()
		{
			return nextPage;
		}

		public List GetOffscreensToRecycle()
		{
			return offscreensToRecycle;
		}

		public CTPZPage getPreviousPage()
		{
			return prevPage;
		}

		/// <summary>
		/// Rotates forward: prev=A, current=B, next=C becomes prev=B, current=C, next=A, after A's
		/// offscreen is queued and A is emptied.
		/// </summary>
		public void MoveToPrerenderedNextPage()
		{
			if (prevPage.offscreen != null)
			{
				offscreensToRecycle.add(prevPage.offscreen);
			}
			CTPZPage temp = prevPage;
			temp.empty();
			prevPage = page;
			page = nextPage;
			nextPage = temp;
		}

		/// <summary>
		/// Mirror of the forward move: prev=A, current=B, next=C becomes prev=C (emptied, its
		/// offscreen queued), current=A, next=B.
		/// </summary>
		public void moveToPrerenderedPrevPage()
		{
			if (nextPage.offscreen != null)
			{
				offscreensToRecycle.add(nextPage.offscreen);
			}
			CTPZPage temp = nextPage;
			temp.empty();
			nextPage = page;
			page = prevPage;
			prevPage = temp;
		}

		/// <summary>
		/// Appends one character per slot in prev, current, next order: X when the slot holds an
		/// offscreen, - when it doesn't; "X-X" means only the current slot lacks one.
		/// </summary>
		public override string ToString()
		{
			string singlesString = base.ToString() + " ";
			if (prevPage.offscreen != null)
			{
				singlesString += "X";
			}
			else
			{
				singlesString += "-";
			}
			if (page.offscreen != null)
			{
				singlesString += "X";
			}
			else
			{
				singlesString += "-";
			}
			if (nextPage.offscreen != null)
			{
				return singlesString + "X";
			}
			else
			{
				return singlesString + "-";
			}
		}
	}
}
