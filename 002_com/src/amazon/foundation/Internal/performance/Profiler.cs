using com.amazon.kcp.Internal;

namespace com.amazon.foundation.Internal.performance
{
	/// <summary>
	/// Registers the counters and operation measurers and records the start and end of measured
	/// operations, with the counter values of the measurer's instrument at both ends, into one
	/// ProfilerDataStore. Ad-hoc measurements may overlap freely; call-stack measurements nest per
	/// thread. Recording happens only when profiling is compiled in.
	/// </summary>
	public static class Profiler
	{
		private const int MAX_NUM_DATA_POINTS = 65536;
		private const int MAX_NUM_MEASUREMENTS = 4096;

		private static readonly ByteIDProvider counters = new ByteIDProvider();
		private static readonly ProfilerDataStore dataStore = new ProfilerDataStore(MAX_NUM_MEASUREMENTS, MAX_NUM_DATA_POINTS);
		private static readonly ByteIDProvider measurers = new ByteIDProvider();
		private static readonly object sync = new object();

		/// <summary>
		/// Ids start at 1, in the order of registration.
		/// </summary>
		public static sbyte registerCounter(Counter counter)
		{
			lock (sync)
			{
				return counters.idForItem(counter);
			}
		}

		public static sbyte registerMeasurer(SimpleOperationMeasurer measurer)
		{
			lock (sync)
			{
				return measurers.idForItem(measurer);
			}
		}

		public static void startMeasuring(SimpleOperationMeasurer measurer, int tag)
		{
			start(measurer, tag, false);
		}

		public static void stopMeasuring(SimpleOperationMeasurer measurer)
		{
			stop(measurer, false);
		}

		public static void traceCall(SimpleOperationMeasurer measurer, int tag)
		{
			start(measurer, tag, true);
		}

		public static void traceReturn(SimpleOperationMeasurer measurer)
		{
			stop(measurer, true);
		}

		/// <summary>
		/// The start sample comes first and the counters are read last, as close to the operation
		/// as possible.
		/// </summary>
		private static void start(SimpleOperationMeasurer measurer, int tag, bool nested)
		{
			if (!KCPConditionalLinking.PERFORMANCE_PROFILING)
			{
				return;
			}
			lock (sync)
			{
				dataStore.recordOperationStarted(measurer, tag, nested);
				measurer.instrument.start(dataStore);
			}
		}

		/// <summary>
		/// The counters are read first, then the finish sample is recorded.
		/// </summary>
		private static void stop(SimpleOperationMeasurer measurer, bool nested)
		{
			if (!KCPConditionalLinking.PERFORMANCE_PROFILING)
			{
				return;
			}
			lock (sync)
			{
				measurer.instrument.stop(dataStore);
				dataStore.RecordOperationFinished(measurer, nested);
			}
		}
	}
}
