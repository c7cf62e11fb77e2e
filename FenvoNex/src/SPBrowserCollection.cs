/*
 * Walks an array of page elements one at a time and keeps a snapshot of the page they came from.
 * The constructor records that page's HTML, inner text and URL. Before each step, moveNext
 * compares the browser's current page with the snapshot and calls Back until one of the three
 * matches. If it had to go back, it refetches the array through reloadCollection, then advances
 * the cursor and wraps the new element in the SPBrowserObject held in curSPO. Nearly every public
 * method forwards to curSPO, so they depend on an earlier successful moveNext.
 * executeSPBrowserCollectionFunction dispatches a named function to a plugin, handing it the
 * browser and an element array.
 */
using System;
using System.Collections;
using System.Threading;
using mshtml;
using SHDocVw;
using BMethodAttribute = FenvoNex.BMethod;

namespace FenvoNex
{
	public class SPBrowserCollection
	{
		/// <summary>
		/// Public array the cursor walks; reloadCollection can replace it with a new array, so a
		/// reference taken earlier may still point to the old one.
		/// </summary>
		public IHTMLElement[] theBrowserObjects;
		/// <summary>
		/// Wrapper for the element at currentPosition; it is null until moveNext first returns
		/// true, so the forwarding methods below throw a NullReferenceException if called before
		/// that.
		/// </summary>
		SPBrowserObject curSPO;
		/// <summary>
		/// Index of the current element, where -1 means before the first element of a non-empty
		/// array.
		/// </summary>
		int currentPosition;
		IHTMLElement currentElement;
		SPBrowser localBrowser;
		/// <summary>
		/// Page snapshot that moveNext matches against, testing HTML first, then inner text, then
		/// URL.
		/// </summary>
		string strOriginalPage;
		string strOriginalInnerText;
		string strOriginalUrl;

		/// <summary>
		/// Extractor name and arguments read only by reloadCollection when it rebuilds
		/// theBrowserObjects; strParam3 is not read there.
		/// </summary>
		public string strExtractMethod="";
		public string strParam1="";
		public string strParam2="";
		public string strParam3="";

		/// <summary>
		/// No browser and an empty array, so moveNext returns false at once.
		/// </summary>
		public SPBrowserCollection()
		{
			theBrowserObjects = new IHTMLElement[0];
			curSPO = null;
			currentPosition = 0;
			strOriginalPage="";
		}	

		public SPBrowserCollection(IHTMLElement[] objCol, SPBrowser aSPBrowser)
		{
			localBrowser = aSPBrowser;
			// When the browser shows no HTML, no snapshot is taken and the three original fields
			// stay unset.
			if (localBrowser.getHTML()=="")
			{
				theBrowserObjects = new IHTMLElement[0];
				curSPO = null;
				currentPosition = 0;
			}
			else
			{
				strOriginalPage = localBrowser.getHTML();
				strOriginalInnerText = localBrowser.getTEXT();
				strOriginalUrl = localBrowser.getCurrentURL();
			}
			// The array is always rebuilt from objCol here, whichever branch ran above.
			theBrowserObjects = new IHTMLElement[objCol.Length];
			for(int i=0; i<objCol.Length; i++)
			{
				theBrowserObjects[i] = objCol[i];
				// Set on every pass but only matters once; with an empty objCol the loop never
				// runs and currentPosition stays 0, which is harmless because moveNext rejects an
				// empty array first.
				currentPosition = -1;
			}
		}


		/// <summary>
		/// This only refetches when strExtractMethod names one of the two known extractors; for any
		/// other value theBrowserObjects stays as it was. The new array can differ in length from
		/// the old one, but currentPosition is kept, so moveNext checks it again before stepping.
		/// </summary>
		private void reloadCollection()
		{
			switch (strExtractMethod)
			{
				case "getCollectionFromTag":
					theBrowserObjects = localBrowser.getCollectionFromTag(strParam1).theBrowserObjects;
					break;
				case "getCollectionFromTagCond":
					theBrowserObjects = localBrowser.getCollectionFromTagCond(strParam1,strParam2).theBrowserObjects;
					break;
			}

		}

