/*
 * Holds a fixed array of performance Counter objects. When
 * KCPConditionalLinking.PERFORMANCE_PROFILING is set, it asks a ProfilerDataStore to record their
 * values: in reversed order at start and in order at stop. The array can be given directly or
 * flattened from several lists.
 */
using System;
using com.amazon.kcp.Internal;

namespace com.amazon.foundation.Internal.performance {

	public sealed class Instrument {
		private readonly Counter[] counters;
	
		public Instrument(Counter counter) : this(new Counter[] { counter }) {
		}
	
		public Instrument(Counter[] counters) {
			this.counters = counters;
		}
	
		/// <summary>
		/// Concatenates the lists in order; for lists of 2 and 3 counters the result has 5, with
		/// the second list at indices 2 to 4. With profiling off, the instrument gets an empty
		/// array.
		/// </summary>
		public Instrument(Counter[][] counterLists) {
			if (KCPConditionalLinking.PERFORMANCE_PROFILING) {
				int numCounters = 0;
				int i;
                for(i = 0; i < counterLists.Length; i++) {
                    numCounters += counterLists[i].Length;
                }
	
				Counter[] @out = new Counter[numCounters];
				int destPos = 0;
				for (i = 0; i < counterLists.Length; i++) {
					Array.Copy(counterLists[i], 0, @out, destPos, counterLists[i].Length);
					destPos += counterLists[i].Length;
				}
	
				this.counters = @out;
			} else {
				this.counters = new Counter[0];
			}
		}
	
		public Counter getCounter(int index) {
			return counters[index];
		}
	
		public int getNumCounters() {
			return counters.Length;
		}
	
		/// <summary>
		/// Compares by reference and returns -1 when the counter is absent.
		/// </summary>
		public int indexOfCounter(Counter counter) {
			for (int i = 0; i < this.counters.Length; i++) {
				if (this.counters[i] == counter) {
					return i;
				}
			}
			return -1;
		}
	
		internal void start(ProfilerDataStore dataStore) {
			if (KCPConditionalLinking.PERFORMANCE_PROFILING) {
				dataStore.recordCounterValues(this.counters, ProfilerDataStore.SAMPLE_IN_REVERSED_ORDER);
			}
		}
	
		internal void stop(ProfilerDataStore dataStore) {
			if (KCPConditionalLinking.PERFORMANCE_PROFILING) {
				dataStore.recordCounterValues(this.counters, ProfilerDataStore.SAMPLE_IN_ORDER);
			}
		}
	
	}
}
