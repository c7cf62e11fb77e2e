/*
 * Wraps one MSHTML page element so that scripts and the recorder can read it, change it, click it,
 * fill it and find other elements from it. Element types are told apart by the runtime class name
 * of the COM object (`HTMLInputElementClass`, `HTMLSelectElementClass`) or by the tag name. Many
 * methods walk the `children` collection recursively and build a new wrapper for each child,
 * skipping children whose tag name is null or empty. When built with a recorder,
 * `getExtractString` runs each candidate lookup command through reflection on that recorder and
 * keeps only those that return an object. The finder methods mark the element they return with a
 * red border.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using mshtml;
using FenvoNex.Plugin;

using System.IO;
using System.Runtime.InteropServices;

using Microsoft.Win32;
using System.Web;

namespace FenvoNex {
	#pragma warning disable 1591

	public class SPBrowserObject {
	
		/// <summary>
		/// The wrapped element. Every method reads it without a null test first, except `getHTML`
		/// and the final fallback in `getText`.
		/// </summary>
		public IHTMLElement theBrowserObject;

		/// <summary>
		/// Set only by the recorder constructor. `getExtractString` uses it as the target of its
		/// reflective trial calls.
		/// </summary>
		SPBrowserRecorder theRefBrowserRecorder;
		/// <summary>
		/// Not assigned here. `executeSPBrowserObjectFunction` hands it by reference to the
		/// plugin's `defineBrowser`.
		/// </summary>
		public AxSHDocVw.AxWebBrowser localBrowser;

		/// <summary>
		/// True only for objects built with a recorder. It decides whether `getExtractString` tests
		/// each suggestion before keeping it.
		/// </summary>
		bool isRefBrowser;

		/*
		 * 
		 * SINGLE BROWSER OBJECT CONSTRUCTOR
		 * 
		 */ 

		public SPBrowserObject(IHTMLElement anObj)
		{
			// Without a recorder, `getExtractString` queues every suggestion it builds, untested.
			theBrowserObject = anObj;
			isRefBrowser = false;
		}

		/*
		 * 
		 * BROWSER RECORDER OBJECT CONSTRUCTOR
		 *
		 */ 

		public SPBrowserObject(IHTMLElement anObj, SPBrowserRecorder aRefBrowser)
		{
			// Child wrappers built inside methods use the one-argument constructor, so they never
			// carry this recorder.
			theBrowserObject = anObj;
			isRefBrowser = true;
			theRefBrowserRecorder = aRefBrowser;
		}

		/*
		 *	
		 *	COMMON OBJECT METHODS
		 * 
		 */ 

		/*
		 * 1. getHTML Function
		 */ 

		[BSignature("string getHTML()")]
		[BMethod("Retrieve the HTML description of a specific element in the page.", true)]
		public string getHTML()
		{
			// Returns an empty string rather than null when no element is wrapped.
			string s = "";

			if (theBrowserObject != null)
			{
				s = theBrowserObject.outerHTML;
			}

			return s;
		}

		[BMethod("Retrieve the HTML structure of the object, deprived from InnerText and attributes.", true)]
		[BSignature("string getHtmlStructure()")]
		public string getHtmlStructure()
		{
			string s;

			string tagName = "";
			// Builds a bare tag skeleton recursively. For example, a `TABLE` holding a `TBODY`
			// with two `TR` gives `<TABLE><TBODY><TR></TR><TR></TR></TBODY></TABLE>`. Attributes
			// and text are dropped.
			IHTMLElementCollection theChildren = (IHTMLElementCollection)theBrowserObject.children;

			tagName = theBrowserObject.tagName;
			s = "<" + tagName + ">";

			// A leaf closes its own tag at once.
			if (theChildren.length == 0)
			{
				s += "</" + tagName + ">";
				return s;
			}
			
			SPBrowserObject aBrowserObj;

			foreach (IHTMLElement aChildObj in theChildren) {
			
				// Children with no tag name add nothing, and neither do their subtrees.
				if (aChildObj.tagName != null && aChildObj.tagName.ToLower() != "") 
				{
					aBrowserObj = new SPBrowserObject(aChildObj);
					s += aBrowserObj.getHtmlStructure();
				}
			}

			s += "</" + tagName + ">";
			return s;
		}

		[BSignature("int getHtmlLevel()")]
		[BMethod("Get the HTML depth of the current element.", true)]
		public int getHtmlLevel()
		{
			// Depth counted from this element: a leaf is 0, an element whose child has a child is
			// 2. Only children with a tag name count, so an element whose children all lack one is
			// also 0.
			IHTMLElementCollection theChildren = (IHTMLElementCollection)theBrowserObject.children;
			SPBrowserObject aBrowserObj;

			int max = 0;

			if (theChildren.length == 0)
			{
				return 0;
			}
			
			foreach (IHTMLElement aChildObj in theChildren) {
			
				if (aChildObj.tagName != null && aChildObj.tagName.ToLower() != "") 
				{
					aBrowserObj = new SPBrowserObject(aChildObj);
					// The child's depth plus one for the step down, keeping the largest over all
					// children.
					max = Math.Max(aBrowserObj.getHtmlLevel() + 1, max);
				}
			}

			return max;
		}

		[BSignature("string getHtmlStructIndex(int level)")]
		[BMethod("Retrieve the HTML structure of the object at the depth level, deprived from InnerText and attributes.", true)]
		public string getHtmlStructIndex(int level)
		{
			string s;

			string tagName = "";
			// Same skeleton as `getHtmlStructure`, cut off `level` steps down. Level 0 gives only
			// this element's own open and close tags, and level 1 adds its children's empty tags.
			// A negative level never reaches 0 in the recursion, so the full tree is walked.
			IHTMLElementCollection theChildren = (IHTMLElementCollection)theBrowserObject.children;

			tagName = theBrowserObject.tagName;
			s = "<" + tagName + ">";

			if (theChildren.length == 0 | level == 0)
			{
				s += "</" + tagName + ">";
				return s;
			}
			
			SPBrowserObject aBrowserObj;

			foreach (IHTMLElement aChildObj in theChildren) {
			
				if (aChildObj.tagName != null && aChildObj.tagName.ToLower() != "") 
				{
					aBrowserObj = new SPBrowserObject(aChildObj);
					s += aBrowserObj.getHtmlStructIndex(level - 1);
				}
			}

			s += "</" + tagName + ">";
			return s;
		}

		/*
		 * 2. getText Function
		 */
		 
		[BSignature("string getText()")]
		[BMethod("Retrieve the InnerText of a specific element in the page", true)]
		public string getText()
		{
			string s = "";
			// The runtime COM class name selects the element kind here, not the tag name.
			string tag = theBrowserObject.GetType().ToString();

			if (tag.Equals("mshtml.HTMLInputElementClass") == true)
			{
				HTMLInputElementClass ie = (HTMLInputElementClass)theBrowserObject;
				// A non-editable input, such as a button or checkbox, falls through to `innerText`
				// below.
				if (this.isEditable() == true)
				{
					return ie.value;
				}
			}
			else if (tag.Equals("mshtml.HTMLSelectElementClass") == true)
			{
				HTMLSelectElementClass se = (HTMLSelectElementClass)theBrowserObject;
				IHTMLElementCollection theOptions = (IHTMLElementCollection) se.getElementsByTagName("option");
				// Returns the text of the first selected option. If none is selected, it falls
				// through and returns the whole select's `innerText`.
				foreach (HTMLOptionElementClass se2 in theOptions)
				{
					if (se2.selected == true)
					{
						return se2.innerText;
					}
				}
			}

			if (theBrowserObject != null)
			{
				s = theBrowserObject.innerText;
			}

			return s;
		}
		
		[BMethod("Get all the children mshtml.IHTMLElement of the current element and arrange then in a Queue Collection.", true)]
		[BSignature("Queue getChildren()")]
		public Queue getChildren()
		{
			// The queue holds the raw `IHTMLElement` children, not wrappers, in collection order.
			IHTMLElementCollection theChildren = (IHTMLElementCollection)theBrowserObject.children;
			Queue aList = new Queue();
			foreach (IHTMLElement aChildObj in theChildren) {
			
				if (aChildObj.tagName != null && aChildObj.tagName.ToLower() != "") 
				{
					aList.Enqueue(aChildObj);
				}
			}
			return aList;
		}

 		[BSignature("Queue getExtractString()")]
 		[BMethod("Get suggestions of what would be the best possible C# Zenmera extraction for the current element. While recording, only the suggestions that returns a non null object are retained.", true)]
 		public Queue getExtractString()
		{
			// Builds up to three lookup commands as C# source text: by attributes, by exact text,
			// and by position. In parallel, `args` holds the same arguments for the trial call on
			// the recorder.
			Queue aQueue = new Queue();

			aQueue.Clear();
			string tagName = theBrowserObject.tagName;

			// Only these five attributes are considered, in this order, and each one that has a
			// non-empty value becomes a condition.
			string[] mainAttributes = new string[5];
			object[] args = new object[2];

			mainAttributes[0] = "name";
			mainAttributes[1] = "type";
			mainAttributes[2] = "src";
			mainAttributes[3] = "href";
			mainAttributes[4] = "id";

			object theText = theBrowserObject.innerText;

			// Example: an `INPUT` with name `q` and type `text` gives
			// `browser.getBrowserObjectFromTagCond("INPUT",@"name=""q"",type=""text""");` with
			// `args[1]` = `name=q,type=text`.
			string sCmdRecord = "browser.getBrowserObjectFromTagCond(\"" + tagName + "\"";
			args[0] = tagName;

			string conds = "";
			bool first = true;
			for (int i = 0;i < 5; i++)
			{
				object oVal = theBrowserObject.getAttribute(mainAttributes[i], 0);
				if (oVal != null && oVal.ToString() != "")
				{
					if (first == true)
					{
						sCmdRecord += ",@\""; // if first first
					}
					conds = conds + mainAttributes[i] + "=" + oVal.ToString() + ",";
					// Quotes are doubled, the value's own too, because the condition text goes
					// inside a C# verbatim string in the generated command.
					sCmdRecord += mainAttributes[i] + "=\"\"" + oVal.ToString().Replace("\"", "\"\"") + "\"\",";
					first = false;
				}
			}

			// This drops the trailing comma when conditions were added. With none, it drops the
			// quote after the tag name instead, so the next append still yields `("INPUT");`.
			sCmdRecord = sCmdRecord.Substring(0, sCmdRecord.Length - 1);

			if (conds != "")
			{
				// With no conditions, `args[1]` stays null for the trial call.
				args[1] = conds.Substring(0, conds.Length - 1);;
			}

			sCmdRecord += "\");    ";
			
			if (isRefBrowser)
			{
				// The method is looked up by name at run time. A null result or any exception
				// counts as a failed suggestion, and the error is passed to `ErrorLog`.
				System.Type ty = theRefBrowserRecorder.GetType();
				MethodInfo maCommand = ty.GetMethod("getBrowserObjectFromTagCond");

				object oObj = null;
				try
				{
					oObj = maCommand.Invoke(theRefBrowserRecorder, args);
				}
				catch (Exception err)
				{
					ErrorLog.ErrorRoutine(false, err);
					oObj = null;
				}

				if (oObj != null)
				{
					aQueue.Enqueue(sCmdRecord);
				}
			}
			else
			{
				aQueue.Enqueue(sCmdRecord);
			}

			// The second suggestion matches on the exact inner text, quoted the same way for a
			// verbatim string.
			if (theText != null)
			{
				sCmdRecord = "browser.getBrowserObjectFromTagCond(\"" + tagName;
				args[0] = tagName;

				sCmdRecord += "\",@\"_text=\"\"" + theText.ToString().Replace("\"", "\"\"") + "\"\"\");   ";
				args[1] = "_text=" + theText.ToString();

				if (isRefBrowser)
				{
					System.Type ty = theRefBrowserRecorder.GetType();
					MethodInfo maCommand = ty.GetMethod("getBrowserObjectFromTagCond");

					object oObj = null;
					
					try
					{
						oObj = maCommand.Invoke(theRefBrowserRecorder, args);
					}
					catch (Exception err)
					{
						ErrorLog.ErrorRoutine(false, err);
						oObj = null;
					}

					if (oObj != null)
					{
						aQueue.Enqueue(sCmdRecord);
					}
				}
				else
				{
					aQueue.Enqueue(sCmdRecord);
				}

			}

			sCmdRecord = "browser.getBrowserObjectFromTagPos(\"" + tagName + "\"";
			args[0] = tagName;

			// For tag position, we need to search all the object to find the position of this one in the list
			// of objectd with the same tag...

			HTMLDocument aBrowserdoc = (HTMLDocument)theBrowserObject.document;

			// The position is 1-based among every element of this tag in the whole document, found
			// by comparing `outerHTML`. The first element with identical markup therefore wins.
			// `pos` stays 0 only when the document has no element of this tag.
			IHTMLElementCollection theObjList = (IHTMLElementCollection) aBrowserdoc.getElementsByTagName(tagName);

			int pos = 0;
			foreach (IHTMLElement theObj in theObjList)
			{
				pos++;
				if (theObj.outerHTML == theBrowserObject.outerHTML)
				{
					break;
				}
			}

			if (pos != 0)
			{
				sCmdRecord = sCmdRecord + "," + pos.ToString() + ");";
				// An `int` here, unlike the string conditions, to match
				// `getBrowserObjectFromTagPos`.
				args[1] = pos;

				if (isRefBrowser)
				{
					System.Type ty = theRefBrowserRecorder.GetType();
					MethodInfo maCommand = ty.GetMethod("getBrowserObjectFromTagPos");

					object oObj = null;
					
					try
					{
						oObj = maCommand.Invoke(theRefBrowserRecorder, args);
					}
					catch (Exception err)
					{
						ErrorLog.ErrorRoutine(false, err);
						oObj = null;
					}

					if (oObj != null)
					{
						aQueue.Enqueue(sCmdRecord);
					}
				}
				else
				{
					aQueue.Enqueue(sCmdRecord);
				}
			}

			return aQueue;
		}

		[BMethod("For all option elements in a multiple choice list, put their text description in a Queue collection.", true)]
		[BSignature("Queue getChildrenList()")]
		public Queue getChildrenList()
		{
			IHTMLElementCollection theChildren = (IHTMLElementCollection)theBrowserObject.children;
			Queue aList = new Queue();

			// Non-select elements give an empty queue. Options with empty or null text are
			// skipped.
			if (theBrowserObject.tagName.ToLower() != "select")
			{
				return aList;
			}

			foreach (IHTMLElement aChildObj in theChildren) {
			
				if (aChildObj.tagName != null && aChildObj.tagName.ToLower() != "") 
				{
					if (aChildObj.tagName.ToLower() == "option" && aChildObj.innerText != null && aChildObj.innerText != "")
					{
						aList.Enqueue(aChildObj.innerText);
					}

				}
			}
			return aList;
		}

		[BMethod("Add a border attribute to the current tag with a bordercolor red. Useful for TABLE tags.", true)]
		[BSignature("void setRedBorder()")]
		public void setRedBorder()
		{
			object borderValue = "5";
			// The last argument 0 is the MSHTML flag value for the attribute write. `border` is
			// set before `bordercolor`.
			this.theBrowserObject.setAttribute("border", borderValue, 0);
			borderValue = "red";
			this.theBrowserObject.setAttribute("bordercolor", borderValue, 0);
		}
 		
		/// <summary>
		/// Recolours the whole subtree: the body keeps its background, but all of its descendants
		/// are set to orange.
		/// </summary>
		private void setObjectOrange(IHTMLElement objSrc)
		{
			// Dont change the orange of the body element
			switch (objSrc.tagName.ToLower())
			{
				case "body":
				{
					break;
				}
				default:
				{
					objSrc.setAttribute("bgcolor", "FF6600",0);
					break;
				}
			}

			IHTMLElementCollection theChildren = (IHTMLElementCollection)objSrc.children;
			foreach (IHTMLElement aChildObj in theChildren)
			{
				setObjectOrange(aChildObj);
			}
		}
 
 		[BSignature("void setOrangeBackground()")]
 		[BMethod("Set all items in a TABLE, TR or TD with an orange background to identify them.", true)]
 		public void setOrangeBackground()
 		{
			this.setObjectOrange(this.theBrowserObject);
 		}
 		 
		/*
		 * 3. doClick Function
		 */ 
 		[BMethod("Click on the current element.", true)]
		[BSignature("bool doClick()")]
		public bool doClick()
		{
			// Clears the shared document-complete flag before clicking. Code that reads it will
			// then see false until it is set again elsewhere.
			UIControler.Create().setBrowserDocumentComplete(false);
			MethodInfo aMethod;
			// First looks for a public `click` method on the COM wrapper class by reflection. If
			// it is absent, it retries with explicit public-instance flags, then calls the
			// interface's `click` directly. The method returns true on all three paths.
			aMethod = (this.theBrowserObject.GetType()).GetMethod("click");
			if (aMethod != null)
			{
				aMethod.Invoke(this.theBrowserObject, null);
				return true;
			}
			MethodInfo aMethod2;
			aMethod2 = (this.theBrowserObject.GetType()).GetMethod("click", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod);
			if (aMethod2 != null)
			{
				aMethod2.Invoke(this.theBrowserObject, null);
				return true;
			}

			this.theBrowserObject.click();
			return true;
		}

		/*
		 * 4. doFill 
		 */ 
		[BMethod("Fill text forms with a specific string value.", true)]
		[BSignature("bool doFill(string strFillValue)")]
		public bool doFill(string strFillValue)
		{
			// Throws `InvalidCastException` if the element's runtime class is not
			// `HTMLInputElementClass`.
			HTMLInputElementClass aTextInput = (HTMLInputElementClass)this.theBrowserObject;
			aTextInput.value = strFillValue;

			return true;
		}
 
		/*
		 * 5. setSelectIndex
		 */ 
		[BMethod("In a list of options, select a specific item using its index value.", true)]
		[BSignature("bool selectIndex(int selectIndex)")]
		public bool selectIndex(int selectIndex)
		{
			// The index is 0-based in option order. An index out of range selects nothing, and
			// true is still returned.
			HTMLSelectElementClass se = (HTMLSelectElementClass)this.theBrowserObject; 
			IHTMLElementCollection theOptions = (IHTMLElementCollection) se.getElementsByTagName("option");
			int i = 0;
			foreach (HTMLOptionElementClass se2 in theOptions)
			{
				if (i == selectIndex)
				{
					se2.selected = true;
					break;
				}
				i++;
			}
			return true;
		}
 
		/*
		 * 6. doSetValue Function
		 */ 

		[BMethod("A single functions for all the page active elements. Either select an item in an option list with the correct text, or set the text of an editable box.", true)]
		[BSignature("bool setValue(string strInputValue)")]
		public bool setValue(string strInputValue)
		{
			// A null value changes nothing and still reports success. Every path returns true.
			if (strInputValue == null) 
			{
				return true;
			}

			if (this.theBrowserObject.tagName.ToLower() == "textarea")
			{
				// A textarea gets its text through `innerText`. The class-name checks below then
				// run as well.
				this.theBrowserObject.innerText = strInputValue;
			}

			string tag =this.theBrowserObject.GetType().ToString();

			if (tag.Equals("mshtml.HTMLInputElementClass") == true)
			{
				HTMLInputElementClass ie = (HTMLInputElementClass)this.theBrowserObject;
				if (this.isEditable()==true)
				{
					ie.value = strInputValue;
				}
			}
			else if (tag.Equals("mshtml.HTMLSelectElementClass") == true)
			{
				HTMLSelectElementClass se = (HTMLSelectElementClass)this.theBrowserObject;
				IHTMLElementCollection theOptions = (IHTMLElementCollection) se.getElementsByTagName("option");
				foreach (HTMLOptionElementClass se2 in theOptions)
				{
					// The option's raw text is tried first. Then it is HTML-decoded and both sides
					// go through `TrimSpaces` before comparing again. The first option that
					// matches either way is selected.
					if (se2.innerText != null) 
					{
						if (se2.innerText == strInputValue)
						{
							se2.selected = true;
							break;
						}
					
						string theDecodedText = System.Web.HttpUtility.HtmlDecode(se2.innerText);
						string trimmedOption = stringCommands.TrimSpaces(theDecodedText);
						string inputValue = stringCommands.TrimSpaces(strInputValue);

						if ( (trimmedOption).Equals(inputValue) )
						{
							se2.selected = true;
							break;
						}
					}
				}
			}
			return true;
		}
 
		/*
		 * 7. setRandomValue Function
		 */

		[BSignature("public bool setRandomValue()")]
		[BMethod("If the current browser object is an in put element (options list, combo box, input text), fill it randomly.", true)]
		public bool setRandomValue()
		{
			string tag =this.theBrowserObject.GetType().ToString();

			if (tag.Equals("mshtml.HTMLInputElementClass") == true)
			{
				HTMLInputElementClass ie = (HTMLInputElementClass)this.theBrowserObject;
				if (this.isEditable()==true)
				{
					// A fresh `Random` per call. `Next(1, 26)` gives 1 to 25, and adding 65 gives
					// char codes 66 to 90, so the string is eight letters from B to Z.
					Random randomObj = new Random();
					string str = "";
					for (int i = 0; i < 8; i++)
					{
						str = str + (char)(randomObj.Next(1, 26) + 65);
					}
					ie.value = str;
				}
				else
				{
					// Among non-editable inputs, only radio buttons are acted on, by clicking
					// them.
					object oElementType = this.theBrowserObject.getAttribute("type", 0);
					if (oElementType != null && (oElementType).ToString().ToLower() == "radio")
					{
						this.theBrowserObject.click();
					}
				}
			}
			else if (tag.Equals("mshtml.HTMLSelectElementClass") == true)
			{
				HTMLSelectElementClass se = (HTMLSelectElementClass)this.theBrowserObject; 
				IHTMLElementCollection theOptions = (IHTMLElementCollection) se.getElementsByTagName("option");

				int size = theOptions.length;

				Random randomObj = new Random();
				// Next(n) returns 0 to n-1, so any option can be chosen. With no options the index
				// is 0.
				int randomIndex = randomObj.Next(size);
			
				int i = 0;
				foreach (HTMLOptionElementClass se2 in theOptions)
				{
					if (i == randomIndex)
					{
						se2.selected = true;
						break;
					}
					i++;
				}
			}
			return true;
		}

		[BMethod("Get the unique index identifier of a specific object.", true)]
		[BSignature("int getSourceIndex()")]
		public int getSourceIndex()
		{
			// Returned as MSHTML gives it, with no wrapping or checks.
			return this.theBrowserObject.sourceIndex;
		}
		 
		/*
		 * This function is specific ot continuous page recording.
		 */
		[BSignature("bool shouldWeClick()")]
		[BMethod("Returns true if the click on the element is useful in the current page.", true)]
		public bool shouldWeClick()
		{
			// Select lists and text, password, file and hidden inputs return false. Any other
			// element returns true, and so does an input whose `type` attribute comes back null.
			string tag =this.theBrowserObject.GetType().ToString();

			if (tag.Equals("mshtml.HTMLSelectElementClass") == true)
			{
				return false;
			}

			if (tag.Equals("mshtml.HTMLInputElementClass") == true)
			{
				object oElementType = this.theBrowserObject.getAttribute("type", 0);
				if (oElementType != null)
				{
					if ((oElementType).ToString().ToLower() == "text")
					{
						return false;
					}
					if ((oElementType).ToString().ToLower() == "password")
					{
						return false;
					}
					if ((oElementType).ToString().ToLower() == "file")
					{
						return false;
					}
					if ((oElementType).ToString().ToLower() == "hidden")
					{
						return false;
					}
				}
			}
			
			return true;
		}

		[BMethod("Return a specific attribute of the object.", true)]
		[BSignature("string getAttributeValue(string strAttribute)")]
		public string getAttributeValue(string strAttribute)
		{
			// A missing attribute (null) becomes an empty string. Other values are converted with
			// `ToString`.
			object oAttributeValue = this.theBrowserObject.getAttribute(strAttribute, 0);
			if (oAttributeValue == null)
			{
				return "";
			}

			return oAttributeValue.ToString();
		}

		[BMethod("Return true if the element contains editable text.", true)]
		[BSignature("bool isEditable()")]
		public bool isEditable()
		{
			string tag = this.theBrowserObject.GetType().ToString();

			// A textarea is detected by tag name. Inputs are detected by runtime class and must
			// have type text, password or file. Everything else is false.
			string strTagValue = this.theBrowserObject.tagName;
			if (strTagValue.ToLower() == "textarea")
			{
				return true;
			}

			if (tag.Equals("mshtml.HTMLInputElementClass") == true)
			{
				object oElementType = this.theBrowserObject.getAttribute("type", 0);
				if (oElementType != null)
				{
					if ((oElementType).ToString().ToLower() == "text")
					{
						return true;
					}
					if ((oElementType).ToString().ToLower() == "password")
					{
						return true;
					}
					if ((oElementType).ToString().ToLower() == "file")
					{
						return true;
					}
				}

				return false;
			}
			else
			{
				return false;
			}
		}

		[BSignature("bool isSelectable()")]
		[BMethod("Return true if the element contains options that can be selected (e.g. a combo box ...).", true)]
		public bool isSelectable()
		{
			string tag = this.theBrowserObject.GetType().ToString();

			// True only for a select that has at least one `option` descendant.
			if (tag.Equals("mshtml.HTMLSelectElementClass"))
			{
				HTMLSelectElementClass se = (HTMLSelectElementClass)this.theBrowserObject; 
				IHTMLElementCollection theOptions = (IHTMLElementCollection) se.getElementsByTagName("option");
				if (theOptions.length > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
 
		/*
		 * 8. Function SPBrowserObject::getBrowserObjectFromTagPos(...)
		 * This function is more a recorder function then a player function...
		 */ 
		[BSignature("SPBrowserObject getBrowserObjectFromTagPos(string strTagName, int position)")]
		[BMethod("Find an element in the page using its tag name and its position in the list of elements with the same tag name.", true)]
		public SPBrowserObject getBrowserObjectFromTagPos(string strTagName, int position)
		{
			// Counts only over this element's own `all` collection, not the whole document,
			// comparing tag names without regard to case. The position is 1-based, so 0 or a
			// negative value returns null.
			IHTMLElementCollection allElements = (IHTMLElementCollection) this.theBrowserObject.all;
			int pos = 0;
			foreach (IHTMLElement aObj in allElements)
			{
				if (aObj.tagName.ToUpper() == strTagName.ToUpper())
				{
					pos++;
					if (pos == position)
					{
						SPBrowserObject foundObject = new SPBrowserObject(aObj);
						foundObject.setRedBorder();
						return foundObject;
					}
				}
			}

			return null;
		}
 
		/*
		 * 9. Function IHTMLElement::getBrowserObjectFromTagCond
		 */ 

		[BMethod("Find an element in the page using its tag name and a list of conditions. Conditions are tests done on attributes plus 3 special operators, _text, _text_contains, _html_contains.", true)]
		[BSignature("SPBrowserObject getBrowserObjectFromTagCond(string strTagName, string strConditions)")]
		public SPBrowserObject getBrowserObjectFromTagCond(string strTagName, string strConditions)
		{
			// Each condition must hold for an element to match, and the first element of the tag
			// that passes all of them is returned. With an empty condition list, the first element
			// of that tag matches. A condition that simpleParseEqual cannot split leaves
			// conditionsOk true, so it filters nothing.
			string[] acondTab = stringCommands.splitQuote(strConditions);

		
			HTMLDocument aBrowserdoc = (HTMLDocument)this.theBrowserObject.document;
			IHTMLElementCollection elementCollection = (IHTMLElementCollection) aBrowserdoc.getElementsByTagName(strTagName);
			bool conditionsOk = false;

			string attName, attValue;

			foreach (IHTMLElement aObj in elementCollection)
			{
				// conditionsOk is reset for every condition, and the loop stops at the first failed
				// one, so its value afterwards covers all conditions checked.
				for (int i = 0;i<acondTab.Length;i++)
				{
					conditionsOk = true;
					// The parse results pick the test. `_text` is exact inner text,
					// `_text_contains` and `_html_contains` are substring searches, and any other
					// name is compared exactly with the attribute's value. A null text, HTML or
					// attribute compares as an empty string.
					if (stringCommands.simpleParseEqual(acondTab[i], out attName, out attValue) == true)
					{
						if (attName == "_text")
						{
							object name = aObj.innerText;
							if (name == null)
							{
								name = "";
							}
							if (name.ToString() != attValue) 
							{
								conditionsOk = false;
							}
						}
						else if (attName == "_text_contains")
						{
							object name = aObj.innerText;
							if (name == null)
							{
								name = "";
							}
							if (name.ToString().IndexOf(attValue) == -1) 
							{
								conditionsOk = false;
							}
						}
						else if (attName == "_html_contains")
						{
							object name = aObj.innerHTML;
							if (name == null)
							{
								name = "";
							}
							if (name.ToString().IndexOf(attValue) == -1) 
							{
								conditionsOk = false;
							}
						}
						else // An HTML attribute is requested
						{
							object name = aObj.getAttribute(attName,0);
							if (name == null)
							{
								name = "";
							}
							if (name.ToString() != attValue) 
							{
								conditionsOk = false;
							}
						}
					}
					if (conditionsOk == false)
					{
						break;
					}
				}
				if (conditionsOk == true)
				{
					SPBrowserObject foundObject = new SPBrowserObject(aObj);
					foundObject.setRedBorder();
					return foundObject;
				}

			}
			return null;
		}

		[BMethod("Save the current object HTML in the specified file strFileName. If append is false, the file is overwritten.", false)]
		[BSignature("bool saveHTML(string strFileName)")]
		public bool saveHTML(string strFileName, bool append)
		{
			string strActivePageBuffer = this.getHTML();
			try
			{
				// Written with the system default encoding. Any failure in opening or writing
				// returns false.
				StreamWriter aStreamWriter = new StreamWriter(strFileName, append, System.Text.Encoding.Default);
				aStreamWriter.Write(strActivePageBuffer);
				aStreamWriter.Flush();
				aStreamWriter.Close();
			}
			catch(Exception )
			{
				return false;
			}
			
			return true;

		}
	
		[BSignature("bool saveTEXT(string strFileName, bool append)")]
		[BMethod("Save the current object inner text in the specified file strFileName. If append is false, the file is overwritten.", false)]
		public bool saveTEXT(string strFileName, bool append)
		{
			// Uses `getText`, so editable inputs save their value and selects save the selected
			// option's text.
			string strActivePageBuffer = this.getText();
			try
			{
				StreamWriter aStreamWriter = new StreamWriter(strFileName, append, System.Text.Encoding.Default);
				aStreamWriter.Write(strActivePageBuffer);
				aStreamWriter.Flush();
				aStreamWriter.Close();
			}
			catch(Exception )
			{
				return false;
			}
			
			return true;

		}

		[BMethod("NOT PUBLIC", false)]
		public object executeSPBrowserObjectFunction(string strFunctionName, IHTMLElement anObj, params object[] allparameters)
		{
			// Plugin functions are registered under the key `SPBrowserObject.` plus the function
			// name. When the key is missing or the lookup throws, the method returns null.
			string str = "SPBrowserObject."+strFunctionName;
			object ret_obj = null;

			string theplugin = "";

			IPlugin myPlugin;
			try
			{
				Plugin.Types.AvailablePlugin	theAP;
				theplugin = (string)Plugin.Global.Plugins.HashPluginType[str];
				if (theplugin != null)
				{
					theAP = Plugin.Global.Plugins.AvailablePlugins.Find(theplugin);
					myPlugin = theAP.Instance;
				}
				else
				{
					return null;
				}
			}
			catch (Exception)
			{
				return null;
			}

			// The browser is handed to the plugin before any of its functions run.
			myPlugin.defineBrowser(ref localBrowser);

			bool found = false;

			// Every function with a matching name is given the element and run. When several
			// match, the result of the last one is returned. Exceptions thrown here are not
			// caught.
			foreach (ISPBrowserObjectFunction f in myPlugin.theSPBrowserObjectFunctions) 
			{
				if (f.FunctionName == strFunctionName) 
				{
					found = true;
					f.defineObject(anObj);
					ret_obj = f.doFunction(allparameters);
				}
			}

			if (found) 
			{
				return ret_obj;
			}
			else
			{
				return null;
			}

		}

	}

	#pragma warning restore 1591
}
