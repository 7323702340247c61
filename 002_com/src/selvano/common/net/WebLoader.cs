/*
 * Fetches a URL through a caller-supplied HttpConnection and returns its body as bytes or as
 * decoded text. openHTTPConnection opens the request, adding optional headers, a Range header and
 * a POST body, then follows up to ten redirect hops and returns the final status code. On a 200 or
 * 206 it leaves the connection open. downloadBytes then reads the body from that open connection
 * and closes it, and getPageContent decodes the bytes and records the status code. The connection
 * is shared state, so each call to downloadBytes opens and closes it again.
 */
namespace com.selvano.common.net
{
	using com.amazon.system.net;
	using com.selvano.common.log;
	using System;
	using System.Text;
	using System.IO;
	using DataInputStream = com.amazon.winphone.util.DataInputStream;
	using DateTimeUtilities = com.amazon.winphone.util.DateTimeUtilities;
	using Hashtable = com.amazon.winphone.util.Hashtable<string, string>;
 
	/// <summary>
	/// Downloads web content through one HttpConnection supplied by the caller. Each open is closed
	/// again after the download, after each redirect hop, or on an error status other than 403,
	/// whose body the caller may still read.
	/// </summary>
	public class WebLoader
	{
		public const int HTTP_MOVED_PERM = 301;
		public const int HTTP_MOVED_TEMP = 302;
		public const int HTTP_OK = 200;
		public const int HTTP_PARTIAL_CONTENT = 206;
		public const int HTTP_SEE_OTHER = 303;
		public const int HTTP_STATUS_FORBIDDEN = 403;
		public const int HTTP_TEMP_REDIRECT = 307;
		/// <summary>
		/// Reused by every download this loader makes; open and close are driven by
		/// openHTTPConnection and downloadBytes.
		/// </summary>
		private readonly HttpConnection pHTTPConnection;
	 
		/// <summary>
		/// Stays -1 until getPageContent gets a non-null download result; failed downloads leave
		/// the previous value in place.
		/// </summary>
		private int _lastHTTPResponseCode = - 1;

	 
	 
		public WebLoader(HttpConnection httpConnection)
		{
			pHTTPConnection = httpConnection;
		}
 
 
		/// <summary>
		/// Only a final status of 200, or 206 for a ranged request, after redirects gives a
		/// result; any other code returns null. The length, type and code are read from the
		/// connection left open by openHTTPConnection.
		/// </summary>
		public DownloadResult downloadBytes(string url, DownloadEventListener pListener)
		{
			DownloadResult result = new DownloadResult();
			int openCode = openHTTPConnection(pHTTPConnection, url);
			// A -1 from an IOException inside openHTTPConnection also lands here and yields null.
			if (openCode != HTTP_OK && openCode != HTTP_PARTIAL_CONTENT)
			{
				// openHTTPConnection returns 403 without closing the connection, so it is closed
				// here; other failure codes were already closed there.
				if (openCode == HTTP_STATUS_FORBIDDEN)
				{
					try
					{
						pHTTPConnection.close();
					}
					catch (IOException e)
					{
						Log.log(Log.ERROR, "close error", e);
					}
				}
				return null;
			}
		 
			DataInputStream httpInputStream = null;
			try
			{
				result.responseCode = pHTTPConnection.getResponseCode();
				result.contentType = pHTTPConnection.getContentType();
				// A missing or unknown length is zero or negative, which selects the
				// growing-buffer branch below instead of the sized one.
				result.length = (int) pHTTPConnection.getContentLength();
				httpInputStream = new DataInputStream(pHTTPConnection.getInputStream());
				int length = result.length;
				long startTime = DateTimeUtilities.millisecondsSinceEpoch();
				if (length > 0)
				{
			 
					if (pListener != null)
					{
						pListener.begin(length);
					}
					int readCount = 0;
					int readIndex = 0;
					// The first allocation is capped at 64 KiB. For a declared length of 200000
					// the buffer grows 65536 → 131072 → 200000, since each doubling is clamped to
					// the declared length.
					int bufferLength = Math.Min(length, 65536);
					sbyte[] data = new sbyte[bufferLength];
					while (readIndex < length)
					{
						if (readIndex == bufferLength)
						{
							bufferLength = (int) Math.Min((long) bufferLength * 2, (long) length);
							sbyte[] tmpData = data;
							data = new sbyte[bufferLength];
							Buffer.BlockCopy(tmpData, 0, data, 0, readIndex);
						}
						// The read is limited to the space left, so a body longer than the
						// declared length is cut off at that length.
						readCount = httpInputStream.read(data, readIndex, bufferLength - readIndex);
						if (readCount <= 0)
						{
							break;
						}
						readIndex += readCount;
						long diff = DateTimeUtilities.millisecondsSinceEpoch();
						// Progress is reported at most once every 500 ms; begin has already been
						// given the declared length.
						if ((pListener != null) && (diff - startTime > 500))
						{
							startTime = diff;
							pListener.progress(readIndex);
						}
					}
					// Trims the array when the stream ended early, so data.Length is the byte
					// count actually received, not result.length.
					if (readIndex != data.Length)
					{
						sbyte[] readData = new sbyte[readIndex];
						Buffer.BlockCopy(data, 0, readData, 0, readIndex);
						data = readData;
					}
					result.data = data;
				}
				else
				{
					int lArrayLength = 65536;
					int sum = 0;
					int count = 0;
					sbyte[] dataArray = new sbyte[lArrayLength];
					while (true)
					{
						// Reads until the stream reports 0 or -1. The array doubles each time it
						// fills, and the exact count is copied out at the end.
						count = httpInputStream.read(dataArray, sum, lArrayLength - sum);
						if ((count == 0) || (count == -1))
						{
							break;
						}
						sum += count;
						if (sum == lArrayLength)
						{
							lArrayLength *= 2;
							sbyte[] tmpArray = dataArray;
							dataArray = new sbyte[lArrayLength];
							Buffer.BlockCopy(tmpArray, 0, dataArray, 0, sum);
						}
					}
					result.data = new sbyte[sum];
					Buffer.BlockCopy(dataArray, 0, result.data, 0, sum);
				}
			}
			catch (IOException e)
			{
				Log.log(Log.ERROR, "downloadByte : catched " + e.Message);
			}
			finally
			{
				if (httpInputStream != null)
				{
					try
					{
						httpInputStream.Close();
					}
					catch (IOException e)
					{
						Log.log(Log.ERROR, "DataInputStream close error", e);
					}
				}
				try
				{
					pHTTPConnection.close();
			 
				}
				catch (IOException e)
				{
					Log.log(Log.ERROR, "close error", e);
				}
			}
			return result;
		}

