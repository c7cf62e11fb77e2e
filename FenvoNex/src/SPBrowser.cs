/*
 * Wraps one embedded Internet Explorer WebBrowser control so a script engine can drive it:
 * navigation, reading page text and HTML, finding elements, filling forms, screen captures,
 * downloads, crawling and HTTP authentication. Browser events flow into the UIControler singleton,
 * and NavigComplete sets a document-complete flag. The navigation methods clear that flag before
 * they start, and isBusyPrivate combines it with the control's Busy state. Pop-up closing and key
 * sending are queued by the public methods and carried out one entry per tick by a one-second
 * timer through WindowThread. Element lookups return SPBrowserObject or SPBrowserCollection
 * wrappers that get the same control, and most methods reload the doc field from the control
 * before use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SHDocVw;
using AxSHDocVw;
using mshtml;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Drawing;
using System.Reflection;

using System.Timers;


namespace FenvoNex
{
    public class SPBrowser
    {

        #region Attributes

        /// <summary>
        /// The hosted ActiveX control; element wrappers returned by the finder methods get this
        /// same reference, and plugins receive it by ref in executeSPBrowserFunction.
        /// </summary>
        public AxSHDocVw.AxWebBrowser localBrowser;
        /// <summary>
        /// The raw COM browser object obtained from GetOcx, used to subscribe to NavigateComplete2,
        /// BeforeNavigate and NavigateError.
        /// </summary>
        SHDocVw.WebBrowserClass ie_events;
        /// <summary>
        /// Last document read from the control; most methods reload it before use, while
        /// getNextSimilarObject reads it as it stands.
        /// </summary>
        mshtml.HTMLDocument doc;
        mshtml.HTMLDocumentEvents2_Event docevents;
        /// <summary>
        /// Fires every second once started; each tick takes at most one entry from each of the two
        /// queues below.
        /// </summary>
        System.Timers.Timer aPopUpTimer;
        /// <summary>
        /// Passed to Navigate2 for the COM arguments that are left out.
        /// </summary>
        Object optional = System.Reflection.Missing.Value;
        string strReference;
        /// <summary>
        /// Window titles waiting to be closed, kept in call order.
        /// </summary>
        System.Collections.Queue popUpsToKill;
        /// <summary>
        /// Entries of the form title;key built by SendKeyToWindow and split again by the timer.
        /// </summary>
        System.Collections.Queue KeysToPopUp;
      
        /// <summary>
        /// Null until defineProxy runs; read by the spider methods and authenticate.
        /// </summary>
        private WebProxy localWebProxy;
        /// <summary>
        /// Counts isBusyPrivate calls made while the document-complete flag is false; reaching 15
        /// forces the flag back to true.
        /// </summary>
        private int countDocumentComplete;
        #endregion

        /// <summary>
        /// Drives the browser control for a script. A reference that UIControler.validateString
        /// refuses is refused.
        /// </summary>
        public SPBrowser(ref AxSHDocVw.AxWebBrowser axWebBrowser, string reference)
        {
            if (!UIControler.Create().validateString(reference))
            {
                throw new ArgumentException("This browser reference is not valid.");
            }
            strReference = reference;
            localBrowser = axWebBrowser;
            // Three handlers go on the raw COM object from GetOcx; NewWindow2 goes on the Ax
            // wrapper, whose event args carry the ppDisp and cancel fields that NewWindow2 sets.
            ie_events = (SHDocVw.WebBrowserClass)localBrowser.GetOcx();
            ie_events.NavigateComplete2 += new DWebBrowserEvents2_NavigateComplete2EventHandler(NavigComplete);
            ie_events.BeforeNavigate += new DWebBrowserEvents_BeforeNavigateEventHandler(OnBeforeNavigate);
            ie_events.NavigateError += new DWebBrowserEvents2_NavigateErrorEventHandler(NavigError);
            localBrowser.NewWindow2 += new AxSHDocVw.DWebBrowserEvents2_NewWindow2EventHandler(NewWindow2);
            popUpsToKill = new System.Collections.Queue();
            KeysToPopUp = new System.Collections.Queue();
            // The timer is created stopped; KillPopUp and SendKeyToWindow start it.
            aPopUpTimer = new System.Timers.Timer(1000);
            aPopUpTimer.Elapsed += new ElapsedEventHandler(aPopUpTimer_Elapsed);
        }

        /// <summary>
        /// GetDC with a zero handle returns the device context of the whole screen, which the
        /// screen copy methods read from and then hand back through ReleaseDC.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetDC")]
        private static extern IntPtr GetDC(IntPtr hdc);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Copies a rectangle of pixels between device contexts; here it copies from the screen
        /// into a bitmap.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        private static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        /// <summary>
        /// Handled in the XScript Engine
        /// </summary>
        [BSignature("string[] getDataLine(int lineNumber)")]
        [BMethod("Get a string[] array from the data handled by the script. ", false)]
        public String[] getDataLine(int lineNumber)
        {
            // Forwards to the MacroRunner singleton; this object keeps no data lines of its own.
            return MacroRunner.Create().getDataLine(lineNumber);
        }

        #region EventsHandlers

        /// <summary>
        /// QueryStatusWB returns a set of OLECMDF bits for the print command; printing counts as
        /// available only when the ENABLED bit is set, whatever the other bits say.
        /// </summary>
        bool IsPrinterEnabled()
        {
            int i;
            i = (int)localBrowser.QueryStatusWB(OLECMDID.OLECMDID_PRINT);

            if ((i & (int)OLECMDF.OLECMDF_ENABLED) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs after a navigation completes: it stores the new document, notifies UIControler and
        /// sets the document-complete flag that goToURL, Back, Forward and RefreshPage clear, which
        /// ends the busy state reported by isBusyPrivate.
        /// </summary>
        private void NavigComplete(object sender, ref Object urlString)
        {
            doc = (mshtml.HTMLDocument)localBrowser.Document;
            docevents = (mshtml.HTMLDocumentEvents2_Event)doc;
                        
            UIControler.Create().NavigComplete();
            UIControler.Create().setBrowserDocumentComplete(true);

        }

        private void NavigError(object sender, ref Object urlString, ref object b, ref object d, ref bool bo)
        {

        }

        /// <summary>
        /// Reports the body of each form post to UIControler before the browser sends it; Cancel is
        /// never set, so the navigation always goes on.
        /// </summary>
        private void OnBeforeNavigate(string url, int flags, string targetFrame, ref object postData, string headers, ref bool Cancel)
        {
            byte[] bytes;
            string strPostedData;

            // When postData is null nothing is reported to UIControler.
            bytes = (byte[])postData;
            strPostedData = "---------------------------------------------- \n\n";

            if (bytes != null)
            {
                // An empty body skips the loop but is still reported, as the dashed header alone.
                if (bytes.Length > 0)
                {
                    // Each byte becomes one char, so the body is read as single-byte text; every
                    // '&' starts a new line so each field appears on its own line.
                    for (int i = 0; i < bytes.Length; ++i)
                    {
                        if ((char)bytes[i] == '&')
                        {
                            strPostedData += "\n";
                        }
                        else
                        {
                            strPostedData += (char)bytes[i];
                        }
                    }
                }

                // Decoding runs after the split, so an encoded %26 inside a value becomes '&'
                // without starting a new line. Example: a=1&b=x%20y gives the dashed header, a
                // blank line, then a=1 and b=x y on separate lines.
                strPostedData = System.Web.HttpUtility.UrlDecode(strPostedData);
                UIControler.Create().setBrowserPostedData(strPostedData);
            }
        }

   
       
   
        /// <summary>
        /// Each tick handles the oldest queued title, then the oldest key entry; entries are
        /// removed before acting, so each is tried once.
        /// </summary>
        private void aPopUpTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            String popUpTitle;
            String keyCode;
            // Checking Count first avoids the exception Dequeue throws on an empty queue.
            popUpTitle = popUpsToKill.Count > 0 ? (string)popUpsToKill.Dequeue() : null;

            if (popUpTitle != null)
            {
                WindowThread.Create().killPopUp(popUpTitle);
            }

            keyCode = KeysToPopUp.Count > 0 ? (string)KeysToPopUp.Dequeue() : null;

            if (keyCode != null)
            {
                String title = "";
                String strKeyCode="";
                // The entry is acted on only when splitting yields exactly two parts, so a title
                // or key that itself contains ';' is dropped without being sent. Example: Alert;x
                // gives title Alert and key x.
                string[] strTab = keyCode.Split(new Char[] { ';' });
                if (strTab.Length == 2)
                {
                    title = strTab[0];
                    strKeyCode = strTab[1];
                    WindowThread.Create().doAction(strKeyCode, title);
                }
            }
        }

        /// <summary>
        /// With pop-up killing off, every new window is handed to UIControler.addPopUp; with it on,
        /// UIControler is not told about the window.
        /// </summary>
        private void NewWindow2(object sender, AxSHDocVw.DWebBrowserEvents2_NewWindow2Event e)
        {
            if (!UIControler.Create().getIsPopUpKilled())
            {
                UIControler.Create().addPopUp(e);
            }
            else
            {
                // With killing on, a new window is refused only while the current page is still
                // loading; windows opened after the page reaches READYSTATE_COMPLETE open
                // normally.
                if (localBrowser.ReadyState != SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE)
                {
                    // A null ppDisp together with cancel set to true stops the new window from
                    // being created.
                    e.ppDisp = null;
                    e.cancel = true; 
                }
            }
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Queues the title for the timer instead of closing at once; restarting the timer puts the
        /// next tick a full second after this call, and titles queued close together are closed one
        /// per second in call order. Returns true whether or not such a window exists.
        /// </summary>
        [BMethod("Kill a Javascript pop up or an Internet Explorer pop up, using the window name. ", false)]
        [BSignature("bool KillPopUp(string strWindowTitle)")]
        public Boolean KillPopUp(String strWindowTitle)
        {
            aPopUpTimer.Stop();
            aPopUpTimer.Start();
            popUpsToKill.Enqueue(strWindowTitle);
            return true;
        }
        
        /// <summary>
        /// Same timing as KillPopUp; title and key share one queue entry joined with ';', which the
        /// timer splits apart again.
        /// </summary>
        [BSignature("bool SendKeyToWindow(string strWindowName, string strKeyCode)")]
        [BMethod("Send a key to a Javascript pop up or an Internet Explorer pop up, using the window name. ", false)]
        public Boolean SendKeyToWindow(String strWindowName, String strKeyCode)
        {
            aPopUpTimer.Stop();
            aPopUpTimer.Start();
            KeysToPopUp.Enqueue(strWindowName+";"+strKeyCode);
            return true;
        }


        /// <summary>
        /// Passes the number to UIControler without checking it and returns true.
        /// </summary>
        [BSignature("bool changeCurrentBrowser(int browserNumber)")]
        [BMethod("Change the current browser currently visible (Browser 0, 1 or 2).", false)]
        public Boolean changeCurrentBrowser(int browserNumber)
        {
            // only 3 browsers, 0, 1, 2
            UIControler.Create().forceBrowserChange(browserNumber);
            return true;
        }

        /// <summary>
        /// Collects the absolute URL of each frame element in the current page, in document order;
        /// a page without frames gives an empty array.
        /// </summary>
        [BMethod("Get the list of frames URLs if the current page contains frames.", false)]
        [BSignature("string[] getFramesURL()")]
        public String[] getFramesURL()
        {
            doc = (mshtml.HTMLDocument)localBrowser.Document;

            mshtml.IHTMLElementCollection all;
            all = doc.all;

            mshtml.HTMLFrameElementClass mshtmlFrame;
            mshtml.IHTMLDocument2 mshtmlDocument2;


            System.Collections.Queue frameCollection = new System.Collections.Queue();
            
            for (int i = 0; i < all.length; ++i)
            {
                // Elements are told apart by the runtime name of their COM wrapper class, and only
                // those whose name matches exactly are treated as frames.
                if (all.item(i, i).ToString() == "mshtml.HTMLFrameElementClass")
                {
                    mshtmlFrame = (mshtml.HTMLFrameElementClass)all.item(i, i);

                    String srcFrame = mshtmlFrame.src;
                    mshtmlDocument2 = (mshtml.IHTMLDocument2)mshtmlFrame.document;
                    String domain = mshtmlDocument2.url;
                    frameCollection.Enqueue(new Uri(new Uri(domain), srcFrame).AbsoluteUri);
                }
            }

            // The queue keeps document order, and the array is filled by draining it front to
            // back.
            int nbFrames = frameCollection.Count;
            String[] frames = new String[nbFrames];
            for (int i = 0; i < nbFrames; ++i)
                frames[i] = (String)frameCollection.Dequeue();

            return frames;
        }

        /// <summary>
        /// Captures the on-screen area of the browser control, sized like the control, and saves it
        /// as a JPEG.
        /// </summary>
        [BSignature("bool ScreenCopy(string strImagePath)")]
        [BMethod("Create a screen copy of the current browser in the file specified strImagePath. Default values are chose for the window position and size.", false)]
        public Boolean ScreenCopy(String strImagePath)
        {
            
            int[] loc = UIControler.Create().getFormLocation();
            // getFormLocation must supply at least an x and a y; anything shorter ends the method
            // with false before any device context is taken.
            if (loc.Length < 2)
            {
              
                return false;
            }

            int xPos = loc[0];
            int yPos = loc[1];
            int width = localBrowser.Width;
            int height = localBrowser.Height;

            int x = localBrowser.Location.X;
            int y = localBrowser.Location.Y;

            // Only the size of this rectangle sets the bitmap; its position is used in the BitBlt
            // source below.
            Rectangle r = new Rectangle(x, y, width, height);

            if (r.Width <= 0 || r.Height <= 0)
            {
                System.Console.WriteLine("erreur");
                return false;
            }

            // The screen device context taken here is handed back in the finally block below.
            IntPtr dc1 = GetDC(IntPtr.Zero);
            
            if (dc1.ToInt32() == 0)
            {
                System.Console.WriteLine("erreur");
               
                return false;
            }

            Graphics g1 = Graphics.FromHdc(dc1);
            // Creating the bitmap from g1 gives it the screen's resolution.
            Image MyImage = new Bitmap(r.Width, r.Height, g1);
            Graphics g2 = Graphics.FromImage(MyImage);
            IntPtr dc2 = g2.GetHdc();

            // Source point = form location + control location + fixed offsets of 16 and 153.
            // Example: form at (100, 50) and control at (0, 0) read from (116, 203) on the screen,
            // width by height pixels. The last argument is the raster operation code passed
            // through to BitBlt.
            BitBlt(dc2, 0, 0, r.Width, r.Height,
                   dc1, xPos+x + 16, yPos+y + 153, 0x00CC0020);

           
            // g2's device context is released before the save so GDI+ can work with the bitmap
            // again.
            g2.ReleaseHdc(dc2);
            try
            {
                // Saved as JPEG whatever extension strImagePath has; a save failure propagates
                // after the finally block frees the GDI objects and the screen device context.
                MyImage.Save(strImagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            finally
            {
                g2.Dispose();
                MyImage.Dispose();
                g1.Dispose();
                ReleaseDC(IntPtr.Zero, dc1);
            }

            return true;
        }

        /// <summary>
        /// Captures a caller-chosen area measured from the browser control's screen position and
        /// saves it as a JPEG.
        /// </summary>
        [BSignature("bool ScreenCopyOffset(string strImagePath, int xposition, int yposition, int width, int height)")]
        [BMethod("Create a copy of a part of the screen. xposition and yposition are the coordinates of the upper left corner; height and width are the size of the screen to copy.", false)]
        public Boolean ScreenCopyOffset(String strImagePath, int xposition, int yposition, int width, int height)
        {

            int[] loc = UIControler.Create().getFormLocation();
            if (loc.Length < 2)
            {

                return false;
            }

            int xPos = loc[0];
            int yPos = loc[1];
            int widthpage = localBrowser.Width;
            int heightpage = localBrowser.Height;

            int x = localBrowser.Location.X;
            int y = localBrowser.Location.Y;

          

            if (width <= 0 )
            {
                System.Console.WriteLine("erreur: bad width");
                return false;
            }

            if (height <= 0)
            {
                System.Console.WriteLine("erreur: bad height");
                return false;
            }

            Rectangle desktop = Screen.PrimaryScreen.Bounds;
            // Only the starting point is checked against the primary screen size; the copied area
            // may extend past it. Example: form at (100, 50), control at (0, 0) and xposition 20
            // start at x 120, allowed on any screen at least 120 pixels wide.
            if (xPos+x+xposition > desktop.Size.Width)
            {
                System.Console.WriteLine("erreur: too much x offset");
                return false;
            }

            if (yPos+y+yposition > desktop.Size.Height)
            {
                System.Console.WriteLine("erreur: too much x offset");
                return false;
            }

            IntPtr dc1 = GetDC(IntPtr.Zero);

            if (dc1.ToInt32() == 0)
            {
                System.Console.WriteLine("erreur");

                return false;
            }

            Graphics g1 = Graphics.FromHdc(dc1);
            Image MyImage = new Bitmap(width, height, g1);
            Graphics g2 = Graphics.FromImage(MyImage);
            IntPtr dc2 = g2.GetHdc();

            // Unlike ScreenCopy, no fixed offsets are added: the source is form location + control
            // location + the caller's offsets, and the size is the caller's width and height
            // rather than the control's.
            BitBlt(dc2, 0, 0, width, height,
                   dc1, xPos+x + xposition, yPos+y + yposition, 0x00CC0020);


            g2.ReleaseHdc(dc2);
            try
            {
                MyImage.Save(strImagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            finally
            {
                g2.Dispose();
                MyImage.Dispose();
                g1.Dispose();
                ReleaseDC(IntPtr.Zero, dc1);
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when no document is loaded; otherwise the body's innerText, in
        /// which the browser has already removed the markup.
        /// </summary>
        [BSignature("string getTEXT()")]
        [BMethod("Get the text of the current document, deprived from all HTML tags.", true)]
        public String getTEXT()
        {
            doc = (mshtml.HTMLDocument)localBrowser.Document;

            if (doc == null)
                return "";

            return doc.body.innerText;
        }

        
        /// <summary>
        /// Returns the body's innerHTML only, so the head and the body tag itself are not included;
        /// empty when there is no document or no body.
        /// </summary>
        [BSignature("string getHTML()")]
        [BMethod("Get the HTML text of the current document. ", true)]
        public String getHTML()
        {
            doc = (mshtml.HTMLDocument)localBrowser.Document;

            if (doc == null)
                return "";

            if (doc.body == null)
            {
                return "";
            }

            return doc.body.innerHTML;
        }

        /// <summary>
        /// Copies the body's innerHTML character by character, skipping comments but copying quoted
        /// attribute values whole. Example: &lt;a title="&lt;!--x"&gt;y&lt;!--z--&gt;w gives &lt;a
        /// title="&lt;!--x"&gt;yw, since the first marker sits inside a quoted value.
        /// </summary>
        [BMethod("Get the current page HTML without all the comments. ", true)]
        [BSignature("string getHTMLWithoutComments()")]
        public string getHTMLWithoutComments()
        {
            doc = (mshtml.HTMLDocument)localBrowser.Document;

            if (doc == null)
                return "";

            if (doc.body == null)
            {
                return "";
            }

            string html = doc.body.innerHTML;

            StringBuilder resultString = new StringBuilder();


            //
            //	parse the string, character by character
            //
            int	nLen = html.Length;
            int	index = 0;

            bool inTag = false;
            while (index < nLen)
            {

                //
                //	if we reach a comment char, roll the index ahead past the comment
                //
                if (	((index + 4) < nLen)
                    &&	(html.Substring(index, 4).Equals(@"<!--")))
                {
                    // The test above needs index + 4 below the length, so a '<!--' that ends the
                    // string exactly is copied as text. Otherwise the marker is skipped and the
                    // index jumps past the next '-->'; with no closing marker the loop ends and
                    // everything from the comment on is dropped.
                    index += 4;

                    index = html.IndexOf("-->" , index);
                    if	(index == -1)
                    {
                        break;
                    }
                    else
                        index += 3;
                    continue;
                }
                else if (html.Substring(index, 1).Equals(@"<"))
                {
                    // inTag makes quotes open attribute values that are copied whole; quotes
                    // outside a tag fall to the last branch and are copied singly.
                    inTag = true;
                    resultString.Append(@"<");
                    ++index;
                }
                else if (html.Substring(index, 1).Equals(@">"))
                {
                    inTag = false;
                    resultString.Append(@">");
                    ++index;
                }
                else if ((html.Substring(index, 1).Equals( @"""" )) && (inTag != false))
                {
                    // The quoted value is copied in one piece with both quotes, so '<!--' or '>'
                    // inside it is left as it is; an unclosed quote ends the loop and drops the
                    // rest of the text.
                    int anchor = index;
                    ++index;

                    index = html.IndexOf( @"""" , index);
                    if	( index == -1)
                    {
                        break;
                    }

                    ++index;

                    resultString.Append(html.Substring(anchor, index-anchor));
                }
                else if ((html.Substring(index, 1).Equals(@"'")) && (inTag != false))
                {
                    int anchor = index;
                    ++index;

                    index = html.IndexOf(@"'" , index);
                    if	( index == -1)
                    {
                        break;
                    }

                    ++index;

                    resultString.Append(html.Substring(anchor, index-anchor));
                }
                else
                {
                    resultString.Append(html.Substring(index, 1));
                    ++index;
                }
            }

            return resultString.ToString();
        }
       
      
        /// <summary>
        /// Read straight from the control; the doc field is not touched.
        /// </summary>
        [BSignature("string getCurrentURL()")]
        [BMethod("Get the current URL for the page the browser is actually viewing. ", true)]
        public String getCurrentURL()
        {
            return localBrowser.LocationURL;
        }

        [BMethod("Get the current name of the page the browser is actually viewing. ", true)]
        [BSignature("string getCurrentPageName()")]
        public String getCurrentPageName()
        {
            return localBrowser.LocationName;
        }

        /// <summary>
        /// Prints without showing the print dialog; returns false without printing when the print
        /// command is not enabled.
        /// </summary>
        [BSignature("bool printCurrentPage()")]
        [BMethod("Print the current page. Return false if no printer has been found. ", true)]
        public Boolean printCurrentPage()
        {
            // The same empty-string object serves as both the in and out arguments that ExecWB
            // takes by ref.
            object o = "";
            OLECMDID ID = OLECMDID.OLECMDID_PRINT;
            OLECMDEXECOPT cmdExecOpt = OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER;
            if (!IsPrinterEnabled())
            {
                return false;
            }
            localBrowser.ExecWB(ID, cmdExecOpt, ref o, ref o);
            return true;
        }

        /// <summary>
        /// Runs a function supplied by a plugin and returns its result, or null on any failure.
        /// </summary>
        [BMethod("NOT PUBLIC", false)]
        public object executeSPBrowserFunction(string strFunctionName, params object[] allparameters)
        {
            string strFullName="SPBrowser."+strFunctionName;
        
            Object retour=null;
            Plugin.IPlugin objectToExecute;

            try
            {
                // The plugin is found in two steps: SPBrowser.<name> maps to a plugin name, which
                // maps to an available plugin; a missing entry or any exception during the lookup
                // returns null.
                String strPluginLoaded = (String)Plugin.Global.Plugins.HashPluginType[strFullName];
                if (strPluginLoaded != null)
                {
                    Plugin.Types.AvailablePlugin ap = Plugin.Global.Plugins.AvailablePlugins.Find(strPluginLoaded);
                    objectToExecute = ap.Instance;
                }
                else
                {
                    return null;
                }
            }
            catch(Exception)
            {
                return null;
            }

            bool isFunctionCalled = false;
            // The plugin receives this object's control by ref before any of its functions run.
            objectToExecute.defineBrowser(ref localBrowser);

            // Every function with the matching name runs, not only the first, and the result of
            // the last one is kept; if a call throws, the method returns null at once.
            foreach (Plugin.ISPBrowserFunction spf in objectToExecute.theSPBrowserFunctions)
            {

                if (spf.FunctionName == strFunctionName)
                {
                    isFunctionCalled = true;
                    try
                    {
                        // The busy check happens once; there is no loop waiting until the browser
                        // is idle, and the call also advances isBusyPrivate's counter.
                        if (this.isBusyPrivate())
                        {
                            // Attente une demi seconde
                            System.Threading.Thread.SpinWait(30000000);
                        }
                        // The thread runs at Highest priority during the plugin call and then goes
                        // back to its earlier priority, even if doFunction throws.
                        System.Threading.ThreadPriority earlierPriority = System.Threading.Thread.CurrentThread.Priority;
                        System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
                        try
                        {
                            retour = spf.doFunction(allparameters);
                        }
                        finally
                        {
                            System.Threading.Thread.CurrentThread.Priority = earlierPriority;
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            // null comes back both when no function matched and when the matching function itself
            // returned null.
            if (isFunctionCalled)
            {
                return retour;
            }
            return null;

        }

        #endregion


        #region Forms

        /// <summary>
        /// Each element whose tag is not in the skip list below is wrapped in SPBrowserObject;
        /// editable or selectable ones, and any INPUT, get a value from setRandomValue. Returns
        /// true whatever was filled.
        /// </summary>
        [BSignature("bool fillCurrentForm()")]
        [BMethod("Fill all input elements of the current page with random values.", true)]
        public Boolean fillCurrentForm()
        {
            doc = (mshtml.HTMLDocument)localBrowser.Document;
            IHTMLElementCollection allCollection = doc.all;
            Boolean bTagToFill;

            foreach (IHTMLElement element in allCollection)
            {
                bTagToFill = false;


                // bTagToFill is true for every tag outside this list. Only those elements go on
                // to be checked and filled.
                switch (element.tagName.ToLower())
                  {
                         case "table":
                         case "tr":
                         case "td":
                         case "img":
                         case "span":
                         case "font":
                         case "br":
                         case "a":
                             break;

                         default:
                          bTagToFill = true;
                         break;

                  }
               

                if (bTagToFill)
                {
                    SPBrowserObject currentElement = new SPBrowserObject(element);
                    if (currentElement.isEditable() || currentElement.isSelectable())
                    {
                        currentElement.setRandomValue();
                       
                    }
                    else
                        if (element.tagName == "INPUT")
                        {
                            // tagName is compared in upper case here, as the browser reports HTML
                            // tag names; the switch above lowers it first.
                            currentElement.setRandomValue();
                            
                        }
                }
            }
            return true;
        }

        #endregion

        #region Browser Navigation

        /// <summary>
        /// The document-complete flag is cleared before GoBack so isBusyPrivate reports busy until
        /// NavigComplete; when the control throws, the stack trace is printed and false returned,
        /// with the flag still cleared.
        /// </summary>
        [BMethod("Ask the browser to go one step back in its history, if it is not busy.", true)]
        [BSignature("bool Back()")]
        public Boolean Back()
        {
            try
            {
                UIControler.Create().setBrowserDocumentComplete(false);
                localBrowser.GoBack();
                return true;
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("Browser exception: " + exc.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as Back, one step forward in history.
        /// </summary>
        [BMethod("Ask the browser to go one step forward in its history, if it is not busy.", true)]
        [BSignature("bool Forward()")]
        public Boolean Forward()
        {
            try
            {
                UIControler.Create().setBrowserDocumentComplete(false);
                localBrowser.GoForward();
                return true;
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("Browser exception: " + exc.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// The document-complete flag is left alone; if stopping means NavigComplete is not raised,
        /// the flag stays false until isBusyPrivate's counter forces it back to true.
        /// </summary>
        [BSignature("bool Stop()")]
        [BMethod("Force the browser to stop all actions.", false)]
        public Boolean Stop()
        {

            try
            {
                localBrowser.Stop();
                return true;

            }
            catch (Exception exc)
            {
                System.Console.WriteLine("Browser exception: " + exc.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Clears the document-complete flag like the navigation methods, then reloads the current
        /// page.
        /// </summary>
        [BMethod("Ask the browser to refresh its page, even if busy.", false)]
        [BSignature("bool RefreshPage()")]
        public Boolean RefreshPage()
        {
            try
            {
                UIControler.Create().setBrowserDocumentComplete(false);
                localBrowser.Refresh();
                return true;
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("Browser exception: " + exc.StackTrace);
                return false;
            }
        }
    
        /// <summary>
        /// Leading and trailing spaces are trimmed; any exception, including one from a null
        /// strURL, prints the stack trace and returns false.
        /// </summary>
        [BMethod("Navigate to a specific URL, if the browser is not busy.", true)]
        [BSignature("bool goToURL(string strURL)")]
        public Boolean goToURL(String strURL)
        {
            try
            {
                UIControler.Create().setBrowserDocumentComplete(false);
                // No flags are passed to Navigate2, so the page joins the history and Back returns
                // from it. The document-complete flag is cleared first so that isBusyPrivate
                // reports busy until NavigComplete sets it again.
                Object flags = 0;
                Object targetURL = strURL.Trim();
               
                object postData = null;

                
                localBrowser.Navigate2(ref targetURL, ref flags,
                    ref optional, ref postData, ref optional);
                return true;
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("Browser exception: " + exc.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Reports only the control's Busy property; isBusyPrivate also takes the document-complete
        /// flag into account.
        /// </summary>
        [BMethod("Return a boolean indicating if the browser is busy or not.", false)]
        [BSignature("bool isBusy()")]
        public Boolean isBusy()
        {
            return localBrowser.Busy;

        }

        /// <summary>
        /// Reports busy when the control is busy or the document-complete flag is false, and counts
        /// calls made while the flag is false so a missing NavigComplete cannot keep it busy
        /// forever.
        /// </summary>
        [BMethod("NOT PUBLIC", false)]
        public Boolean isBusyPrivate()
        {

            Boolean busy = localBrowser.Busy;
            Boolean isDocumentComplete = UIControler.Create().getBrowserDocumentComplete();

            if (!isDocumentComplete)
            {
                countDocumentComplete++;
            }
            
            // The count is reset only here, so it carries over between navigations and the 15
            // calls need not fall within one navigation.
            if (countDocumentComplete == 15)
            {
                countDocumentComplete = 0;
                UIControler.Create().setBrowserDocumentComplete(true);

            }
            
            
            // The result uses the flag as read at the top, so the call that forces the flag still
            // reports busy. Example: from a count of 0 after goToURL with no NavigComplete, calls
            // 1 to 15 return true and call 16 returns whatever Busy says.
            return !isDocumentComplete | busy;

        }

        /// <summary>
        /// Blocks the calling thread for one second and always returns true.
        /// </summary>
        [BMethod("Ask the current script to wait for one second.", false)]
        [BSignature(" bool wait()")]
        public Boolean wait()
        {
            System.Threading.Thread.Sleep(1000);
            return true;
        }

        #endregion

        /// <summary>
        /// Stores the flag that NewWindow2 reads and sets the control's Silent property to match,
        /// which suppresses the browser's dialog boxes while killing is on.
        /// </summary>
        [BSignature("bool KillCommercialPopUps(bool isPopUpKilled)")]
        [BMethod("Defines if agressive pop ups should be ignored are displaid by ZENMERA Browser. If isPopUpKilled is true Pop ups are killed.", false)]
        public Boolean KillCommercialPopUps(Boolean isPopUpKilled)
        {
            UIControler.Create().setPopUpKilled(isPopUpKilled);
            if (isPopUpKilled)
                localBrowser.Silent = true;
            else
                localBrowser.Silent = false;

            return true;
        }

        #region GetBrowserObjects

        /// <summary>
        /// An empty search text returns null before the document is read.
        /// </summary>
        [BMethod("Find an element in the page using its tag name and some text to find in its InnerText.If several elements are found, the first one will be retrieved.", true)]
        [BSignature("SPBrowserObject findFromText(string strTagName, string strTextToFind)")]
        public SPBrowserObject findFromText(String strTagName, String strTextToFind)
        {
            if (strTextToFind.Equals(""))
            {
                return null;
            }
            doc = (mshtml.HTMLDocument)localBrowser.Document;
            IHTMLElementCollection elementCollection = doc.getElementsByTagName(strTagName);

            foreach (IHTMLElement element in elementCollection)
            {
                if (element.innerText != null && element.innerText != "")
                {
                  

                    // Matching is a case-sensitive substring test in document order, so for nested
                    // tags such as div the outermost one containing the text is found first.
                    if (element.innerText.IndexOf(strTextToFind) != -1)
                    {
                        SPBrowserObject newObj = new SPBrowserObject(element);
                        newObj.localBrowser = localBrowser;
                        return newObj;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// sourceIndex is the element's position in document.all, so it changes when the page
        /// changes; the whole collection is walked and the first hit or null is returned.
        /// </summary>
        [BSignature("SPBrowserObject getBrowserObjectFromIndex(int objSourceIndex)")]
        [BMethod("Find an element in the page using its unique index value only.", true)]
        public SPBrowserObject getBrowserObjectFromIndex(int objSourceIndex)
        {
            doc = (mshtml.HTMLDocument)localBrowser.Document;
            IHTMLElementCollection elementCollection = doc.all;

            foreach (IHTMLElement element in elementCollection)
            {
                if (element.sourceIndex == objSourceIndex)
                {
                    SPBrowserObject newObj = new SPBrowserObject(element);
                    newObj.localBrowser = localBrowser;
                    return newObj;
                }
            }

            return null;
        }

        /// <summary>
        /// IndexOf equal to 0 makes this a case-sensitive prefix test on outerHTML; an empty
        /// strHTML matches the first element of the page.
        /// </summary>
        [BMethod("Find an element in the page which HTML whould start by the specified string.", true)]
        [BSignature("SPBrowserObject getBrowserObjectFromBeginHTML(string strHTML)")]
        public SPBrowserObject getBrowserObjectFromBeginHTML(string strHTML)
        {
            doc = (mshtml.HTMLDocument)localBrowser.Document;
            IHTMLElementCollection elementCollection = doc.all;

            foreach (IHTMLElement element in elementCollection)
            {
                string strElementHTML = element.outerHTML;

                if (strElementHTML.IndexOf(strHTML) == 0)
                {
                    SPBrowserObject newObj = new SPBrowserObject(element);
                    newObj.localBrowser = localBrowser;
                    return newObj;
                }
                
            }

            return null;
        }

        /// <summary>
        /// position counts from 1: position 1 is the first element with that tag, and 0 or a
        /// negative value returns null.
        /// </summary>
        [BMethod("Find an element in the page using its tag name and its position in the list of elements with the same tag name. ", true)]
        [BSignature("SPBrowserObject getBrowserObjectFromTagPos(string strTagName, int position)")]
        public SPBrowserObject getBrowserObjectFromTagPos(string strTagName, int position)
        {
            doc = (mshtml.HTMLDocument) localBrowser.Document;
            String docBody = doc.body.innerHTML;
            
            IHTMLElementCollection elementCollection = doc.getElementsByTagName(strTagName);
            int count = 0;
            foreach (IHTMLElement element in elementCollection)
            {
                count++;
                if (count == position)
                {
                    SPBrowserObject newObj = new SPBrowserObject(element);
                    newObj.localBrowser = localBrowser;
                    return newObj;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Returns the first element with the tag, after srcIdx in document order, that passes
        /// every condition; all conditions are tested and the first failure stops the rest.
        /// </summary>
        [BSignature("SPBrowserObject getBOFromTagCondIdx(string strTagName, string strConditions, int srcIdx)")]
        [BMethod("Find an element in the page using its tag name and a list of conditions. The element is only retrieved if its index is greater than srcIdx. Conditions are tests done on attributes plus 3 special operators, _text, _text_contains, _html_contains.", true)]
        public SPBrowserObject getBOFromTagCondIdx(String strTagName, String strConditions, int srcIdx)
        {

            // splitQuote decides how the conditions string is broken into single tests.
            String[] conditions = stringCommands.splitQuote(strConditions);
            String argument;
            String value;

            mshtml.HTMLDocument currentDoc = (mshtml.HTMLDocument)localBrowser.Document;
            IHTMLElementCollection elementCollection = currentDoc.getElementsByTagName(strTagName);
            Boolean conditionsOk = false;

            foreach (IHTMLElement element in elementCollection)
            {
                int currentSourceIndex = element.sourceIndex;

                // Passing the sourceIndex of an earlier result continues the search just after it;
                // -1 searches the whole page.
                if (currentSourceIndex > srcIdx)
                {
                    for (int i = 0; i < conditions.Length; ++i)
                    {
                        conditionsOk = true;
                        // A condition that simpleParseEqual cannot parse leaves conditionsOk true,
                        // so it is ignored rather than failing the element.
                        if (stringCommands.simpleParseEqual(conditions[i], out argument, out value))
                        {
                            if (argument == "_text")
                            {
                                Object retour = element.innerText;
                                if (retour == null) retour = "";

                                // _text needs the cleaned inner text to equal the value exactly;
                                // _text_contains below needs it only to contain the value.
                                if (stringCommands.cleanString((string)retour) != value)
                                {
                                    conditionsOk = false;
                                }
                            }
                            else
                                if (argument == "_text_contains")
                                {
                                    Object retour = element.innerText;
                                    if (retour == null) retour = "";

                                    if (stringCommands.cleanString((string)retour).IndexOf(value) == -1)
                                    {
                                        conditionsOk = false;
                                    }


                                }
                                else
                                    if (argument == "_html_contains")
                                    {
                                        Object retour = element.outerHTML;
                                        if (retour == null) retour = "";

                                        // _html_contains searches the raw outerHTML, not a cleaned
                                        // string.
                                        if (retour.ToString().IndexOf(value) == -1)
                                        {
                                            conditionsOk = false;
                                        }

                                    }
                                    else
                                    {
                                        // Any other argument names an attribute; a missing
                                        // attribute reads as an empty string, so a condition with
                                        // an empty value matches elements that lack the attribute.
                                        Object retour = element.getAttribute(argument, 0);
                                        if (retour == null) retour = "";

                                        if (retour.ToString() != value)
                                        {
                                            conditionsOk = false;
                                        }
                                    }
                        }

                        // On quitte la lecture des conditions si l'une est mauvaise
                        if (!conditionsOk) break;
                    }

                    // With no conditions the loop never runs and conditionsOk keeps its false
                    // start, so no element is returned.
                    if (conditionsOk)
                    {
                        SPBrowserObject newObj = new SPBrowserObject(element);
                        newObj.localBrowser = localBrowser;
                        return newObj;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same tests as getBOFromTagCondIdx over every element with the tag, returning the first
        /// that passes them all, or null.
        /// </summary>
        [BSignature("SPBrowserObject getBrowserObjectFromTagCond(string strTagName, string strConditions)")]
        [BMethod("Find an element in the page using its tag name and a list of conditions. Conditions are test done on attribute plus 3 special operators, _text, _text_contains, _html_contains.", true)]
        public SPBrowserObject getBrowserObjectFromTagCond(String strTagName, String strConditions)
        {
            
            String[] conditions = stringCommands.splitQuote(strConditions);
            
            doc = (mshtml.HTMLDocument)localBrowser.Document;
            String argument;
            String value;

            IHTMLElementCollection elementCollection = doc.getElementsByTagName(strTagName);
            Boolean conditionsOk = false;

            foreach (IHTMLElement element in elementCollection)
            {
                for (int i = 0; i < conditions.Length; ++i)
                {
                    conditionsOk = true;
                    if (stringCommands.simpleParseEqual(conditions[i], out argument, out value))
                    {
                        if (argument == "_text")
                        {
                            Object retour = element.innerText;
                            if (retour == null) retour = "";

                            if (stringCommands.cleanString((string)retour) != value)
                            {
                                conditionsOk = false;
                            }
                        }
                        else
                        if (argument == "_text_contains")
                        {
                            Object retour = element.innerText;
                            if (retour == null) retour = "";

                            if (stringCommands.cleanString((string)retour).IndexOf(value) == -1)
                            {
                                conditionsOk = false;
                            }


                        }
                        else
                        if (argument == "_html_contains")
                        {
                            Object retour = element.outerHTML;
                            if (retour == null) retour = "";

                            if (retour.ToString().IndexOf(value) == -1)
                            {
                                conditionsOk = false;
                            }
                            else
                            {
                                conditionsOk = true;
                            }
                        }
                        else
                        {
                            Object retour = element.getAttribute(argument, 0);
                            if (retour == null) retour = "";

                            if (retour.ToString() != value)
                            {
                                conditionsOk = false;
                            }
                        }
                    }

                    // On quitte la lecture des conditions si l'une est mauvaise
                    if (!conditionsOk) break;
                }

                if (conditionsOk)
                {
                    SPBrowserObject newObj = new SPBrowserObject(element);
                    newObj.localBrowser = localBrowser;
                    return newObj;
                }

            }

            return null;
        }

       

        /// <summary>
        /// No conditions are applied here; every element with the tag is returned, in document
        /// order.
        /// </summary>
        [BSignature("SPBrowserCollection getCollectionFromTag(string strTagName)")]
        [BMethod("Find a collection of elements in the page using a tag name and a list of conditions. Conditions are test done on attribute plus 3 special operators, _text, _text_contains, _html_contains.", true)]
        public SPBrowserCollection getCollectionFromTag(String strTagName)
        {
            System.Collections.Queue elements = new System.Collections.Queue();

            doc = (mshtml.HTMLDocument)localBrowser.Document;
            String docBody = doc.body.innerHTML;

            IHTMLElementCollection eltsCollection = doc.getElementsByTagName(strTagName);

            foreach (IHTMLElement element in eltsCollection)
            {
                elements.Enqueue(element);
            }
            if (elements.Count > 0)
            {
                int count = elements.Count;
                IHTMLElement[] eltsArray = new IHTMLElement[count];
                for (int i = 0; i < count; ++i)
                {
                    eltsArray[i] = (IHTMLElement)elements.Dequeue();
                }
                SPBrowserCollection eltsCol = new SPBrowserCollection(eltsArray, this);
                // GetCurrentMethod().Name gives getCollectionFromTag, stored on the collection
                // with the tag argument.
                eltsCol.strExtractMethod = MethodBase.GetCurrentMethod().Name;
                eltsCol.strParam1 = strTagName;
                return eltsCol;
            }
            // With no matches an empty collection from the parameterless constructor is returned,
            // not null.
            return new SPBrowserCollection();
        }
        


        /// <summary>
        /// Applies the same per-element tests as getBrowserObjectFromTagCond but keeps every
        /// passing element; with no conditions none pass and the empty collection is returned.
        /// </summary>
        [BMethod("Find a collection of elements in the page using a tag name and a list of conditions. Conditions are test done on attribute plus 3 special operators, _text, _text_contains, _html_contains.", true)]
        [BSignature("SPBrowserCollection getCollectionFromTagCond(string strTagName, string strConditions)")]
        public SPBrowserCollection getCollectionFromTagCond(String strTagName, String strConditions)
        {
            System.Collections.Queue elements = new System.Collections.Queue();

            String[] conditions = stringCommands.splitQuote(strConditions);
          
            doc = (mshtml.HTMLDocument)localBrowser.Document;
            String argument;
            String value;

            IHTMLElementCollection elementCollection = doc.getElementsByTagName(strTagName);
            Boolean conditionsOk = false;

            foreach (IHTMLElement element in elementCollection)
            {
                for (int i = 0; i < conditions.Length; ++i)
                {
                    conditionsOk = true;
                    if (stringCommands.simpleParseEqual(conditions[i], out argument, out value))
                    {
                        if (argument == "_text")
                        {
                            Object retour = element.innerText;
                            if (retour == null) retour = "";

                            if (stringCommands.cleanString((string)retour) != value)
                            {
                                conditionsOk = false;
                            }
                        }
                        else
                            if (argument == "_text_contains")
                            {
                                Object retour = element.innerText;
                                if (retour == null) retour = "";

                                if (stringCommands.cleanString((string)retour).IndexOf(value) == -1)
                                {
                                    conditionsOk = false;
                                }


                            }
                            else
                                if (argument == "_html_contains")
                                {
                                    Object retour = element.outerHTML;
                                    if (retour == null) retour = "";

                                    if (retour.ToString().IndexOf(value) == -1)
                                    {
                                        conditionsOk = false;
                                    }
                                }
                                else
                                {
                                    Object retour = element.getAttribute(argument, 0);
                                    if (retour == null) retour = "";

                                    if (retour.ToString() != value)
                                    {
                                        conditionsOk = false;
                                    }
                                }
                    }

                    // On quitte la lecture des conditions si l'une est mauvaise
                    if (!conditionsOk) break;
                }

                // An element that passes every condition joins the result.
                if (conditionsOk) elements.Enqueue(element);
            }

       
            if (elements.Count > 0)
            {
                int count = elements.Count;
                IHTMLElement[] eltsArray = new IHTMLElement[count];
                for (int i = 0; i < count; ++i)
                {
                    eltsArray[i] = (IHTMLElement)elements.Dequeue();
                }
                SPBrowserCollection eltsCol = new SPBrowserCollection(eltsArray, this);
                eltsCol.strExtractMethod = MethodBase.GetCurrentMethod().Name;
                eltsCol.strParam1 = strTagName;
                // Both the tag and the raw conditions string are stored, whereas
                // getCollectionFromTag stores only the tag.
                eltsCol.strParam2 = strConditions;

                return eltsCol;
            }
            return new SPBrowserCollection();
        }

        /// <summary>
        /// Looks for an element with the same tag whose structure index matches the reference's at
        /// some level but whose HTML differs.
        /// </summary>
        [BSignature("SPBrowserObject[] getSimilarObjects(SPBrowserObject referenceObject)")]
        [BMethod("Find all elements in the page which HTML is similar as the current object.", true)]
        public SPBrowserObject getNextSimilarObject(SPBrowserObject referenceObject)
        {


            string strTag = referenceObject.theBrowserObject.tagName;

            String strTagIndex = referenceObject.getHtmlStructure();
            String strWantedHTML = referenceObject.getHTML();
            SPBrowserObject resultObject = null;

            // The doc field is read as last stored rather than reloaded, so the search covers the
            // document from the latest navigation or lookup.
            IHTMLElementCollection eltsCollection = doc.getElementsByTagName(strTag);
            // Starts at the reference's own level and lowers it by one each pass until a result is
            // found or level 0 has been tried. Each pass scans the whole tag list without
            // stopping, so the last matching element in document order wins.
            for (int level = referenceObject.getHtmlLevel(); ((resultObject == null) & (level > -1)); level--)
            {
                strTagIndex = referenceObject.getHtmlStructIndex(level);

                foreach (IHTMLElement element in eltsCollection)
                {
                    SPBrowserObject spbElement = new SPBrowserObject(element);

                    if (spbElement.getHtmlStructIndex(level) == strTagIndex)
                    {
                        String strElementHtml = spbElement.getHTML();
                        // Comparing HTML leaves out the reference element itself and any element
                        // with identical markup.
                        if (strElementHtml != strWantedHTML)
                        {
                            resultObject = new SPBrowserObject(spbElement.theBrowserObject);
                            resultObject.localBrowser = this.localBrowser;
                        }
                    }
                }

            }

            return resultObject;


        }
        #endregion

        #region Save and Load

        /// <summary>
        /// Writes getHTML's result using Encoding.Default; append true adds to an existing file,
        /// false replaces it, and any exception while writing returns false.
        /// </summary>
        [BSignature("bool saveHTML(string strFileName, bool append)")]
        [BMethod("Save the current page HTML in the specified file strFileName. If append is false, the file is overwritten.", false)]
        public Boolean saveHTML(String strFileName, Boolean append)
        {
            String htmlText = this.getHTML();

            try
            {
                StreamWriter sw = new StreamWriter(strFileName, append, Encoding.Default);
                sw.Write(htmlText);
                sw.Flush();
                sw.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as saveHTML, writing getTEXT's text.
        /// </summary>
        [BSignature("bool saveTEXT(string strFileName, bool append)")]
        [BMethod("Save the current page inner text in the specified file strFileName. If append is false, the file is overwritten.", false)]
        public Boolean saveTEXT(String strFileName, Boolean append)
        {
            String htmlText = this.getTEXT();

            try
            {
                StreamWriter sw = new StreamWriter(strFileName, append, Encoding.Default);
                sw.Write(htmlText);
                sw.Flush();
                sw.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses a new WebClient without localWebProxy; an existing file is overwritten, and any
        /// failure, such as a bad URL or an unwritable path, returns false.
        /// </summary>
        [BMethod("Download a file at a specific URL.", false)]
        [BSignature("bool downloadFile(string strURL, string strFileToDisk)")]
        public Boolean downloadFile(String strURL, String strFileToDisk)
        {
            try
            {
                WebClient wbClient = new WebClient();
                wbClient.DownloadFile(strURL, strFileToDisk);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

     

        /// <summary>
        /// Downloads each image of the current page into strPathToSave; returns false if any
        /// attempted download failed, while images skipped for their name do not count as errors.
        /// </summary>
        [BSignature("bool DownloadAllImages(string strPathToSave)")]
        [BMethod("Save all images from the current page to a specific path.", true)]
        public Boolean DownloadAllImages(String strPathToSave)
        {

            Boolean noError = true;
            doc = (mshtml.HTMLDocument)localBrowser.Document;
            foreach (IHTMLImgElement imgElement in doc.images)
            {
                string strElementImagePath = imgElement.src;
                int iNamePos = strElementImagePath.LastIndexOf("/");
                String strFileName = "";
                if (iNamePos != -1)
                {
                    strFileName = strElementImagePath.Substring(iNamePos);
                    if (strFileName != "")
                    {
                        strFileName = strElementImagePath.Substring(iNamePos + 1);
                    }
                }
                else
                {
                    strFileName = strElementImagePath;
                }

                try
                {
                    // downloadFile catches its own errors and returns false, which clears noError.
                    // This catch sees failures from the checks and string work around it.
                    if (isPlainFileName(strFileName))
                    {
                        // Files go to strPathToSave plus a backslash plus the name; two images
                        // with the same name write the same file, the later one last.
                        if (!this.downloadFile(strElementImagePath, strPathToSave + "\\" + strFileName)) noError = false;
                    }
                }
                catch (Exception)
                {
                    noError = false;
                }
            }

            return noError;
        }

        /// <summary>
        /// Downloads every link whose extension is in the list below into strPathToSave; the result
        /// is false if any attempted download failed.
        /// </summary>
        [BMethod("Save all files from the current page to a specific path.", true)]
        [BSignature("bool DownloadAllFiles(string strPathToSave)")]
        public Boolean DownloadAllFiles(String strPathToSave)
        {
            Boolean noError = true;

            // Extensions are compared exactly, so case and any query string matter: report.pdf
            // matches, report.PDF and report.pdf?x=1 do not.
            String[] filesExtensions = new String[] { "exe", "doc", "zip", "xls", "ppt", "pdf", "ps", "mp3", "wav", "mov" };


            doc = (mshtml.HTMLDocument)localBrowser.Document;
            foreach (HTMLAnchorElementClass elt in doc.links)
            {
                // A link without an href ends the whole scan, leaving later links unexamined.
                if (elt.href == null)
                    break;

                string strFullName = elt.href;
                int iNamePos = strFullName.LastIndexOf(".");
                String strFileName = "file";
                String strFileExtension = "NO";

                if (iNamePos != -1)
                {
                    strFileExtension = strFullName.Substring(iNamePos);
                    if (strFileExtension != "")
                    {
                        strFileExtension = strFullName.Substring(iNamePos + 1);
                    }
                }

                Boolean isFileDownload = false;
                foreach (String extension in filesExtensions)
                {
                    if (extension.Equals(strFileExtension))
                    {
                        isFileDownload = true;
                    }
                }
                if (isFileDownload)
                {
                    try
                    {


                        iNamePos = strFullName.LastIndexOf("/");
                        if (strFullName.Substring(iNamePos) != "")
                        {
                            strFileName = strFullName.Substring(iNamePos + 1);

                        }
                        if (isPlainFileName(strFileName))
                        {
                            if (!downloadFile(strFullName, strPathToSave + "\\" + strFileName)) noError = false;
                        }
                    }
                    catch (Exception)
                    {
                        noError = false;
                    }
                }
            }

            return noError;
        }

        /// <summary>
        /// Rejects null, empty, '.' and '..', and any name holding characters from
        /// Path.GetInvalidFileNameChars, which include the directory separators, so a name cannot
        /// add folders to the target path.
        /// </summary>
        private static bool isPlainFileName(String strFileName)
        {
            return strFileName != null && strFileName != "" && strFileName != "." && strFileName != ".."
                && strFileName.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
        }

        #endregion

        /// <summary>
        /// Runs a WebSpider from the current URL, limited by limitOfPages and going through
        /// localWebProxy when defineProxy was called, then returns the absolute URI of every page
        /// it recorded, whether or not fetching it succeeded.
        /// </summary>
        [BMethod("Crawl all the links from the current URL. Return a string array containing all links. ", true)]
        [BSignature("string[] crawlCurrentURL(int limitOfPages)")]
        public String[] crawlCurrentURL(int limitOfPages)
        {
            String currentURL;


            currentURL = localBrowser.LocationURL;

            Spider.WebSpider spider = new Spider.WebSpider(currentURL, limitOfPages);
            spider.Execute(localWebProxy);
            System.Collections.ICollection allPages = spider.WebPages.Values;
            int count = 0;

            String[] arrayLinks = new String[allPages.Count];
            foreach (Spider.WebPageState WS in allPages)
            {
                arrayLinks[count]=WS.Uri.AbsoluteUri;
                ++count;
            }

            return arrayLinks;
        
        }

        /// <summary>
        /// Keeps pages the spider started but did not finish successfully, leaving out those whose
        /// StatusCode text is (407), the HTTP status for proxy authentication required.
        /// </summary>
        [BSignature("string[] brokenLinksCurrentURL(int limitOfPages)")]
        [BMethod("Find all broken links from the current URL. Return a string array containing all links. ", true)]
        public String[] brokenLinksCurrentURL(int limitOfPages)
        {
            String currentURL;


            currentURL = localBrowser.LocationURL;

            Spider.WebSpider spider = new Spider.WebSpider(currentURL, limitOfPages);
            spider.Execute(localWebProxy);
            System.Collections.ICollection allPages = spider.WebPages.Values;
            int count = 0;

            // The first array is sized for all pages and filled from the front; only the first
            // count entries are copied out, so the result holds no nulls.
            String[] arrayLinks = new String[allPages.Count];
            foreach (Spider.WebPageState WS in allPages)
            {
                if (WS.ProcessStarted && !WS.ProcessSuccessfull && WS.StatusCode != "(407)")
                {
                    arrayLinks[count] = WS.Uri.AbsoluteUri;
                    ++count;
                }
            }

            String[] finalLinks = new String[count];

            for (int i = 0; i < count; ++i)
            {
                finalLinks[i] = arrayLinks[i];
            }
            return finalLinks;

        }

        [BMethod("Find all external links from the current URL. Return a string array containing all links. ", true)]
        [BSignature("string[] externalLinksCurrentURL(int limitOfPages)")]
        public String[] externalLinksCurrentURL(int limitOfPages)
        {
            String currentURL;


            currentURL = localBrowser.LocationURL;

            Spider.WebSpider spider = new Spider.WebSpider(currentURL, limitOfPages);
            spider.Execute(localWebProxy);
            System.Collections.ICollection allPages = spider.WebPages.Values;
            int count = 0;

            String[] arrayLinks = new String[allPages.Count];
            foreach (Spider.WebPageState WS in allPages)
            {
                if (currentURL.IndexOf(WS.Uri.Host) == -1)
                {


                    arrayLinks[count] = WS.Uri.AbsoluteUri;
                    ++count;
                }
            }

            String[] finalLinks = new String[count];

            for (int i = 0; i < count; ++i)
            {
                finalLinks[i] = arrayLinks[i];
            }
            return finalLinks;

        }

        /// <summary>
        /// The true argument makes local addresses bypass the proxy; the proxy serves the three
        /// spider methods and authenticate, not the browser control or downloadFile. A malformed
        /// URL makes the WebProxy constructor throw; otherwise the result is true.
        /// </summary>
        [BSignature("bool defineProxy(string strProxyUrl, string username, string password)")]
        [BMethod("Define a proxy for crawler or HTTP authentication functions. Use http://url:8080.", true)]
        public Boolean defineProxy(String strProxyUrl, String username, String password)
        {
            localWebProxy = new WebProxy(strProxyUrl, true);

            localWebProxy.Credentials = new NetworkCredential(username, password);
            
            return true;
        }

        /// <summary>
        /// An empty strURL means the current URL. Credentials are sent with the first request
        /// because of PreAuthenticate; the response body replaces the body of the page shown in the
        /// control, without a navigation, and is returned.
        /// </summary>
        [BMethod("Authenticate a user on the current site with a username and password parameter. Keep the URL empty if you want to use the current URL.", true)]
        [BSignature("string authenticate(string strURL, string user, string password)")]
        public String authenticate(String strURL, String user, String password)
        {
            if (strURL == "")
            {
                strURL=localBrowser.LocationURL;
            }

            String result;
            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(strURL);
            if (localWebProxy != null)
                req.Proxy = localWebProxy;
            
            req.Credentials = new NetworkCredential(user, password);
            req.PreAuthenticate = true;
            try
            {
                System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
                StreamReader sr = new StreamReader(resp.GetResponseStream());
                result = sr.ReadToEnd();
                sr.Close();


                doc = (mshtml.HTMLDocument)localBrowser.Document;
                if (doc != null)
                {
                    doc.body.innerHTML = result;
                }
            }
            catch(Exception)
            {
                // On any exception, including one after the body was read, the fixed message is
                // returned instead of the response text.
                result = "Error while authenticating." ; 
            }

            return result;
        }
    }
}
