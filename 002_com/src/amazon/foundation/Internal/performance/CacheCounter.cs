/*
 * Tallies a cache's hits, misses and current size in three separate Counters. Each overload that
 * takes a bool sends true to the hit counter and false to the miss counter, matching CACHE_HIT and
 * CACHE_MISS, so a caller can pass a lookup's outcome straight in.
 */
using com.amazon.foundation.Internal.performance;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util.Internal;
using System;

namespace com.amazon.foundation.Internal.performance {
	public sealed class CacheCounter {
		public static readonly bool CACHE_HIT = true;

		public static readonly bool CACHE_MISS = false;

		private readonly Counter hits;

		private readonly Counter misses;

		private readonly Counter size;

		/// <summary>
		/// A name of "Covers" gives counters named "Covers - HIT", "Covers - MISS" and "Covers -
		/// SIZE".
		/// </summary>
		public CacheCounter(String name) {
			hits = new Counter(name + " - HIT");
			misses = new Counter(name + " - MISS");
			size = new Counter(name + " - SIZE");
		}

		public Counter getCounter(bool returnHitCounter) {
			if (returnHitCounter) {
				return getHitCounter();
			}
			return getMissCounter();
		}

		public Counter getHitCounter() {
			return hits;
		}

		public Counter getMissCounter() {
			return misses;
		}

		public int getNumHits() {
			return hits.getValue();
		}

		public int getNumMisses() {
			return misses.getValue();
		}

		public int getSize() {
			return size.getValue();
		}

		public Counter getSizeCounter() {
			return size;
		}

		public int getValue(bool returnHits) {
			if (returnHits) {
				return getNumHits();
			}
			return getNumMisses();
		}

		public void increment(bool incrementHit) {
			if (incrementHit) {
				incrementHits();
				return;
			}
			incrementMisses();
		}

		/// <summary>
		/// With incrementHit false and amount 5, misses grows by 5 and hits is left as it was.
		/// </summary>
		public void increment(bool incrementHit, int amount) {
			if (incrementHit) {
				incrementHits(amount);
				return;
			}
			incrementMisses(amount);
		}

		public void incrementHits() {
			hits.increment();
		}

		public void incrementHits(int amount) {
			hits.increment(amount);
		}

		public void incrementMisses() {
			misses.increment();
		}

		public void incrementMisses(int amount) {
			misses.increment(amount);
		}

		/// <summary>
		/// Size is overwritten, not added to, so it holds the last value set.
		/// </summary>
		public void setSize(int value) {
			size.setValue(value);
		}
	}
}

