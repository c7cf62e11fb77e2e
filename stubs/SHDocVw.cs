// Stand-in for the Internet Explorer WebBrowser control: the SHDocVw event source and enums that
// FenvoNex names. The events are raised by AxSHDocVw.AxWebBrowser as it loads pages.
namespace SHDocVw
{
    public enum OLECMDID { OLECMDID_PRINT = 6 }

    public enum OLECMDF { OLECMDF_SUPPORTED = 1, OLECMDF_ENABLED = 2 }

    public enum OLECMDEXECOPT { OLECMDEXECOPT_DONTPROMPTUSER = 2 }

    /// <summary>
    /// Only three states exist in this stub; the real enum also has READYSTATE_LOADED (2) and
    /// READYSTATE_INTERACTIVE (3).
    /// </summary>
    public enum tagREADYSTATE
    {
        READYSTATE_UNINITIALIZED = 0,
        READYSTATE_LOADING = 1,
        READYSTATE_COMPLETE = 4
    }

    public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object pDisp, ref object URL);
    public delegate void DWebBrowserEvents2_NavigateErrorEventHandler(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel);
    public delegate void DWebBrowserEvents_BeforeNavigateEventHandler(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Cancel);

    /// <summary>
    /// The browser's event source, reached through AxWebBrowser.GetOcx().
    /// </summary>
    public class WebBrowserClass
    {
        public event DWebBrowserEvents_BeforeNavigateEventHandler BeforeNavigate;
        public event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;
        public event DWebBrowserEvents2_NavigateErrorEventHandler NavigateError;

        internal bool RaiseBeforeNavigate(string url, object postData)
        {
            bool cancel = false;
            if (BeforeNavigate != null)
            {
                // This stub always passes Flags 0 and an empty frame and headers, where the real
                // browser passes the navigation's own values.
                BeforeNavigate(url, 0, "", ref postData, "", ref cancel);
            }
            return cancel;
        }

        internal void RaiseNavigateComplete2(object browser, object url)
        {
            if (NavigateComplete2 != null)
            {
                NavigateComplete2(browser, ref url);
            }
        }

        internal void RaiseNavigateError(object browser, object url, object statusCode)
        {
            object frame = "";
            bool cancel = false;
            if (NavigateError != null)
            {
                NavigateError(browser, ref url, ref frame, ref statusCode, ref cancel);
            }
        }
    }
}