		public int getLastHTTPResponseCode()
		{
			return _lastHTTPResponseCode;
		}


		/// <summary>
		/// Gets the contents of a web page.
		/// </summary>
		/// <param name="url"> url </param>
		/// <param name="downloadListener"> downloadListener </param>
		/// <returns> the page content </returns>
		public string getPageContent(string url, DownloadEventListener downloadListener)
		{
			DownloadResult downloadResult = downloadBytes(url, downloadListener);
			if (downloadResult != null)
			{
				_lastHTTPResponseCode = downloadResult.responseCode;
			}

			string pageContent;
	 
			if ((downloadResult != null) && (downloadResult.data != null))
			{
				try
				{
					// The double cast lets the sbyte array be passed where byte[] is expected. If
					// UTF-8 decoding throws, the bytes are decoded as UTF-16 instead.
					pageContent = System.Text.Encoding.UTF8.GetString((byte[])(object)downloadResult.data, 0, downloadResult.data.Length);
				}
				catch (Exception)
				{
					Log.log(Log.ERROR, "exception");
					pageContent = System.Text.Encoding.Unicode.GetString((byte[])(object)downloadResult.data, 0, downloadResult.data.Length);
				}
			}
			else
			{
				Log.log(Log.ERROR, "No Result or Bad result");
				return null;
			}
	 
			return pageContent;
		}



		public static int openHTTPConnection(HttpConnection httpConnection, string url)
		{
			return openHTTPConnection(httpConnection, url, 0, null, null);
		}

		internal static int openHTTPConnection(HttpConnection httpConnection, string url, int beginRange)
		{
			return openHTTPConnection(httpConnection, url, beginRange, null, null);
		}

		public static int openHTTPConnection(HttpConnection httpConnection, string url, Hashtable headers, string formData)
		{
			return openHTTPConnection(httpConnection, url, 0, headers, formData);
		}

