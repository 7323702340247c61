/*
 * Keeps its own progress, maximum, state and substate, and forwards each change to a list of
 * registered status trackers, so that one tracker can drive many. Progress and maximum go through
 * the base class first. Delegates then receive the value read back from the base class, not the
 * raw argument. State and substate are stored here so that a tracker registered later can be
 * brought up to date.
 */
using System.Collections.Generic;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;

namespace com.amazon.foundation.Internal
{
	public class MultipleDelegateStatusTracker : AbstractStatusTracker
	{
		/// <summary>
		/// Last state passed to reportState. It is replayed to delegates when registerDelegate
		/// syncs them.
		/// </summary>
		private string state;

		private string substate;

		private readonly LinkedList delegates = new LinkedList();

		public string getState()
		{
			return state;
		}

		public string getSubstate()
		{
			return substate;
		}

		public void registerDelegate(IStatusTracker delegat0)
		{
			RegisterDelegate(delegat0, true);
		}

		/// <summary>
		/// With doSync and a maximum above zero, every registered delegate is re-synced, not only
		/// the new one. With a maximum of zero nothing is replayed, so a tracker added before
		/// setMaxProgress gets values only as later reports arrive.
		/// </summary>
		public void RegisterDelegate(IStatusTracker delegat0, bool doSync)
		{
			delegates.add(delegat0);
			if (doSync && getMax() > 0L)
			{
				Iterator iterator = delegates.iterator();

				while (iterator.hasNext())
				{
					IStatusTracker statusTracker = (IStatusTracker)iterator.next();
					// Order matters: the maximum is set before progress, so a delegate can scale
					// progress against the right maximum.
					statusTracker.setMaxProgress(getMax());
					statusTracker.reportCurrentProgress(getProgress());
					statusTracker.reportState(getState(), getSubstate());
				}
			}
		}

		public override void reportCurrentProgress(long progress)
		{
			base.reportCurrentProgress(progress);
			Iterator iterator = delegates.iterator();

			while (iterator.hasNext())
			{
				((IStatusTracker)iterator.next()).reportCurrentProgress(getProgress());
			}
		}

		/// <summary>
		/// The values are stored before they are forwarded, so a delegate registered during or
		/// after this call still syncs to the latest state.
		/// </summary>
		public override void reportState(string state_0, string substate_1)
		{
			state = state_0;
			substate = substate_1;
			Iterator iterator = delegates.iterator();

			while (iterator.hasNext())
			{
				((IStatusTracker)iterator.next()).reportState(state_0, substate_1);
			}
		}

		public override void setMaxProgress(long max)
		{
			base.setMaxProgress(max);
			Iterator iterator = delegates.iterator();

			while (iterator.hasNext())
			{
				((IStatusTracker)iterator.next()).setMaxProgress(getMax());
			}
		}

		/// <summary>
		/// Removes the tracker from the list so that it receives no later reports. Values already
		/// sent to it are not undone.
		/// </summary>
		public void unregisterDelegate(IStatusTracker delegat0)
		{
			((AbstractCollection)delegates).remove(delegat0);
		}
	}
}
