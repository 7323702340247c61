namespace SoltaRia.GALRILOR.Domain
{
	/// <summary>
	/// An author as a web search result names it (IBaseBookInfo.Authors), before it is matched to
	/// an Author entity.
	/// </summary>
	public class BaseAuthorInfo
	{
		public string Name { get; set; }
	}
}
