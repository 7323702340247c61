using System;
using System.IO;
using System.Net;

namespace com.amazon.system.net.Internal
{
	/// <summary>
	/// One HTTP exchange at a time over HttpWebRequest: open sets the address, headers and body are
	/// gathered, and the request is sent when the response is first asked for. Redirects are not
	/// followed here (the caller does that). Failures to reach the server throw IOException.
	/// </summary>
	public class WebRequestHttpConnection : HttpConnection
	{
		private readonly WebRequestHttpConnectionFactory factory;
		private MemoryStream body;
		private HttpWebRequest request;
		private HttpWebResponse response;
		private int timeout = 30000;

		public WebRequestHttpConnection(WebRequestHttpConnectionFactory factory)
		{
			this.factory = factory;
		}

		public override void close()
		{
			if (response != null)
			{
				response.Close();
			}
			response = null;
			request = null;
			body = null;
		}

		public override long getContentLength()
		{
			return getResponse().ContentLength;
		}

		public override string getContentType()
		{
			return getResponse().ContentType;
		}

		public override string getHeaderField(string name)
		{
			return getResponse().Headers[name];
		}

		public override Stream getInputStream()
		{
			return getResponse().GetResponseStream();
		}

		/// <summary>
		/// 0: responses are not limited in size, so no Range is asked for.
		/// </summary>
		public override int getMaxResponseSize()
		{
			return 0;
		}

		/// <summary>
		/// The body is kept until the request is sent, so it may be closed when written.
		/// </summary>
		public override Stream getOutputStream()
		{
			if (body == null)
			{
				body = new MemoryStream();
			}
			return body;
		}

		public override int getResponseCode()
		{
			return (int)getResponse().StatusCode;
		}

		public override void open(string url)
		{
			close();
			Uri target = factory.route(url);
			request = (HttpWebRequest)WebRequest.Create(target);
			request.AllowAutoRedirect = false;
			request.Timeout = timeout;
			request.ReadWriteTimeout = timeout;
			request.Method = GET;
		}

		/// <summary>
		/// Looks up the service point of the address, so a later request finds it ready.
		/// </summary>
		public override void prime(string url)
		{
			ServicePointManager.FindServicePoint(factory.route(url));
		}

		public override void setRequestHeader(string field, string value)
		{
			string name = field.ToLowerInvariant();
			if (name == "content-type")
			{
				request.ContentType = value;
			}
			else if (name == "content-length")
			{
				// Taken from the body when it is sent.
			}
			else if (name == "range" && value.StartsWith("bytes="))
			{
				string[] range = value.Substring(6).Split('-');
				request.AddRange(long.Parse(range[0]), long.Parse(range[1]));
			}
			else if (name == "user-agent")
			{
				request.UserAgent = value;
			}
			else if (name == "accept")
			{
				request.Accept = value;
			}
			else
			{
				request.Headers[field] = value;
			}
		}

		public override void setRequestMethod(string method)
		{
			request.Method = method;
		}

		public override void setRequestProperty(string key, string value)
		{
			setRequestHeader(key, value);
		}

		public override void setTimeout(long millis)
		{
			// 0 (no time given) waits as long as it takes.
			timeout = millis <= 0 ? System.Threading.Timeout.Infinite : (int)Math.Min(millis, int.MaxValue);
			if (request != null)
			{
				request.Timeout = timeout;
				request.ReadWriteTimeout = timeout;
			}
		}

		/// <summary>
		/// Sends the request on first use. An HTTP error status is a response like any other; only a
		/// server that cannot be reached throws.
		/// </summary>
		private HttpWebResponse getResponse()
		{
			if (response == null)
			{
				if (request == null)
				{
					throw new IOException("Connection not open");
				}
				try
				{
					if (body != null)
					{
						byte[] data = body.ToArray();
						request.ContentLength = data.Length;
						using (Stream output = request.GetRequestStream())
						{
							output.Write(data, 0, data.Length);
						}
					}
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException e)
				{
					response = e.Response as HttpWebResponse;
					if (response == null)
					{
						throw new IOException(e.Message, e);
					}
				}
			}
			return response;
		}
	}
}
