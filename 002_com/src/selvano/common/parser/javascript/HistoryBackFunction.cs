namespace com.selvano.common.parser.javascript
{
	/// <summary>
	/// The historyBack Java Script function. </summary>
	public class HistoryBackFunction : JavaScriptFunction
	{
		/// <summary>
		/// Constructs a HistoryBackFunction.
		/// </summary>

		internal HistoryBackFunction() : base()
		{

		}

		/// <summary>
		/// Returns the name of this javascript function. </summary>
		/// <returns> the name of this javascript function. </returns>
		protected override string getFunctionName()
		{
			// The constructor is internal, so only this assembly can create the function. The name
			// comes from the shared HISTORY_BACK constant.
			return JavaScriptFunction.HISTORY_BACK;
		}
	}
}
