// Part of the stand-in server (see StandInServer.cs): one HTTP request to it and its answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace StandIn
{
	/// <summary>
	/// A request, read whole (its path, query and body as UTF-8 text), and the means to answer it.
	/// </summary>
	public class Exchange
	{
		private readonly HttpListenerContext context;
		private readonly Dictionary<string, string> query = new Dictionary<string, string>();
		public readonly string method;
		/// <summary>
		/// The path and query as the client sent them, which its signature covers.
		/// </summary>
		public readonly string rawUrl;
		public readonly string path;
		public readonly string body;

		public Exchange(HttpListenerContext context)
		{
			this.context = context;
			method = context.Request.HttpMethod;
			rawUrl = context.Request.RawUrl;
			int mark = rawUrl.IndexOf('?');
			path = mark < 0 ? rawUrl : rawUrl.Substring(0, mark);
			foreach (KeyValuePair<string, string> pair in form(mark < 0 ? "" : rawUrl.Substring(mark + 1)))
			{
				if (!query.ContainsKey(pair.Key))
				{
					query[pair.Key] = pair.Value;
				}
			}
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
		}

		/// <summary>
		/// The query parameter, or null.
		/// </summary>
		public string q(string name)
		{
			string value;
			return query.TryGetValue(name, out value) ? value : null;
		}

		public string header(string name)
		{
			return context.Request.Headers[name];
		}

		/// <summary>
		/// The value of the cookie of that name in the Cookie header, or null.
		/// </summary>
		public string cookie(string name)
		{
			foreach (string part in (header("Cookie") ?? "").Split(';'))
			{
				int equals = part.IndexOf('=');
				if (equals > 0 && part.Substring(0, equals).Trim() == name)
				{
					return part.Substring(equals + 1).Trim();
				}
			}
			return null;
		}

		public void xml(string document)
		{
			send(200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(document));
		}

		/// <summary>
		/// Answers with the status and body; sidecarHint, when given, goes in the
		/// Hint-Sidecar-Download header.
		/// </summary>
		public void send(int status, string type, byte[] data, string sidecarHint = null)
		{
			HttpListenerResponse response = context.Response;
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = data.Length;
			if (sidecarHint != null)
			{
				response.Headers["Hint-Sidecar-Download"] = sidecarHint;
			}
			response.OutputStream.Write(data, 0, data.Length);
			response.Close();
		}

		/// <summary>
		/// The pairs of a query or form body, "a=1&amp;b=x%20y" giving (a, 1), (b, x y).
		/// </summary>
		public static List<KeyValuePair<string, string>> form(string text)
		{
			return text.Split('&').Where(part => part.Length > 0).Select(part =>
			{
				int equals = part.IndexOf('=');
				string name = equals < 0 ? part : part.Substring(0, equals);
				string value = equals < 0 ? "" : part.Substring(equals + 1);
				return new KeyValuePair<string, string>(decode(name), decode(value));
			}).ToList();
		}

		private static string decode(string text)
		{
			return Uri.UnescapeDataString(text.Replace('+', ' '));
		}
	}
}
