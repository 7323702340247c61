/*
 * A fixed set of four named states; the constructors are private, so no other instances exist,
 * states compare by reference, and toString returns the name.
 */
namespace com.amazon.kcp.store.models
{
	public sealed class IAsyncModelState
	{
		public static readonly IAsyncModelState ERROR = new IAsyncModelState("ERROR");

		public static readonly IAsyncModelState LOADED = new IAsyncModelState("LOADED");

		public static readonly IAsyncModelState LOADING = new IAsyncModelState("LOADING");

		public static readonly IAsyncModelState NONE = new IAsyncModelState("NONE");

		// Fields
		private string name;

		// Constructors

		private IAsyncModelState() {}

		private IAsyncModelState(string name)
		{
			this.name = name;
		}

		// Methods

		public string toString()
		{
			return name;
		}
	}
}
