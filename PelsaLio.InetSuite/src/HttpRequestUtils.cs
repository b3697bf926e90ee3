using System;
using System.IO;
using System.Net;
using System.Text;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// This internal sealed class contains HTTP request helpers. 
	/// </summary>
	internal sealed class HttpRequestUtils
	{
		/// <summary>
		/// This method downloads the data for the specified URL as text string.
		/// </summary>
		public static String DownloadUrl(string url)
		{
			// The response is requested before the try, so a failing request throws without any
			// response to close.
			WebRequest request = WebRequest.Create (url);
			WebResponse response = request.GetResponse ();
			String result = String.Empty;
			try {
				// The body is always read as UTF-8 whatever charset the server declares; other
				// encodings may decode wrongly.
				using (StreamReader inputStream = new StreamReader (
					response.GetResponseStream (), Encoding.GetEncoding ("utf-8")))
				{
					result = inputStream.ReadToEnd ();
				}
			} finally {
				// The response is closed even when reading fails, which releases the connection.
				response.Close ();
			}
			return result;
		}
	}
}
