/*
 * Holds one shared set of named timers for the page-image engine in the static OPS. Each timer is
 * built by create, which picks a measuring or a do-nothing measurer. Every timer gets the same
 * formatter and the one shared BYTES instrument.
 */
using com.amazon.foundation.Internal.performance;
using com.amazon.kcp.Internal;

namespace com.amazon.topaz.Internal.performance
{
	/// <summary>
	/// The timed operations of the page-image engine. They measure only when profiling is built
	/// in; otherwise every timer call does nothing.
	/// </summary>
	public sealed class TopazInstrumentation
	{
		public static readonly Operations OPS = new Operations();

		/// <summary>
		/// The outer class is never instantiated; it serves only to hold OPS.
		/// </summary>
		private TopazInstrumentation()
		{
		}

		/// <summary>
		/// One measurer per operation. Each samples the byte counters of the book loader.
		/// </summary>
		public sealed class Operations
		{
			/// <summary>
			/// Being static, BYTES is initialised before any Operations instance, OPS included, so
			/// every create call receives it.
			/// </summary>
			private static readonly Instrument BYTES = new Instrument(new Counter[] { TopazPerfCounters.CHUNK_BYTES_LOADED, TopazPerfCounters.GLYPH_BYTES_LOADED, TopazPerfCounters.TABLE_BYTES_LOADED });

			public readonly OperationMeasurer APPEND = create("TOPAZ APPEND");
			public readonly OperationMeasurer APPEND_FAILED = create("TOPAZ APPEND FAILED");
			public readonly OperationMeasurer BLOCK_DRAW = create("TOPAZ BLOCK DRAW");
			public readonly OperationMeasurer DESERIALIZE_COLLECTION = create("TOPAZ DESERIALIZE COLLECTION");
			public readonly OperationMeasurer FIND_PARAGRAPH_START = create("TOPAZ FIND PARAGRAPH START");
			public readonly OperationMeasurer GET_PAGE = create("TOPAZ GET PAGE");
			public readonly OperationMeasurer INIT_CANVAS = create("TOPAZ INIT CANVAS");
			public readonly OperationMeasurer LAYOUT = create("TOPAZ LAYOUT");
			public readonly OperationMeasurer LAYOUT_PARSE_PAGE = create("TOPAZ LAYOUT PARSE PAGE");
			public readonly OperationMeasurer LAYOUT_SKIP = create("TOPAZ LAYOUT SKIP");
			public readonly OperationMeasurer LOAD_DICT = create("TOPAZ LOAD DICT");
			public readonly OperationMeasurer LOAD_GLYPH_CHUNK = create("TOPAZ LOAD GLYPH CHUNK");
			public readonly OperationMeasurer RENDER = create("TOPAZ RENDER");
			public readonly OperationMeasurer ROLLING_CANVAS_DRAW = create("TOPAZ ROLLING CANVAS DRAW");

			/// <summary>
			/// Code outside this assembly cannot create an Operations instance and goes through
			/// OPS.
			/// </summary>
			internal Operations()
			{
			}

			private static OperationMeasurer create(string name)
			{
				if (KCPConditionalLinking.PERFORMANCE_PROFILING)
				{
					return new SimpleOperationMeasurer(name, IntMeasurementTagFormatter.getInstance(), BYTES);
				}
				// The do-nothing measurer takes the same name, formatter and instrument, so
				// callers use either kind the same way.
				return new NullOperationMeasurer(name, IntMeasurementTagFormatter.getInstance(), BYTES);
			}
		}
	}
}
