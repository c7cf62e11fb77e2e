/*
 * Hosts a web browser control so that, while recording, clicks on page elements go to the UI
 * controller for extraction, and hovering shows the element's HTML or text in a label.
 * NavigComplete attaches a DHTML event sink to each new document through a COM connection point,
 * and disactivate detaches it. The sink reads and changes this instance's flags (isClickActivated,
 * TimerInProgress, displayDefaultContext) and starts its click timer. After an extraction,
 * TimerInProgress stays set until isTimerElapsed clears it, so clicks in between are dropped. The
 * navigation wrappers catch exceptions, log the stack trace and return false. The lookup helpers
 * find elements by tag position or by attribute conditions, and fillCurrentForm puts random values
 * into form fields.
 */
using System;
using System.Windows.Forms;
using SHDocVw;
using AxSHDocVw;
using mshtml;
using System.Runtime.InteropServices;
using System.IO;

namespace FenvoNex
{
	/// <summary>
	/// Summary description for Browser.
	/// </summary>
	public partial class SPBrowserRecorder
	{
		/// <summary>
		/// Win32 imports for getting and releasing a window's device context and for copying a
		/// pixel block between two contexts with a raster-operation code.
		/// </summary>
		[DllImport("user32.dll")]
		static extern IntPtr GetDC(IntPtr hdc);
		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("gdi32.dll")]
		static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest,
			int nWidth, int nHeight, IntPtr hdcSrc,
			int nXSrc, int nYSrc, int dwRop);
	
		/// <summary>
		/// Every navigation and lookup member dereferences this control. disactivate sets it to
		/// null; after that the try-wrapped navigation methods return false and the other members
		/// that use it throw.
		/// </summary>
		protected AxWebBrowser localBrowser;
		private WebBrowserClass  ie_events;
		/// <summary>
		/// NavigComplete compares this with the control's current Document to decide whether the
		/// sink must be moved to a new document.
		/// </summary>
		private HTMLDocument doc;

		// write here a specific funtion name for each new event
		private class HandleWebBrowserDHTMLEvents:HTMLDocumentEvents2 
		{
			/// <summary>
			/// Holds the innerHTML of the parent of the element last hovered while recording.
			/// </summary>
			private string strMouseOverParentElement="";
			/// <summary>
			/// The recorder whose browser, flags and click timer the handlers read and change.
			/// </summary>
			private SPBrowserRecorder parentReference;

			/// <summary>
			/// NavigComplete creates one sink each time it attaches to a document.
			/// </summary>
			public HandleWebBrowserDHTMLEvents(SPBrowserRecorder caller)
			{
				parentReference = caller;
			}

			public void onactivate(IHTMLEventObj e)
			{

			}
			public void onafterupdate(IHTMLEventObj e)
			{
			}
			/// <summary>
			/// In the bool handlers, returning true leaves the browser's default handling in place;
			/// oncontextmenu is the one that can return false to cancel it.
			/// </summary>
			public bool onbeforeactivate(IHTMLEventObj e)
			{
				return true;
			}
			public bool onbeforedeactivate(IHTMLEventObj e)
			{
				return true;
			}
			public void onbeforeeditfocus(IHTMLEventObj e)
			{

			}

			public bool onbeforeupdate(IHTMLEventObj e)
			{

				return true;
			}
			public void oncellchange(IHTMLEventObj e)
			{

			}
			// for extraction from single clicks
			public bool onclick(IHTMLEventObj e)
			{
				IHTMLElement srcElement = e.srcElement;

				// Nothing is recorded unless the controller reports a recording window and click
				// handling is on. fillCurrentForm turns click handling off while it runs.
				if (UIControler.Create().getIsRecordingWindow())
				{
					if (parentReference.isClickActivated)
					{
						if (UIControler.Create().getLicence()=="eval")
						{
							// nbClicks is static, so all recorders share the count. Under the eval
							// licence, from the 16th click on, every sixth click (18, 24, 30, ...)
							// shows the message and returns without extracting.
							nbClicks++;

							if ((nbClicks>15)&&((nbClicks%6)==0))
							{
								MessageBox.Show("To disactivate this warning message, upgrade your license on www.ralteren.net. You will also benefit from 1 year email support.","maximum number of clicks reached");
								return true;
							}


						}
						// When not recording, a click only clears the label, passing true to
						// deleteLabelText.
						if (UIControler.Create().getIsRecording())
						{
				
                      
							// Clicks made while the page is still loading, or before the timer has
							// cleared TimerInProgress after the last extraction, are dropped.
							if (!parentReference.localBrowser.Busy)
							{
								if (!parentReference.TimerInProgress)
								{

									// The controller shows the extraction form for the clicked
									// element and reports whether the extraction succeeded.
									bool success = UIControler.Create().showExtractElementForm(srcElement, parentReference);
                            
									// adds to the appealing aspect fo the recording
									if (success) 
									{
										// On success, the element is marked with a
										// yellow-background font tag and a "#". The opening tag is
										// inserted before the element and the closing tag after
										// it, in two separate calls.
										srcElement.insertAdjacentHTML("beforeBegin", "<font id=font1 style=\"background-color:yellow;\">#");
										srcElement.insertAdjacentHTML("afterEnd", "</font>");
									}

									// The flag is set before the timer starts; only isTimerElapsed
									// clears it, which allows the next extraction.
									parentReference.TimerInProgress=true;
									parentReference.aClickTimer.Start();
								}
							}
						}
						else
						{
							UIControler.Create().deleteLabelText(true);
						}
					}
				}
				// The click is never cancelled, so the page's own action, such as following a
				// link, still runs.
				return true;
			}


			public bool oncontextmenu(IHTMLEventObj e)
			{
				// Until defaultContext() is called, the controller's own menu is shown, and
				// returning false cancels the browser's menu.
				if (!parentReference.displayDefaultContext)
				{
					UIControler.Create().popUpContextMenu();
					return false;
				}
				else
				{
					return true;
				}
			}
			public bool oncontrolselect(IHTMLEventObj e)
			{
				return true;
			}
			public void ondataavailable(IHTMLEventObj e)
			{

			}
			public void ondatasetchanged(IHTMLEventObj e)
			{

			}

			public void ondatasetcomplete(IHTMLEventObj e)
			{

			}

			public bool ondblclick(IHTMLEventObj e)
			{

				return true;
			}

			public void ondeactivate(IHTMLEventObj e)
			{

			}
			public bool ondragstart(IHTMLEventObj e)
			{

				return true;
			}


			public bool onerrorupdate(IHTMLEventObj e)
			{

				return true;
			}

			public void onfocusin(IHTMLEventObj e)
			{

			}

			public void onfocusout(IHTMLEventObj e)
			{

			}


			public bool onhelp(IHTMLEventObj e)
			{

				return true;
			}

			public void onkeydown(IHTMLEventObj e)
			{


			}
			public bool onkeypress(IHTMLEventObj e)
			{

				return true;
			}
			public void onkeyup(IHTMLEventObj e)
			{


			}

			public void onmousedown(IHTMLEventObj e)
			{


			}

			public void onmousemove(IHTMLEventObj e)
			{

			}

			public void onmouseout(IHTMLEventObj e)
			{
				// Leaving any element clears the label, passing false, whereas the click path
				// passes true.
				UIControler.Create().deleteLabelText(false);

				if (UIControler.Create().getIsRecording())
				{

				}
				else
				{
				}

			}
			public void onmouseover(IHTMLEventObj e)
			{

				IHTMLElement srcElement = e.srcElement;

				// While recording, the label shows outerHTML cut to its first 100 characters plus
				// "..." (a 250-character tag shows 100 characters, then "..."). Otherwise it shows
				// the element's innerText in full.
				if (UIControler.Create().getIsRecording())
				{
					// The root element has no parent, so the saved parent HTML is updated only
					// when a parent exists.
					if (srcElement.parentElement!=null)
					{
						strMouseOverParentElement =srcElement.parentElement.innerHTML;
					}

					// display current element html
					string strTransitionHTML=srcElement.outerHTML;
					if (strTransitionHTML.Length>100)
					{
						strTransitionHTML = strTransitionHTML.Substring(0,100)+"...";
					}
					UIControler.Create().setLabelText(strTransitionHTML);
				}
				else
				{
					// display current element text
					string strTransitionText =srcElement.innerText;
					UIControler.Create().setLabelText(strTransitionText);
				}

			}

			public void onmouseup(IHTMLEventObj e)
			{


			}

			public bool onmousewheel(IHTMLEventObj e)
			{
				return true;
			}

			public void onpropertychange(IHTMLEventObj e)
			{

			}
			public void onreadystatechange(IHTMLEventObj e)
			{


			}
			public void onrowenter(IHTMLEventObj e)
			{

			}
			public bool onrowexit(IHTMLEventObj e)
			{
				return true;
			}
			public void onrowsdelete(IHTMLEventObj e)
			{

			}
			public void onrowsinserted(IHTMLEventObj e)
			{

			}
			public void onselectionchange(IHTMLEventObj e)
			{

			}
			public bool onselectstart(IHTMLEventObj e)
			{
				return true;
			}
			public bool onstop(IHTMLEventObj e)
			{
				return true;
			}

		}
		/// <summary>
		/// Set once NavigComplete has attached the event sink to a document.
		/// </summary>
		private bool isNavigateCompleteCalled = false;
		private System.Timers.ElapsedEventHandler elapsedTimer;
		// timer to avoid repetition of keystokes
		protected System.Timers.Timer aClickTimer;
		/// <summary>
		/// Passed by ref to Navigate2 for the arguments that are left out (target frame and
		/// headers).
		/// </summary>
		private object optional = System.Reflection.Missing.Value;
		/// <summary>
		/// Set by onclick after an extraction and cleared by isTimerElapsed. disactivate also sets
		/// it.
		/// </summary>
		protected bool TimerInProgress = false;
		private string strReference;
		/// <summary>
		/// Starts false, so the controller's context menu replaces the browser's until
		/// defaultContext() is called.
		/// </summary>
		protected bool displayDefaultContext=false;
		/// <summary>
		/// The connection point and advise cookie of the sink that is currently attached; both are
		/// needed to call Unadvise.
		/// </summary>
		private System.Runtime.InteropServices.UCOMIConnectionPoint icp;
		private int cookie;
		/// <summary>
		/// Starts false, so clicks are not handled until it is set; fillCurrentForm sets it back to
		/// true when it finishes.
		/// </summary>
		protected bool isClickActivated=false;
		/// <summary>
		/// Detaches the event sink and leaves TimerInProgress set, so later clicks are never
		/// recorded by this instance.
		/// </summary>
		public void disactivate()
		{
			// Unadvise runs only while a sink is attached, and the flag is then cleared, so a
			// second call skips it.
			if (isNavigateCompleteCalled) icp.Unadvise(cookie);
			isNavigateCompleteCalled = false;
			localBrowser=null;
			TimerInProgress=true;
		}
		public void NavigComplete(object sender, ref object urlString)
		{
			// The sink moves to each new document; a frame's navigation leaves the page's
			// document, and its sink, as they are.
			if (!isNavigateCompleteCalled || doc != localBrowser.Document)
			{
				// The old sink is removed before the new one is advised, so at most one sink is
				// attached per recorder.
				if (isNavigateCompleteCalled) icp.Unadvise(cookie);
				// The document must be an HTML document that is a connection-point container, or
				// this cast throws. The HTMLDocumentEvents2 point is found by that interface's
				// GUID.
				UCOMIConnectionPointContainer icpc = (UCOMIConnectionPointContainer)localBrowser.Document;
				
				Guid ge = typeof(HTMLDocumentEvents2).GUID;

				icpc.FindConnectionPoint(ref ge, out icp);
				// Advise returns the cookie that disactivate and the next re-attach pass to
				// Unadvise.
				icp.Advise(new HandleWebBrowserDHTMLEvents(this), out cookie);
				isNavigateCompleteCalled = true;
			
				// gets the current loaded HTML document
				doc = (HTMLDocument)localBrowser.Document;
                      
				// The controller is told only when a sink was newly attached, not on frame
				// navigations that keep the same document.
				UIControler.Create().NavigComplete();
			}

		}
		/// <summary>
		/// Allows extraction again. System.Timers.Timer raises Elapsed on a thread-pool thread
		/// unless a SynchronizingObject is set.
		/// </summary>
		private void isTimerElapsed(object sender, System.Timers.ElapsedEventArgs arg)
		{
			TimerInProgress=false;
			aClickTimer.Stop();
		}
		public void defaultContext()
		{
			this.displayDefaultContext = true;
		}
		public void unsetDefaultContext()
		{
			this.displayDefaultContext = false;
		}
		public bool goToURL(string strURL)
		{
			try
			{
				// No Navigate2 flags, so the page joins the history and Back returns from it. The
				// URL is trimmed before use.
				object flags = 0;
				object targetURL = strURL.Trim();
				object postData = null;


				// Navigate2 takes all its arguments as ref objects. A null postData makes the
				// request without a body. The method returns true once navigation is requested,
				// not once the page has loaded.
				localBrowser.Navigate2(ref targetURL, ref flags,ref optional,ref postData,ref optional);
            
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("Browser exception: "+e.StackTrace);
				return false;
			}
		}
		/// <summary>
		/// Like Stop, Forward and Back, this returns false and prints the stack trace to the
		/// console when the control throws.
		/// </summary>
		public bool RefreshPage()
		{
			try
			{
				localBrowser.Refresh();
            
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("Browser exception: "+e.StackTrace);
				return false;
			}
		}

		public bool Stop()
		{
			try
			{
				localBrowser.Stop();
            
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("Browser exception: "+e.StackTrace);
				return false;
			}
		}

		public bool Forward()
		{
			try
			{
				localBrowser.GoForward();
            
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("Browser exception: "+e.StackTrace);
				return false;
			}


		}

		public bool Back()
		{
			try
			{
				localBrowser.GoBack();
            
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("Browser exception: "+e.StackTrace);
				return false;
			}

		}
		/// <summary>
		/// Reads Busy directly with no exception handling, unlike the navigation wrappers.
		/// </summary>
		public bool isBusy()
		{
			return localBrowser.Busy;
		}
		//
		// detects automatically all input objects in the form (before navigation to another page)
		// and gives them values.
		// 
		//
		public bool fillCurrentForm()
		{
			// Click handling is off while fields are filled and is turned back on at the end. An
			// exception inside the loop leaves it off.
			this.isClickActivated=false;

			// gets the form doc
			doc = (HTMLDocument)localBrowser.Document;
			// all lists every element in the document, nested ones included, so a container and
			// the fields inside it are each visited.
			IHTMLElementCollection thisCollection = doc.all;
			foreach (IHTMLElement ihe in thisCollection) 
			{
				bool forbiddenTags = false;
				// Tag names are compared in lower case. Table, row, cell, image, span, font, break
				// and link elements are skipped; every other element, including form, div and
				// body, reaches SPBrowserObject.
				switch (ihe.tagName.ToLower ()) 
				{
					case "table" :
						forbiddenTags = true;
						break;
					case "tr" :
						forbiddenTags = true;
						break;
					case "td" :
						forbiddenTags = true;
						break;
					case "img" :
						forbiddenTags = true;
						break;
					case "span" :
						forbiddenTags = true;
						break;
					case "font" :
						forbiddenTags = true;
						break;
					case "br" :
						forbiddenTags = true;
						break;
					case "a" :
						forbiddenTags = true;
						break;
				}
				if (!forbiddenTags) 
				{
					SPBrowserObject sp = new SPBrowserObject (ihe);
					// Editable or selectable elements get a random value. Any other element gets
					// one only if its tagName equals "INPUT" exactly, which is a case-sensitive
					// check, unlike the switch above.
					if (sp.isEditable() || sp.isSelectable())
					{
						sp.setRandomValue();
					}
					else
					{
						if (ihe.tagName=="INPUT")
						{
							sp.setRandomValue();
							
						}
					}
				}
			}
			this.isClickActivated=true;

			return true;
		}


		/* 
		 * Get the object by position, from the HTML document, in the whole page.   
		 */
		public SPBrowserObject getBrowserObjectFromTagPos(string strTagName,int position)
		{
			doc = (HTMLDocument)localBrowser.Document;
			IHTMLElementCollection collection = doc.getElementsByTagName(strTagName);
			// Positions are 1-based: 1 returns the first element with that tag. A position of 0, a
			// negative value or one past the count returns null.
			int CurrentPosition = 0;
			foreach (IHTMLElement ihe in collection) 
			{
				CurrentPosition ++;
				if (CurrentPosition==position)
				{
					return new SPBrowserObject(ihe);
				}
			}
			return null;		
		}
		/* 
		 * Get the object by conditions, from the HTML document, in the whole page.   
		 * 
		 */
		public SPBrowserObject getBrowserObjectFromTagCond(string strTagName,string strConditions)
		{
			// strConditions = cond1, cond2...
			string[] asConditions = stringCommands.splitQuote(strConditions);

			doc = (HTMLDocument)localBrowser.Document;
			string strAttribute;
			string strValue;

			IHTMLElementCollection collection = doc.getElementsByTagName(strTagName);
			// condFound starts false, so a tag with no elements returns null. Otherwise each
			// element is tested against every condition in order, and the first element that
			// passes all of them is returned.
			bool condFound = false;
			foreach (IHTMLElement ihe in collection) 
			{
				for (int i=0;i<asConditions.Length;i++)
				{
					// condFound is reset to true for each condition. A condition without "=" is
					// not parsed and counts as passed, so an empty condition string, which splits
					// into one empty condition, matches the first element with the tag.
					condFound=true;
					if (stringCommands.simpleParseEqual(asConditions[i],out strAttribute, out strValue))
					{
						// _text compares innerText, with control characters removed, for exact
						// equality. _text_contains and _html_contains test for a substring in
						// innerText or in raw innerHTML. Any other name is read as an attribute,
						// where a missing attribute compares as "".
						if (strAttribute=="_text")
						{
							object currValue = ihe.innerText;
							if (currValue==null) {currValue="";};
							string strCurrValue = stringCommands.cleanString((string)currValue);
							if (strCurrValue!=strValue)
							{
								condFound=false;
							}
						}
						else if (strAttribute=="_text_contains")
						{
							object currValue = ihe.innerText;
							if (currValue==null) {currValue="";};
							string strCurrValue = stringCommands.cleanString((string)currValue);
							if (strCurrValue.IndexOf(strValue)==-1)
							{
								condFound=false;
							}
						}
						else if (strAttribute=="_html_contains")
						{
							object currValue = ihe.innerHTML;
							if (currValue == null) {currValue="";}
							string strCurrValue = currValue.ToString();

							if (strCurrValue.IndexOf(strValue)==-1)
							{
								condFound=false;
							}
						}
						else
						{
							object currValue = ihe.getAttribute(strAttribute,0);
							if (currValue == null) {currValue="";}
							string strCurrValue = currValue.ToString();

							if (strCurrValue!=strValue)
							{
								condFound=false;
							}
						}
					}
					// The first failed condition stops testing that element.
					if (!condFound) {break;}
				}
				if (condFound)
				{
					return new SPBrowserObject(ihe);
				}
			}
			return null;
		}





		 
		/// <summary>
		/// Cancel is left untouched, so frame navigation goes ahead.
		/// </summary>
		public void FrameBeforeNavigate(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Cancel)
		{

		}

		/// <summary>
		/// Raised when the browser is about to open a popup window
		/// </summary>
		/// <param name="URL">URL being loaded</param>
		/// <param name="Flags"></param>
		/// <param name="PostData"></param>
		/// <param name="Headers"></param>
		/// <param name="Processed">true to cancel default popup window creation</param>
		public void NewWindow(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Processed )
		{
		}

		/// <summary>
		/// Raised when the browser is about to open a popup window for a frame in the page
		/// </summary>
		public void FrameNewWindow(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Processed)
		{
		}

		/// <summary>
		/// Raised when the browser has completed navigation to a new document in a frame of the page
		/// </summary>
		public void FrameNavigateComplete(string URL)
		{
		}

		 



		/// <summary>
		/// Shared by all instances and never reset here; only onclick reads and increments it, for
		/// the eval licence check.
		/// </summary>
		protected static int nbClicks = 0;

    

	

	}
}
