/*
 * Carries the four quoted arguments of a filtered_index_search call, which
 * JavaScriptFunctionCallParser builds only when the call has exactly four. Code holding a
 * JavaScriptFunction checks isFilteredIndexSearchFunction before casting and reading the names.
 */
namespace com.selvano.common.parser.javascript
{
	/// <summary>
	/// filtered_index_search('index', 'keyIndex', 'caption1', 'caption2'): a lookup of an index
	/// whose entries are filtered through a key index.
	/// </summary>
	public class FilteredIndexSearchFunction : JavaScriptFunction
	{
		private readonly string indexName;
		private readonly string keyIndexName;
		private readonly string caption1;
		private readonly string caption2;

		/// <summary>
		/// Internal, so only code of this assembly, such as the parser, creates one; the arguments
		/// keep their order in the script call.
		/// </summary>
		internal FilteredIndexSearchFunction(string indexName, string keyIndexName, string caption1, string caption2)
		{
			this.indexName = indexName;
			this.keyIndexName = keyIndexName;
			this.caption1 = caption1;
			this.caption2 = caption2;
		}

		protected override string getFunctionName()
		{
			return FILTERED_INDEX_SEARCH;
		}

		public override bool isFilteredIndexSearchFunction()
		{
			return true;
		}

		public string getIndexName()
		{
			return indexName;
		}

		public string getKeyIndexName()
		{
			return keyIndexName;
		}

		public string getCaption1()
		{
			return caption1;
		}

		public string getCaption2()
		{
			return caption2;
		}
	}
}
