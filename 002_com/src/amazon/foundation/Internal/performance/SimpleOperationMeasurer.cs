/*
 * Names an operation, ties it to an Instrument and a tag formatter, and forwards timer calls to
 * the static Profiler. Ad hoc timers go to startMeasuring and stopMeasuring; call-stack timers go
 * to traceCall and traceReturn.
 */
using com.amazon.kcp.Internal;

namespace com.amazon.foundation.Internal.performance {

	public sealed class SimpleOperationMeasurer : OperationMeasurer {
		private readonly MeasurementTagFormatter formatter;

		internal readonly sbyte id;
		internal readonly Instrument instrument;
		readonly string name;
	
		public SimpleOperationMeasurer(string name, MeasurementTagFormatter formatter, Instrument instrument) {
			this.name = name;
			this.formatter = formatter;
			this.instrument = instrument;
			// With profiling on, the Profiler registers this measurer during construction and
			// hands back its id; otherwise the id is 0.
			if (KCPConditionalLinking.PERFORMANCE_PROFILING) {
				this.id = Profiler.registerMeasurer(this);
			} else {
				this.id = 0;
			}
		}

		public MeasurementTagFormatter GetFormatter() {
			return this.formatter;
		}
	
		public string GetName() {
			return this.name;
		}
	
		public void startAdHocTimer(int tag) {
			Profiler.startMeasuring(this, tag);
		}
	
		public void startCallStackTimer(int tag) {
			Profiler.traceCall(this, tag);
		}
	
		public void stopAdHocTimer() {
			Profiler.stopMeasuring(this);
		}
	
		public void stopCallStackTimer() {
			Profiler.traceReturn(this);
		}
	
	}
	
	
}
