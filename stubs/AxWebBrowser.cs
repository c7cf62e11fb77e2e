// Stand-in for the Internet Explorer WebBrowser control (AxSHDocVw.AxWebBrowser), which can't be
// had here. It renders nothing: a page is loaded with the framework's WebClient and parsed with
// HtmlAgilityPack into an mshtml.HTMLDocument. Navigation is synchronous.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using SHDocVw;

namespace AxSHDocVw
{
    public class DWebBrowserEvents2_NewWindow2Event
    {
        public object ppDisp;
        public bool cancel;

        public DWebBrowserEvents2_NewWindow2Event(object ppDisp, bool cancel)
        {
            this.ppDisp = ppDisp;
            this.cancel = cancel;
        }
    }

    public delegate void DWebBrowserEvents2_NewWindow2EventHandler(object sender, DWebBrowserEvents2_NewWindow2Event e);

    public class AxWebBrowser : Control
    {
        private readonly WebBrowserClass ocx = new WebBrowserClass();
        // Each entry is a URL and the bytes posted to it (null for a GET).
        private readonly List<KeyValuePair<string, byte[]>> history = new List<KeyValuePair<string, byte[]>>();
        private int historyPosition = -1;
        private mshtml.HTMLDocument document;
        private bool busy;
        private string locationURL = "";

        public event DWebBrowserEvents2_NewWindow2EventHandler NewWindow2;

        public object Document
        {
            get { return document; }
        }

        public bool Busy
        {
            get { return busy; }
        }

        public tagREADYSTATE ReadyState
        {
            get
            {
                if (busy) return tagREADYSTATE.READYSTATE_LOADING;
                return document == null ? tagREADYSTATE.READYSTATE_UNINITIALIZED : tagREADYSTATE.READYSTATE_COMPLETE;
            }
        }

        public string LocationURL
        {
            get { return locationURL; }
        }

        /// <summary>
        /// The page title, or its URL when it has none.
        /// </summary>
        public string LocationName
        {
            get
            {
                string title = document == null ? "" : document.title;
                return title != "" ? title : locationURL;
            }
        }

        public bool Silent { get; set; }

        public object Application
        {
            get { return this; }
        }

        public object GetOcx()
        {
            return ocx;
        }

        public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            // Only URL and PostData are used. Flags, TargetFrameName and Headers are ignored,
            // while the real control honors them.
            Navigate(URL.ToString(), PostData as byte[]);
        }

        public void GoBack()
        {
            if (historyPosition <= 0) throw new InvalidOperationException("There is no page to go back to.");
            historyPosition--;
            Load(history[historyPosition]);
        }

        public void GoForward()
        {
            if (historyPosition >= history.Count - 1) throw new InvalidOperationException("There is no page to go forward to.");
            historyPosition++;
            Load(history[historyPosition]);
        }

        public new void Refresh()
        {
            if (historyPosition >= 0) Load(history[historyPosition]);
        }

        public void Stop()
        {
            // This only clears the flag; the real control also cancels the pending navigation.
            busy = false;
        }

        /// <summary>
        /// Printing is supported but never enabled: there is no printer here.
        /// </summary>
        public OLECMDF QueryStatusWB(OLECMDID cmdID)
        {
            // cmdID is ignored: every command is reported supported but never enabled. The real
            // control answers per command.
            return OLECMDF.OLECMDF_SUPPORTED;
        }

        public void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut)
        {
            throw new InvalidOperationException(cmdID + " is not enabled: there is no printer here.");
        }

        /// <summary>
        /// Loads a page, adding it to the history after the current one.
        /// </summary>
        internal void Navigate(string url, byte[] postData)
        {
            KeyValuePair<string, byte[]> entry = new KeyValuePair<string, byte[]>(ToUri(url).AbsoluteUri, postData);
            if (!Load(entry)) return;
            history.RemoveRange(historyPosition + 1, history.Count - historyPosition - 1);
            history.Add(entry);
            historyPosition = history.Count - 1;
        }

        /// <summary>
        /// A link with target="_blank": NewWindow2 handlers choose the browser, or cancel.
        /// </summary>
        internal void OpenNewWindow(string url)
        {
            DWebBrowserEvents2_NewWindow2Event e = new DWebBrowserEvents2_NewWindow2Event(null, false);
            if (NewWindow2 != null) NewWindow2(this, e);
            if (e.cancel) return;
            // With no handler, or no AxWebBrowser put in ppDisp, the link opens in this same
            // browser. The real control would open a new window instead.
            AxWebBrowser target = e.ppDisp as AxWebBrowser;
            (target ?? this).Navigate(url, null);
        }

        /// <summary>
        /// An http or file URL, or a local path made absolute against the current folder.
        /// </summary>
        private static Uri ToUri(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFile))
            {
                return uri;
            }
            return new Uri(Path.GetFullPath(url));
        }

        private bool Load(KeyValuePair<string, byte[]> entry)
        {
            string url = entry.Key;
            if (ocx.RaiseBeforeNavigate(url, entry.Value)) return false;
            busy = true;
            string html;
            try
            {
                using (WebClient client = new WebClient())
                {
                    byte[] page;
                    if (entry.Value != null)
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        page = client.UploadData(url, "POST", entry.Value);
                    }
                    else
                    {
                        page = client.DownloadData(url);
                    }
                    // The page is always decoded as UTF-8, whatever charset the response or page
                    // declares, unlike the real browser.
                    html = Encoding.UTF8.GetString(page);
                }
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                html = "<html><body>" + WebUtility.HtmlEncode(e.Message) + "</body></html>";
                if (response != null)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string body = reader.ReadToEnd();
                        if (body != "") html = body;
                    }
                }
                ocx.RaiseNavigateError(this, url, response == null ? 0 : (int)response.StatusCode);
            }
            locationURL = url;
            document = new mshtml.HTMLDocument(this, url, html);
            busy = false;
            ocx.RaiseNavigateComplete2(this, url);
            return true;
        }
    }
}
