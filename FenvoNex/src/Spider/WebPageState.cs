using System;

namespace FenvoNex.Spider
{
	/// <summary>
	/// A page found by the spider: whether it was fetched, with what result, and its content.
	/// StatusCode is written as in the server's error, e.g. "(404)".
	/// </summary>
	public class WebPageState
	{
		private Uri uri;

		public WebPageState(Uri aUri)
		{
			uri = aUri;
		}

		public Uri Uri
		{
			get { return uri; }
		}

		public bool ProcessStarted;
		public bool ProcessSuccessfull;
		public string StatusCode = "";
		public string Content = "";
	}
}