		[BMethodAttribute("Go to the next element in the collection. If the browser is on another page, goes back to the page containing the element.",true)]
		[BSignature("bool moveNext()")]
		public bool moveNext()
		{
			if (theBrowserObjects.Length==0)
			{
				return false;
			}
			// The position starts before the first element and moveNext increments before it reads.
			// The last valid index is Length-1, so the position must be at most Length-2 before
			// stepping. For example, with 3 elements moveNext succeeds while the position is -1, 0
			// or 1 and returns false at 2.
			if ( (this.currentPosition>(theBrowserObjects.Length-2)))
			{
				return false;
			}

			// bFirstTry stays true only while the first page checked is accepted, and that is the
			// one case where reloadCollection is skipped.
			bool bResult = false;
			bool bFirstTry = true;
			// Each pass either accepts the current page as the original or calls Back and waits.
			// When Back can go no further, no page in the history matched and moveNext fails.
			while (!bResult)
			{
				// An empty page is treated as not matching, so the browser is sent back without
				// any comparison.
				if (localBrowser.getHTML()=="")
				{
					// Previously, we were not on an HTML page
					bResult = false;
					bFirstTry= false;

					if (!localBrowser.Back()) return false;
						
					// Polls every 200 ms with no time limit until navigation settles, so the next
					// pass compares a loaded page.
					while (localBrowser.isBusy())
						{
							System.Threading.Thread.Sleep(200);
						}
				}
				else
				{
					string newHTMLBody = localBrowser.getHTML();
					// Inner text and then URL are only checked when this exact HTML comparison
					// fails.
					if (newHTMLBody.Equals(strOriginalPage))
					{
						bResult=true;
						// The collection is refetched only after Back was called, because the
						// elements from the earlier visit may not belong to the page now shown.
						if (!bFirstTry)
						{
							reloadCollection();
						}
					}
					else
					{
						string newHTMLInnertext = localBrowser.getTEXT();
						bool bNewInnerTextNotNull = false;
						// A null inner text skips straight to the URL test.
						if (newHTMLInnertext != null)
						{
							if (newHTMLInnertext.Equals(strOriginalInnerText))
							{
								bResult=true;
								if (!bFirstTry)
								{
									reloadCollection();
								}
							}
							else
								bNewInnerTextNotNull = true;
						}
						else
							bNewInnerTextNotNull = true;

						if (bNewInnerTextNotNull)
						{
							string NewUrl = localBrowser.getCurrentURL();
							if (NewUrl.Equals(strOriginalUrl))
							{
								bResult=true;
								if (!bFirstTry)
								{
									reloadCollection();
								}
							}
							else
							{
								// No snapshot field matched, so the browser steps back one page
								// and the next pass tests again.
								bResult = false;
								bFirstTry= false;

								// Back returning false ends the search with the cursor unchanged.
								if (!localBrowser.Back()) return false;
						
								while (localBrowser.isBusy())
									{
										System.Threading.Thread.Sleep(200);
									}
							}
						}
					}
				}
			}

			// A page reloaded after Back may hold fewer elements than before.
			if (currentPosition > theBrowserObjects.Length - 2) return false;

			// The first successful call lands on index 0.
			currentPosition++;

			currentElement = theBrowserObjects[currentPosition];

			// A fresh wrapper is built on every step, so any state held by the previous
			// SPBrowserObject does not carry over.
			curSPO = new SPBrowserObject(currentElement);

			return true;
		}

		/// <summary>
		/// Like every method down to saveTEXT, this forwards to curSPO and acts on the element
		/// chosen by the last successful moveNext.
		/// </summary>
		[BMethodAttribute("Retrieve the HTML description of a specific element in the page.",true)]
		[BSignature("string getHTML()")]
		public string getHTML()
		{
			return curSPO.getHTML();
		}

		[BMethodAttribute("Retrieve the HTML structure of the object, deprived from InnerText and attributes.",true)]
		[BSignature("string getHtmlStructure()")]
		public string getHtmlStructure()
		{
			return curSPO.getHtmlStructure();
		}

