/*
 * Downloads one page, through the given proxy if any, and stores its body and HTTP status on the
 * WebPageState. On success it passes that state to ContentHandler.
 */
using System.IO;
using System.Net;

namespace FenvoNex.Spider
{
	/// <summary>
	/// Fetches a page, through the proxy when one is given, and hands it to ContentHandler.
	/// </summary>
	public class WebPageProcessor : IWebPageProcessor
	{
		private WebPageContentDelegate contentHandler;

		public WebPageContentDelegate ContentHandler
		{
			get { return contentHandler; }
			set { contentHandler = value; }
		}

		public bool Process(WebPageState state, WebProxy aLocalProxy)
		{
			// Set before the request, so the state counts as started even when the fetch fails.
			state.ProcessStarted = true;
			try
			{
				WebRequest aRequest = WebRequest.Create(state.Uri);
				if (aLocalProxy != null)
				{
					aRequest.Proxy = aLocalProxy;
				}
				using (WebResponse aResponse = aRequest.GetResponse())
				using (StreamReader aReader = new StreamReader(aResponse.GetResponseStream()))
				{
					state.Content = aReader.ReadToEnd();
					HttpWebResponse anHttpResponse = aResponse as HttpWebResponse;
					if (anHttpResponse != null)
					{
						// The status is kept in parentheses; for example, status 200 gives
						// "(200)".
						state.StatusCode = "(" + (int)anHttpResponse.StatusCode + ")";
					}
				}
			}
			catch (WebException e)
			{
				HttpWebResponse anHttpResponse = e.Response as HttpWebResponse;
				// An HTTP error keeps its code in the same "(404)" form. A failure with no
				// response, such as a timeout, stores the WebExceptionStatus name instead, and
				// ContentHandler is not called.
				state.StatusCode = anHttpResponse != null ? "(" + (int)anHttpResponse.StatusCode + ")" : e.Status.ToString();
				return false;
			}
			state.ProcessSuccessfull = true;
			if (contentHandler != null)
			{
				contentHandler(state);
			}
			return true;
		}
	}
}
