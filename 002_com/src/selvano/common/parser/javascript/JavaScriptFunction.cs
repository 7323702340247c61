namespace com.selvano.common.parser.javascript
{
	/// <summary>
	/// A call of one of the few script functions a book may put in an onload or onclick
	/// attribute, as JavaScriptFunctionCallParser reads it.
	/// </summary>
	public abstract class JavaScriptFunction
	{
		public const string HISTORY_BACK = "history.back";
		public const string INDEX_SEARCH = "index_search";
		public const string FILTERED_INDEX_SEARCH = "filtered_index_search";
		public const string COND_INDEX_SEARCH = "cond_index_search";

		protected JavaScriptFunction()
		{
		}

		protected abstract string getFunctionName();

		public virtual bool isIndexSearchFunction()
		{
			return false;
		}

		public virtual bool isFilteredIndexSearchFunction()
		{
			return false;
		}

		public virtual bool isCondIndexSearchFunction()
		{
			return false;
		}

		public override string ToString()
		{
			return getFunctionName();
		}
	}
}
