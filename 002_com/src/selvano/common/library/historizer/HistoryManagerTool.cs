using System.Collections.Generic;
using System.IO;

namespace com.selvano.common.library.historizer
{
	/// <summary>
	/// Back and forward history of one Historizable: addHistoryState saves its current state,
	/// back and forward save the state they leave and restore the one they go to. At most
	/// maxStates states are kept on each side; listeners hear of every change.
	/// </summary>
	public class HistoryManagerTool : HistoryManager
	{
		private readonly List<byte[]> backStates = new List<byte[]>();
		private readonly List<byte[]> forwardStates = new List<byte[]>();
		private readonly Historizable historizable;
		private readonly List<EventListener> listeners = new List<EventListener>();
		private readonly int maxStates;

		public HistoryManagerTool(Historizable historizable, int maxStates)
		{
			this.historizable = historizable;
			this.maxStates = maxStates;
		}

		public void addHistoryState()
		{
			push(backStates, saveCurrentState());
			forwardStates.Clear();
			notifyListeners();
		}

		public void addListener(EventListener historyListener)
		{
			if (historyListener != null && !listeners.Contains(historyListener))
			{
				listeners.Add(historyListener);
			}
		}

		public void back()
		{
			move(backStates, forwardStates);
		}

		public void clean()
		{
			backStates.Clear();
			forwardStates.Clear();
			notifyListeners();
		}

		public void forward()
		{
			move(forwardStates, backStates);
		}

		public bool hasBack()
		{
			return backStates.Count > 0;
		}

		public bool hasForward()
		{
			return forwardStates.Count > 0;
		}

		/// <summary>
		/// Drops the last state added, without restoring it.
		/// </summary>
		public void removeHistoryState()
		{
			if (backStates.Count > 0)
			{
				backStates.RemoveAt(backStates.Count - 1);
				notifyListeners();
			}
		}

		public void removeListener(EventListener historyListener)
		{
			listeners.Remove(historyListener);
		}

		/// <summary>
		/// Goes to the last state of from; the state left is kept on to. A state that cannot be
		/// restored throws RestoreStateException and is dropped.
		/// </summary>
		private void move(List<byte[]> from, List<byte[]> to)
		{
			if (from.Count == 0)
			{
				return;
			}
			byte[] target = from[from.Count - 1];
			from.RemoveAt(from.Count - 1);
			push(to, saveCurrentState());
			try
			{
				using (MemoryStream stream = new MemoryStream(target))
				{
					historizable.restoreState(stream);
				}
			}
			finally
			{
				notifyListeners();
			}
		}

		private void notifyListeners()
		{
			foreach (EventListener listener in listeners.ToArray())
			{
				listener.onEvent();
			}
		}

		private void push(List<byte[]> states, byte[] state)
		{
			if (states.Count >= maxStates)
			{
				states.RemoveAt(0);
			}
			states.Add(state);
		}

		private byte[] saveCurrentState()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				historizable.saveState(stream);
				return stream.ToArray();
			}
		}
	}
}