		[BMethodAttribute("Get the HTML depth of the current element.",true)]
		[BSignature("int getHtmlLevel()")]
		public int getHtmlLevel()
		{
			return curSPO.getHtmlLevel();
		}

		[BMethodAttribute("Retrieve the HTML structure of the object at the depth level, deprived from InnerText and attributes.",true)]
		[BSignature("string getHtmlStructIndex(int level)")]
		public string getHtmlStructIndex(int level)
		{
			return curSPO.getHtmlStructIndex(level);
		}

		[BMethodAttribute("Retrieve the InnerText of a specific element in the page",true)]
		[BSignature("string getText()")]
		public string getText()
		{
			return curSPO.getText();
		}

		[BMethodAttribute("Get all the children mshtml.IHTMLElement of the current element and arrange then in a Queue Collection.", true)]
		[BSignature("Queue getChildren()")]
		public Queue getChildren()
		{
			return curSPO.getChildren();
		}

		[BMethodAttribute("Get suggestions of what would be the best possible C# Zenmera extraction for the current element. While recording, only the suggestions that returns a non null object are retained.", true)]
		[BSignature("Queue getExtractString()")]
		public Queue getExtractString()
		{
			return curSPO.getExtractString();
		}

		[BMethodAttribute("For all option elements in a multiple choice list, put their text description in a Queue collection.",true)]
		[BSignature("Queue getChildrenList()")]
		public Queue getChildrenList()
		{
			return curSPO.getChildrenList();
		}

		[BMethodAttribute("Add a border attribute to the current tag with a bordercolor red. Useful for TABLE tags.",true)]
		[BSignature("void setRedBorder()")]
		public void setRedBorder()
		{
			curSPO.setRedBorder();
		}

		[BMethodAttribute("Set all items in a TABLE, TR or TD with an orange background to identify them.",true)]
		[BSignature("void setOrangeBackground()")]
		public void setOrangeBackground()
		{
			curSPO.setOrangeBackground();
		}

		[BMethodAttribute("Click on the current element.",true)]
		[BSignature("bool doClick()")]
		public bool doClick()
		{
			return curSPO.doClick();
		}

		[BMethodAttribute("Fill text forms with a specific string value.",true)]
		[BSignature("bool doFill(string strFillValue)")]
		public bool doFill(string strFillValue)
		{
			return curSPO.doFill(strFillValue);
		}

		[BMethodAttribute("In a list of options, select a specific item using its index value.",true)]
		[BSignature("bool selectIndex(int selectIndex)")]
		public bool selectIndex(int selectIndex)
		{
			return curSPO.selectIndex(selectIndex);
		}
		
		[BMethodAttribute("A single functions for all the page active elements. Either select an item in an option list with the correct text, or set the text of an editable box.",true)]
		[BSignature("bool setValue(string strInputValue)")]
		public bool setValue(string strInputValue)
		{
			return curSPO.setValue(strInputValue);
		}


		[BMethodAttribute("If the current browser object is an in put element (options list, combo box, input text), fill it randomly.", true)]
		[BSignature("public bool setRandomValue()")]
		public bool setRandomValue()
		{
			return curSPO.setRandomValue();
		}

		[BMethodAttribute("Get the unique index identifier of a specific object.",true)]
		[BSignature("int getSourceIndex()")]
		public int getSourceIndex()
		{
			return curSPO.getSourceIndex();
		}

		[BMethodAttribute("Returns true if the click on the element is useful in the current page.",true)]
		[BSignature("bool shouldWeClick()")]
		public bool shouldWeClick()
		{

			return curSPO.shouldWeClick();
		}

		[BMethodAttribute("Return a specific attribute of the object.",true)]
		[BSignature("string getAttributeValue(string strAttribute)")]
		public string getAttributeValue(string strAttribute)
		{
			return curSPO.getAttributeValue(strAttribute);
		}

		[BMethodAttribute("Return true if the element contains editable text.",true)]
		[BSignature("bool isEditable()")]
		public bool isEditable()
		{
			return curSPO.isEditable();
		}

