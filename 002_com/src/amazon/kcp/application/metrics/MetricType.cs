/*
 * Fixed set of metric severities, each carrying a one-letter code. The constructor is private, so
 * only the five instances declared here exist. Each one adds itself to ORDERED_TYPES as it is
 * built.
 */
namespace com.amazon.kcp.application.metrics
{
	using List = com.amazon.foundation.util.List;
	using LinkedList = com.amazon.foundation.util.Internal.LinkedList;

	/// <summary>
	/// Defines available metric types as constants.
	/// </summary>
	public class MetricType
	{
		/// <summary>
		/// This field must stay above the instances: static fields initialize in textual order, and
		/// the constructor adds to this list.
		/// </summary>
		public static List ORDERED_TYPES = new LinkedList();

		public static readonly MetricType CRITICAL = new MetricType("C");

		public static readonly MetricType DEBUG = new MetricType("D");

		public static readonly MetricType ERROR = new MetricType("E");

		public static readonly MetricType INFO = new MetricType("I");

		public static readonly MetricType WARN = new MetricType("W");

		private readonly string code;

		private MetricType(string code)
		{
			this.code = code;
			ORDERED_TYPES.add(this);
		}

		public string getCode()
		{
			return code;
		}

		public override string ToString()
		{
			return code;
		}
	}
}