		/// <summary>
		/// Returns the final status code: 200 or 206 with the connection left open for reading, 403
		/// also left open, and any other code or -1 after closing it.
		/// </summary>
		internal static int openHTTPConnection(HttpConnection httpConnection, string url, int beginRange, Hashtable headers, string formData)
		{
			Log.log(Log.DEBUG, "downloadBytes : Downloading " + url);
			int response = -1;
			try
			{
	 
				httpConnection.open(url);
				if (headers != null)
				{
					foreach (string key in headers.Keys)
					{
						string value = headers[key];
						httpConnection.setRequestHeader(key, value);
					}
				}
			 
			 
				// When the connection has a response size limit, only one window is requested. For
				// example, beginRange 0 with a limit of 1000 sends "bytes=0-999".
				if (httpConnection.getMaxResponseSize() > 0)
				{
					string value = "bytes=" + beginRange + "-" + (beginRange + httpConnection.getMaxResponseSize() - 1);
					httpConnection.setRequestProperty("Range", value);
				}

				// A non-null formData turns the request into a POST. The body is written as UTF-8
				// before the response code is read.
				if (formData != null)
				{
					httpConnection.setRequestMethod("POST");
					Stream httpOutputStream = httpConnection.getOutputStream();
					byte[] dataArray = System.Text.Encoding.UTF8.GetBytes(formData);
					httpOutputStream.Write(dataArray, 0, dataArray.Length);
					httpOutputStream.Close();
				}

			 
				response = httpConnection.getResponseCode();
				Log.log(Log.DEBUG, "downloadBytes : Response code is " + response);
				if (response == HTTP_STATUS_FORBIDDEN)
				{
					return response;
				}
			 
				int nbRedirect = 0;
				// The loop stops once a hop returns 200 or 206, after ten hops, or when a status
				// that is not a redirect closes the connection and is returned.
				while ((response != HTTP_OK) && (response != HTTP_PARTIAL_CONTENT) && (nbRedirect < 10))
				{
					nbRedirect++;
					var currentResponse = response;
					switch (currentResponse)
					{
						case HTTP_MOVED_PERM:
						case HTTP_MOVED_TEMP:
						case HTTP_SEE_OTHER:
						case HTTP_TEMP_REDIRECT:
						{
							string loc = httpConnection.getHeaderField("Location");
							string prefix = url;
								if (loc.IndexOf("://", System.StringComparison.Ordinal) < 0) // relative URL
								{
									if (loc.StartsWith("/", System.StringComparison.Ordinal))
									{
										int l = prefix.IndexOf("://", System.StringComparison.Ordinal);
										if (l < 0)
										{
											Log.log(Log.WARNING, "WebLoader: wrong URL syntax");
											loc = null;
										}
										else
										{
											l = prefix.IndexOf("/", l + 3, System.StringComparison.Ordinal);
											if (l > 0)
											{
												prefix = prefix.Substring(0, l);
											}
											loc = prefix + loc;
										}
									}
									else
									{
										int l = prefix.LastIndexOf('/');
										if (l < 0)
										{
											Log.log(Log.WARNING, "WebLoader: wrong URL syntax2");
											loc = null;
										}
										loc = prefix.Substring(0, l + 1) + loc;
									}
								}
								Log.log(Log.DEBUG, "downloadBytes : Jumping to " + loc);
								// The connection is closed before each hop and reopened on the new
								// location. When loc is null, response keeps its old value and the
								// loop tries again until the hop limit.
								httpConnection.close();
								if (loc != null)
								{
									httpConnection.open(loc);
									response = httpConnection.getResponseCode();
								}
								Log.log(Log.DEBUG, "downloadBytes : Response code is " + response);
						}
						break;
						default:
							Log.log(Log.ERROR, "Error " + response);
							httpConnection.close();
							return response;
					}
				}
				// After ten hops the connection is closed and the last code is returned, whatever
				// that code was.
				if (nbRedirect >= 10)
				{
					Log.log(Log.ERROR, "Too many attemps: " + nbRedirect);
					httpConnection.close();
			 
					return response;
				}
			}
			catch (IOException e)
			{
				response = -1;
				Log.log(Log.ERROR, "error", e);
				if (httpConnection != null)
				{
					try
					{
						httpConnection.close();
					}
					catch (IOException exnc)
					{
						Log.log(Log.ERROR, "Close httpConnection IOException :" + exnc);
					}
				}
				return response;
			}
			return response;
		}
	 
		/// <summary>
		/// Holds the response code, content type and declared length taken from the connection, and
		/// data holds the bytes read.
		/// </summary>
		public class DownloadResult
		{
			public string contentType;
			public sbyte[] data;
			public int length;
			public int responseCode;
		}
	}
}
