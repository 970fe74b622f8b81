/*
 * Performs a blocking HTTP GET and returns the whole response body as a string, with an optional
 * user agent, extra headers and proxy.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Specialized;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
	class HttpClientWrapper
	{
		public static string Get(string url, int timeoutSecond, string uaString, NameValueCollection headers, IWebProxy proxy)
		{
			if (string.IsNullOrEmpty(url))
			{
				throw new ArgumentNullException("url");
			}

			HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
			// The timeout is given in seconds and converted to the milliseconds HttpWebRequest
			// expects, e.g. 30 becomes 30000.
			request.Timeout = timeoutSecond * 1000;
			request.Method = "GET";
			if (!string.IsNullOrWhiteSpace(uaString))
			{
				request.UserAgent = uaString;
			}
			if (headers != null)
			{
				request.Headers.Add(headers);
			}
			request.Proxy = proxy;

			using (var response = request.GetResponse())
			using (var responseStream = response.GetResponseStream())
			using (var sr = new StreamReader(responseStream))
			{
				return sr.ReadToEnd();
			}
		}
	}
}
