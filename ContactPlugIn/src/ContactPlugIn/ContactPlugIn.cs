/*
 * Offers a host plugin system two browser functions: one returns the page elements whose whole
 * text looks like a phone number, the other those that look like an email address. The host passes
 * in its web browser through defineBrowser. theSPBrowserFunctions then builds a GETPhone and a
 * GETEmails that hold that browser, so defineBrowser must run before the functions are fetched.
 * Each function reads the browser's current document when it is called, scans every element, and
 * returns the matching inner texts as a string array.
 */
using System;
using System.Windows.Forms;

using AxSHDocVw;

using FenvoNex.Plugin;
using mshtml;
using System.Collections;
using System.Text.RegularExpressions;


namespace ContactPlugIn
{
	public class ContactPlugIn : FenvoNex.Plugin.IPlugin
	{	
		/// <summary>
		/// Set only by defineBrowser and null until the host calls it. Both functions receive
		/// whatever value it holds when theSPBrowserFunctions is read.
		/// </summary>
		private AxSHDocVw.AxWebBrowser localBrowser;

		private FirstPlugIn.PluginControl UIControl;
		private class GETPhone : FenvoNex.Plugin.ISPBrowserFunction
		{
			private AxSHDocVw.AxWebBrowser localBrowser;
			private mshtml.HTMLDocument doc;
			

			public string FunctionName
			{
				get { return "getPhoneNumbers"; }
			}

			public string FunctionSignature
			{
				get { return "string[] getPhoneNumbers()"; }
			}

			public string FunctionComment
			{
				get { return "Return all phone numbers (US, French, German, Japanese) of the current page in a string array. "; }
			}

			public object doFunction(params object[] allparameters)
			{
				// The pattern is anchored at both ends, so an element's entire inner text must
				// look like "(555) 123-4567". Text such as "Call (555) 123-4567" does not match.
				string phonePattern ="^\\(\\d{3}\\)\\s\\d{3}-\\d{4}$";
				Regex regEx = new Regex(phonePattern);

				doc = (mshtml.HTMLDocument)localBrowser.Document;
				// doc.all lists nested elements as well. A parent whose inner text is exactly the
				// same number adds a second copy to the result.
				IHTMLElementCollection allHTMLelements = doc.all;

				Queue myQ = new Queue();
		
				foreach (IHTMLElement el in allHTMLelements)
				{
				
					if (el.innerText != null && el.innerText != "" && regEx.IsMatch(el.innerText) && el.innerText != "")
					{
						myQ.Enqueue(el.innerText);
					}
				}
				// The queue keeps document order. Draining it into an array sized by Count gives
				// an empty array when nothing matched.
				string[] returnString = new String[myQ.Count];
				for (int i = 0; i < returnString.Length; i++)
				{
					returnString[i] = (string)myQ.Dequeue();
				}
				return returnString;

			}
			
			public GETPhone(AxSHDocVw.AxWebBrowser axWebBrowser1)
			{
				localBrowser = axWebBrowser1;
			}
		}


		private class GETEmails : FenvoNex.Plugin.ISPBrowserFunction
		{
			private AxSHDocVw.AxWebBrowser localBrowser;
			private mshtml.HTMLDocument doc;

			public string FunctionName
			{
				get { return "getEmails"; }
			}

			public string FunctionSignature
			{
				get { return "string[] getEmails()"; }
			}

			public string FunctionComment
			{
				get { return "Return all emails of the current page in a string array. "; }
			}

			public object doFunction(params object[] allparameters)
			{
				// Accepts letters, digits, underscore, hyphen and dot before the @. After it comes
				// either a bracketed three-part numeric prefix or dotted labels, then a 2–4 letter
				// or 1–3 digit ending. The whole inner text must match.
				string emailPattern = "^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";
				Regex regEx = new Regex(emailPattern);

				doc = (mshtml.HTMLDocument)localBrowser.Document;
				IHTMLElementCollection allHTMLelements = doc.all;

				Queue myQ = new Queue();
		
				foreach (IHTMLElement el in allHTMLelements)
				{
				
					if (el.innerText != null && el.innerText != "" && regEx.IsMatch(el.innerText) && el.innerText != "")
					{
						myQ.Enqueue(el.innerText);
					}
				}
				string[] returnString = new String[myQ.Count];
				for (int i = 0; i < returnString.Length; i++)
				{
					returnString[i] = (string)myQ.Dequeue();
				}
				return returnString;

			}

			public GETEmails(AxSHDocVw.AxWebBrowser axWebBrowser1)
			{
				localBrowser = axWebBrowser1;
			}
		}



		public string Author
		{
			get { return "Ralteren"; }
		}

		public string Name
		{
			get { return "Phone explorer"; }
		}
		
		public string Version
		{
			get { return "1.0"; }
		}

		public bool isControl
		{
			get { return true; }
		}

		public System.Windows.Forms.UserControl MainInterface
		{
			get { return UIControl; }
		}

		public string Description
		{
			get { return "This plug in the current page all elements that look like a phone number. "; }
		}

		public FenvoNex.Plugin.ISPBrowserFunction[] theSPBrowserFunctions
		{
			get
			{
				FenvoNex.Plugin.ISPBrowserFunction[] theFunctions = new FenvoNex.Plugin.ISPBrowserFunction[2];
				// Each read of this property creates new function objects bound to the browser
				// stored at that moment.
				theFunctions[0] = new GETPhone(this.localBrowser);

				theFunctions[1] = new GETEmails(this.localBrowser);
				return theFunctions;
			}
		}

		public FenvoNex.Plugin.ISPBrowserObjectFunction[] theSPBrowserObjectFunctions
		{
			// Returning null reports that the plugin has no object functions.
			get { return null; }
		}

		public FenvoNex.Plugin.ISPBrowserCollectionFunction[] theSPBrowserCollectionFunctions
		{
			get { return null; }
		}


		public void Dispose()
		{
		}

		public void Initialize()
		{
		}

		public void defineBrowser(ref AxSHDocVw.AxWebBrowser axWebBrowser1)
		{
			localBrowser = axWebBrowser1;
		}

		public ContactPlugIn()
		{
			// The user control is created once here and returned by every read of MainInterface.
			UIControl = new FirstPlugIn.PluginControl();
		}
	}
}
