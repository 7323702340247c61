namespace com.selvano.common.parser.javascript
{
	/// <summary>
	/// cond_index_search('index', 'keyIndex', 'key', 'caption1', 'caption2'): a navigation in an
	/// index under the condition that a key of the key index holds.
	/// </summary>
	public class CondIndexSearchFunction : JavaScriptFunction
	{
		private readonly string indexName;
		private readonly string keyIndexName;
		private readonly string keyName;
		private readonly string caption1;
		private readonly string caption2;

		internal CondIndexSearchFunction(string indexName, string keyIndexName, string keyName, string caption1, string caption2)
		{
			this.indexName = indexName;
			this.keyIndexName = keyIndexName;
			this.keyName = keyName;
			this.caption1 = caption1;
			this.caption2 = caption2;
		}

		protected override string getFunctionName()
		{
			return COND_INDEX_SEARCH;
		}

		public override bool isCondIndexSearchFunction()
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

		public string getKeyName()
		{
			return keyName;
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
