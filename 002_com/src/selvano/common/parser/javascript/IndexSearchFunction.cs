/*
 * Carries the two quoted arguments of an index_search call, index name then caption, which
 * JavaScriptFunctionCallParser builds only for exactly two.
 */
namespace com.selvano.common.parser.javascript
{
	/// <summary>
	/// index_search('index', 'caption'): opens the lookup of an index.
	/// </summary>
	public class IndexSearchFunction : JavaScriptFunction
	{
		private readonly string indexName;
		private readonly string caption1;

		internal IndexSearchFunction(string indexName, string caption1)
		{
			this.indexName = indexName;
			this.caption1 = caption1;
		}

		protected override string getFunctionName()
		{
			return INDEX_SEARCH;
		}

		/// <summary>
		/// Replaces the base false, so callers can tell this call apart before casting.
		/// </summary>
		public override bool isIndexSearchFunction()
		{
			return true;
		}

		public string getIndexName()
		{
			return indexName;
		}

		public string getCaption1()
		{
			return caption1;
		}
	}
}
