using System;
using System.Collections;
using System.Net;
using System.Text.RegularExpressions;
using FenvoNex.Util;

namespace FenvoNex.Spider
{
	/// <summary>
	/// Crawls from a start page. Links come from href and src attributes; links on the start
	/// page's host are followed, others are fetched once but not followed. At most limitOfPages
	/// pages are fetched; WebPages holds every page found, by URL.
	/// </summary>
	public class WebSpider
	{
		private Uri startUri;
		private int limitOfPages;
		private Hashtable webPages = new Hashtable();
		private Queue pagesToFetch = new Queue();
		private IWebPageProcessor processor = new WebPageProcessor();

		public WebSpider(string startUrl, int limitOfPages)
		{
			startUri = new Uri(startUrl);
			this.limitOfPages = limitOfPages;
			processor.ContentHandler = new WebPageContentDelegate(HandleContent);
		}

		public Hashtable WebPages
		{
			get { return webPages; }
		}

		public void Execute(WebProxy aProxy)
		{
			AddPage(startUri);
			for (int fetched = 0; fetched < limitOfPages && pagesToFetch.Count > 0; fetched++)
			{
				processor.Process((WebPageState)pagesToFetch.Dequeue(), aProxy);
			}
		}

		private void HandleContent(WebPageState state)
		{
			if (state.Uri.Host != startUri.Host)
			{
				return;
			}
			foreach (RegularExpression anExpression in Enum.GetValues(typeof(RegularExpression)))
			{
				foreach (Match aMatch in getExtractor(anExpression).Matches(state.Content))
				{
					Uri aLink;
					if (Uri.TryCreate(state.Uri, System.Web.HttpUtility.HtmlDecode(aMatch.Groups[1].Value), out aLink)
						&& (aLink.Scheme == Uri.UriSchemeHttp || aLink.Scheme == Uri.UriSchemeHttps || aLink.Scheme == Uri.UriSchemeFile))
					{
						AddPage(aLink);
					}
				}
			}
		}

		private static Regex getExtractor(RegularExpression anExpression)
		{
			string strAttribute = anExpression == RegularExpression.UrlExtractor ? "href" : "src";
			return new Regex(strAttribute + "\\s*=\\s*[\"']?([^\"'\\s>#]+)", RegexOptions.IgnoreCase);
		}

		private void AddPage(Uri aUri)
		{
			string strUrl = aUri.AbsoluteUri;
			if (!webPages.Contains(strUrl))
			{
				WebPageState state = new WebPageState(aUri);
				webPages.Add(strUrl, state);
				pagesToFetch.Enqueue(state);
			}
		}
	}
}
