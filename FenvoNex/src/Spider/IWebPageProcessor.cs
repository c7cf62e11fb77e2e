using System.Net;

namespace FenvoNex.Spider
{
    /// <summary>
    /// Processes the response of a crawled web page
    /// </summary>
    public interface IWebPageProcessor
    {
        /// <summary>
        /// Handles one crawled page. The proxy argument is passed in by the caller.
        /// </summary>
        bool Process(WebPageState state, WebProxy aLocalProxy);

        WebPageContentDelegate ContentHandler
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Callback that receives the processed page state.
    /// </summary>
    public delegate void WebPageContentDelegate(WebPageState state);
}
