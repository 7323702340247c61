/*
 * Async model keyed by the ASIN given to its constructor. It also carries a position, a method and
 * a message through plain getters and setters.
 */
namespace com.amazon.kcp.application.models.Internal
{
	using CAsyncModel = com.amazon.kcp.store.models.Internal.CAsyncModel;

	public class GetAnnotationsModel : CAsyncModel
	{
		public GetAnnotationsModel(string asin)
		{
			this.asin = asin;
		}

		public string getAsin()
		{
			return asin;
		}

		public void setAsin(string asin)
		{
			this.asin = asin;
		}


		public string getMessage()
		{
			return message;
		}

		public void setMessage(string message)
		{
			this.message = message;
		}


		public string getMethod()
		{
			return method;
		}

		public void setMethod(string method)
		{
			this.method = method;
		}


		public int getPosition()
		{
			return position;
		}

		public void setPosition(int position)
		{
			this.position = position;
		}


		private string asin;
		/// <summary>
		/// position reads 0 until setPosition is called, while method and message stay null until
		/// set.
		/// </summary>
		private int position = 0;
		private string method;
		private string message;
	}
}