		[BMethodAttribute("Return true if the element contains options that can be selected (e.g. a combo box ...).", true)]
		[BSignature("bool isSelectable()")]
		public bool isSelectable()
		{
			return curSPO.isSelectable();
		}

		/// <summary>
		/// Even these lookups go through curSPO, so they also need an earlier successful moveNext.
		/// </summary>
		[BMethodAttribute("Find an element in the page using its tag name and its position in the list of elements with the same tag name.", true)]
		[BSignature("SPBrowserObject getBrowserObjectFromTagPos(string strTagName, int position)")]
		public SPBrowserObject getBrowserObjectFromTagPos(string strTagName, int position)
		{
			return curSPO.getBrowserObjectFromTagPos(strTagName, position);
		}

		[BMethodAttribute("Find an element in the page using its tag name and a list of conditions. Conditions are tests done on attributes plus 3 special operators, _text, _text_contains, _html_contains.",true)]
		[BSignature("SPBrowserObject getBrowserObjectFromTagCond(string strTagName, string strConditions)")]
		public SPBrowserObject getBrowserObjectFromTagCond(string strTagName, string strConditions)
		{
			return curSPO.getBrowserObjectFromTagCond(strTagName, strConditions);
		}

		[BMethodAttribute("Save the current object HTML in the specified file strFileName. If append is false, the file is overwritten.", false)]
		[BSignature("bool saveHTML(string strFileName)")]
		public bool saveHTML(string strFileName, bool append)
		{
			return curSPO.saveHTML(strFileName, append);
		}

		[BMethodAttribute("Save the current object inner text in the specified file strFileName. If append is false, the file is overwritten.", false)]
		[BSignature("bool saveTEXT(string strFileName, bool append)")]
		public bool saveTEXT(string strFileName, bool append)
		{
			return curSPO.saveTEXT(strFileName, append);
		}


		/// <summary>
		/// Simple function to execute a plugin method
		/// </summary>
		[BMethodAttribute("NOT PUBLIC", false)]
		public object executeSPBrowserCollectionFunction(string strFunctionName, mshtml.IHTMLElement[] objCol, params object[] allparameters)
		{
			// For example, strFunctionName "findRows" is looked up under the key
			// "SPBrowser.findRows".
			string strFullFunctionName = "SPBrowser." + strFunctionName;

			object objResult = null;

			FenvoNex.Plugin.IPlugin tmpPlugin;
			FenvoNex.Plugin.Types.AvailablePlugin fromHash;

			string strPluginName="";
			try
			{
				// Any exception thrown during the lookup, such as a failed cast of the hash entry,
				// is caught and yields null.
				strPluginName = (string) FenvoNex.Plugin.Global.Plugins.HashPluginType[strFullFunctionName];

				if (strPluginName!=null)
				{
					fromHash =
						FenvoNex.Plugin.Global.Plugins.AvailablePlugins.Find(strPluginName);
					tmpPlugin=fromHash.Instance;
				}
				else // The function is not available for this assembly, but who know, it could be used in a subpage, in a later release ...
					return null;
			}
			catch (Exception)
			{
				return null;
			}

			// The plugin receives the inner browser by reference before any of its functions run.
			tmpPlugin.defineBrowser(ref this.localBrowser.localBrowser);

			bool bIsFound = false;

			// The loop does not stop at the first match: if several functions share the name, each
			// one runs on objCol and the result of the last is returned.
			foreach (FenvoNex.Plugin.ISPBrowserCollectionFunction spbCollection in tmpPlugin.theSPBrowserCollectionFunctions)
			{
				if (spbCollection.FunctionName == strFunctionName)
				{
					bIsFound=true;

					spbCollection.defineObject(objCol);
					objResult= spbCollection.doFunction(allparameters);
				}
			}

			// With no matching name the result is null, the same as for an unknown plugin or a
			// function that returns null, so callers cannot tell these cases apart.
			if (bIsFound)
				return objResult;
			else
				return null;
		}

	}
}
