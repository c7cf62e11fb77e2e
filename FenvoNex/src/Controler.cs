/*
 * Routes calls between the script compiler, debugger, recorder and runner windows through one
 * shared controller that itself implements all four interfaces. Each register method wraps a
 * participant's methods in private delegates. Most go into static queues, so every registered
 * participant is called, in registration order, when the matching interface method runs.
 * hasRegisterPopUps, getFormLocation, getIsRecording and showExtractElementForm keep only the last
 * registration and return its answer. Create must run before any register or broadcast call,
 * because the queues and tables are built only there, and the class also holds shared debugger
 * state: current line, lock flag, error queues and debug variables turned into display strings.
 */
using System.Collections;
using mshtml;

namespace FenvoNex
{
	public interface IScriptCompiler
	{
        void setCompileProgress(int rate);
    }
	
	public interface IScriptDebugger
	{
		void setScriptLine(int linePos);
		void setScriptLineError(int linePos, string strException);
        void setBrowserPostedData(string strNewData);
	}
	
	public interface IScriptRecorder
	{
		bool getIsRecording();
		void popUpContextMenu();
		void setLabelText(string strLabel);
		void deleteLabelText(bool isClicked);
        bool showExtractElementForm(mshtml.IHTMLElement objSrc, SPBrowserRecorder aBRecorder);
    }
	
	public interface IScriptRunner
	{
        bool hasRegisterPopUps(string strBrowserDesc);
		void setEndScript();
		void addPopUp(AxSHDocVw.DWebBrowserEvents2_NewWindow2Event e);
        void forceBrowserChange(int browserNumber);
        void NavigComplete();
		int[] getFormLocation();

    }

    public class UIControler: IScriptCompiler, IScriptDebugger, IScriptRecorder, IScriptRunner
	{
		private delegate void DL_NavigComplete();
		private delegate void DL_addPopUp(AxSHDocVw.DWebBrowserEvents2_NewWindow2Event e);
        private delegate void DL_deleteLabelText(bool isClicked);
        private delegate void DL_forceBrowserChange(int browserNumber);
        private delegate int[] DL_getFormLocation();
        private delegate bool DL_getIsRecording();
        private delegate void DL_openContextMenu();
        private delegate bool DL_registerPopUps(string strBrowserOrigin);
        private delegate void DL_setBrowserPostedData(string strNewData);
        private delegate void DL_setCompileProgress(int rate);
        private delegate void DL_setEndScript();
        private delegate void DL_setLabelText(string strLabel);
		private delegate void DL_setScriptLine(int linePos);
		private delegate void DL_setScriptLineError(int linePos, string strException);
        private delegate bool DL_showExtractElementForm(mshtml.IHTMLElement objSrc, SPBrowserRecorder aBRecorder);

        /// <summary>
        /// Built by the first Create call and returned by every later one; the public constructor
        /// makes an instance without building the static queues and tables.
        /// </summary>
        private static UIControler aSingleton;

		private static Queue macroErrors;
		private static Queue scriptErrors;

		private static int browserNumber = 0;
		private static int currentLine;

		private static bool debugMode;
		private static bool isLocked;
		private static bool isDebugRunning = false;
		private static bool isDocumentCompleted = true;
        /// <summary>
        /// Unlike the static fields around them these two are per instance, so through Create they
        /// belong to the shared object.
        /// </summary>
        private bool isRecordWindowDisplaid = true;
        private bool isNewPopUpKilled = false;

		private static Hashtable rowDebugVariables;
		private static Hashtable dispDebugVariables;
		
		private static Queue ALL_DL_setCompileProgress;
		private static Queue ALL_DL_setScriptLine;
		private static Queue ALL_DL_setScriptLineError;
		private static Queue ALL_DL_setBrowserPostedData;
        /// <summary>
        /// Single delegates rather than queues: each register call replaces the previous one, and
        /// calling through them before any registration invokes a null delegate and throws
        /// NullReferenceException.
        /// </summary>
        private static DL_registerPopUps aRegisterPopUp;
		private static Queue ALL_DL_setEndScript;
		private static Queue ALL_DL_addPopUp;
        private static Queue ALL_DL_forceBrowserChange;
        private static DL_getFormLocation aGetFormLocation;
        private static Queue ALL_DL_NavigComplete;
		private static Queue ALL_DL_openContextMenu;
		private static Queue ALL_DL_setLabelText;
		private static Queue ALL_DL_deleteLabelText;
		private static DL_getIsRecording isRecording;
		private static DL_showExtractElementForm CALL_showExtractElementForm;

        /// <summary>
        /// Returned by getLicence until setLicence replaces it; static, so one value is shared by
        /// every instance.
        /// </summary>
        private static string licenceZENMERA = "editor";

        public UIControler()
		{
		}
		
		public static UIControler Create()
		{
			// Only the first call builds the queues and tables, so a second Create keeps existing
			// registrations, errors and flags.
			if (aSingleton == null)
			{
				aSingleton = new UIControler();
				macroErrors = new Queue();
				scriptErrors = new Queue();
				isLocked = false;
				isDebugRunning = false;
				
				dispDebugVariables = new Hashtable();
				rowDebugVariables = new Hashtable();
				
				ALL_DL_setCompileProgress = new Queue();
				ALL_DL_setScriptLine = new Queue();
				ALL_DL_setScriptLineError = new Queue();
				ALL_DL_setBrowserPostedData = new Queue();
				ALL_DL_setEndScript = new Queue();
				ALL_DL_addPopUp = new Queue();
                ALL_DL_forceBrowserChange = new Queue();
                ALL_DL_openContextMenu = new Queue();
                ALL_DL_setLabelText = new Queue();
                ALL_DL_deleteLabelText = new Queue();
                ALL_DL_NavigComplete = new Queue();
                
				return aSingleton;
            }
            return aSingleton;
        }
        public void registerCompiler(IScriptCompiler aCompiler)
		{
			// Registering the same object twice enqueues its method twice, so each broadcast then
			// reaches it twice.
			ALL_DL_setCompileProgress.Enqueue(new DL_setCompileProgress(aCompiler.setCompileProgress));
		}
				
		public void registerDebugger(IScriptDebugger aDebugger)
		{
			ALL_DL_setScriptLine.Enqueue(new DL_setScriptLine(aDebugger.setScriptLine));
			ALL_DL_setScriptLineError.Enqueue(new DL_setScriptLineError(aDebugger.setScriptLineError));
			ALL_DL_setBrowserPostedData.Enqueue(new DL_setBrowserPostedData(aDebugger.setBrowserPostedData));
		}
		
		public void registerRunner(IScriptRunner aRunner)
		{
			// Replaces any earlier runner's handler, while the queued handlers below accumulate
			// across every registered runner.
			aRegisterPopUp = new DL_registerPopUps(aRunner.hasRegisterPopUps);
            ALL_DL_setEndScript.Enqueue(new DL_setEndScript(aRunner.setEndScript));
			ALL_DL_addPopUp.Enqueue(new DL_addPopUp(aRunner.addPopUp));
			ALL_DL_forceBrowserChange.Enqueue(new DL_forceBrowserChange(aRunner.forceBrowserChange));

			ALL_DL_NavigComplete.Enqueue(new DL_NavigComplete(aRunner.NavigComplete));
            
			aGetFormLocation = new DL_getFormLocation(aRunner.getFormLocation);
        }
		
		public void registerRecorder(IScriptRecorder aRecorder)
		{
			ALL_DL_openContextMenu.Enqueue(new DL_openContextMenu(aRecorder.popUpContextMenu));
			ALL_DL_setLabelText.Enqueue(new DL_setLabelText(aRecorder.setLabelText));
			ALL_DL_deleteLabelText.Enqueue(new DL_deleteLabelText(aRecorder.deleteLabelText));
			CALL_showExtractElementForm = new DL_showExtractElementForm(aRecorder.showExtractElementForm);
			isRecording = new DL_getIsRecording(aRecorder.getIsRecording);
        }

        /// <summary>
        /// Empties only the two error queues; registered delegates, debug variables and flags are
        /// left as they are.
        /// </summary>
        public void Clear()
        {
            macroErrors.Clear();
            scriptErrors.Clear();
        }

        public void setCompileProgress(int rate)
        {
            // Calls each compiler in registration order; an exception thrown by one leaves the
            // later ones uncalled.
            foreach (DL_setCompileProgress aDLsetCompileProgress in ALL_DL_setCompileProgress)
            {
                aDLsetCompileProgress(rate);
            }
        }
        public void setScriptLine(int line)
		{
			currentLine = line;
			// Outside a running debug session every reported line sets the lock, which stays set
			// until unLock; after setDebugRunning the lock is left unchanged.
			if (! isDebugRunning )
			{
				isLocked = true;
			}
			
			foreach (DL_setScriptLine aDLsetScriptLine in ALL_DL_setScriptLine)
			{
				aDLsetScriptLine(line);
			}
		}
		
		public void setScriptLineError(int line, string strException)
		{
			foreach (DL_setScriptLineError aDLsetScriptLineError in ALL_DL_setScriptLineError)
			{
				aDLsetScriptLineError(line, strException);
			}
		}
		
		public void setBrowserPostedData(string strPostedData)
		{
			foreach (DL_setBrowserPostedData aDLsetBrowserPostedData in ALL_DL_setBrowserPostedData)
			{
				aDLsetBrowserPostedData(strPostedData);
			}
		}

        public bool hasRegisterPopUps(string strBrowserOrigin)
        {
            return aRegisterPopUp(strBrowserOrigin);
         }

        public void setEndScript()
		{
			foreach (DL_setEndScript aDLsetEndScript in ALL_DL_setEndScript)
			{
				aDLsetEndScript();
			}
		}
		
		public void addPopUp(AxSHDocVw.DWebBrowserEvents2_NewWindow2Event e)
		{
			foreach (DL_addPopUp aDLaddPopUp in ALL_DL_addPopUp)
			{
				aDLaddPopUp(e);
			}
		}

        public void forceBrowserChange(int browsNumber)
        {
            browserNumber = browsNumber;
			foreach (DL_forceBrowserChange aDLforceBrowserChange in ALL_DL_forceBrowserChange)
			{ 
				aDLforceBrowserChange(browsNumber); 
			}
		}
		
		public int[] getFormLocation()
		{
			return aGetFormLocation();
		}

		public void NavigComplete()
		{
			foreach (DL_NavigComplete aDLNavigComplete in ALL_DL_NavigComplete)
			{
				aDLNavigComplete();
			}
		}

		public void popUpContextMenu()
		{
			foreach (DL_openContextMenu aDLopenContextMenu in ALL_DL_openContextMenu)
			{
				aDLopenContextMenu();
			}
		}
		
		public void setLabelText(string strHTML)
		{
			foreach (DL_setLabelText aDLsetLabelText in ALL_DL_setLabelText)
			{
				aDLsetLabelText(strHTML);
			}
		}

		public void deleteLabelText(bool isClicked)
		{
			foreach (DL_deleteLabelText aDLdeleteLabelText in ALL_DL_deleteLabelText)
			{
				aDLdeleteLabelText(isClicked);
			}
		}
		
		public bool getIsRecording()
		{
            return isRecording();
		}
		
		public bool showExtractElementForm(mshtml.IHTMLElement objSrc, SPBrowserRecorder aBRecorder)
		{
			return CALL_showExtractElementForm(objSrc, aBRecorder);
        }

        public void setRecordingWindow(bool isRecordingWindow)
        {
            isRecordWindowDisplaid = isRecordingWindow;
        }

        public bool getIsRecordingWindow()
        {
            return isRecordWindowDisplaid;
        }

        /// <summary>
        /// isDebugRunning, switched here and in stopDebugRunning, decides whether setScriptLine
        /// locks; debugMode from setDebugOn and setDebugOff is a separate flag only reported by
        /// getDebugMode.
        /// </summary>
        public void setDebugRunning()
		{
			isDebugRunning = true;
		}

		public void stopDebugRunning()
		{
			isDebugRunning = false;
		}
		
		public bool getIsDebugging()
		{
			return isDebugRunning;
		}

        public void setDebugOn()
		{
			debugMode = true;
		}
		
		public void setDebugOff()
		{
			debugMode = false;
		}

		public void unLock()
		{
			isLocked = false;
		}
		
		public void resetDebugLine()
		{
			currentLine = 0;
		}
		
		public bool getIsLocked()
		{
			return isLocked;
		}

		public bool getDebugMode()
		{
			return debugMode;
		}
		
		public void setMacroErrors(string strError)
		{
			macroErrors.Enqueue(strError);
		}
		
		public void setScriptErrors(string strError)
		{
			scriptErrors.Enqueue(strError);
		}
		
		/// <summary>
		/// Joins queued messages in arrival order, each followed by a newline: "a" then "b" give
		/// "a\nb\n", and an empty queue gives an empty string. The queue is not drained; only Clear
		/// empties it.
		/// </summary>
		public string getMacroErrs()
		{
			string strMacroErrs = "";
			
			foreach (string strMacroErr in macroErrors)
			{
				strMacroErrs += strMacroErr + "\n";
			}
			return strMacroErrs;
		}
		
		/// <summary>
		/// Same joining as getMacroErrs, applied to the script error queue.
		/// </summary>
		public string getScriptErrs()
		{
			string strScriptErrs = "";
			
			foreach (string strScriptErr in scriptErrors)
			{
				strScriptErrs += strScriptErr + "\n";
			}
			return strScriptErrs;
		}

		public void setDebugVariables(Hashtable theVariables)
		{
			// Keeps the given table itself; arrangeVariables must run afterwards before
			// getVarDescription or getVariableDescriptions reflect it.
			rowDebugVariables = theVariables;
		}
		
		public string getVarDescription(string strWord)
		{
			// Merci de retourner un string, pas null, pas vide
			string varDescription = "";

			// Reads the display table built by arrangeVariables: a name x whose display value is 5
			// yields "x = 5;", and an unknown name yields an empty string.
			if (dispDebugVariables[strWord] != null)
			{
				varDescription += strWord + " = " + dispDebugVariables[strWord] + ";";
			}
			return varDescription;
		}
		
		public Hashtable getVariableDescriptions()
		{
			return dispDebugVariables;
		}

		public void arrangeVariables()
		{
			// Cleared first so names no longer in the raw table disappear, and so Add never meets
			// an existing key, the raw table's keys being unique already.
			dispDebugVariables.Clear();
			object objValue;
			string HTMLsource;
			string typeObject;
						
			foreach (string strVariableName in rowDebugVariables.Keys)
			{
				objValue = rowDebugVariables[strVariableName];
			
				if (objValue != null)
				{
					typeObject = objValue.GetType().ToString();
					// Compares the exact runtime type name, so an object of a class derived from
					// SPBrowserObject takes the ToString branch instead of getHTML.
					if (typeObject == "FenvoNex.SPBrowserObject")
					{
						HTMLsource = ((SPBrowserObject)objValue).getHTML();
					}
					else
					{
						HTMLsource = objValue.ToString();
					}
					dispDebugVariables.Add(strVariableName, HTMLsource);
				}
				else	// on est sur un null
				{
					// A null value is shown as the text null, so every raw name gets a display
					// entry.
					dispDebugVariables.Add(strVariableName, "null");
				}
			}
		}
		
		public void setBrowserDocumentComplete(bool state)
		{
			isDocumentCompleted = state;
		}
		
		public bool getBrowserDocumentComplete()
		{
			return isDocumentCompleted;
		}
		
		public bool getIsPopUpKilled()
        {
            return isNewPopUpKilled;
        }

        public void setPopUpKilled(bool isPopUpKilled)
        {
            isNewPopUpKilled = isPopUpKilled;
        }

        public string getLicence()
        {
            return licenceZENMERA;
        }
        public void setLicence(string strLicense)
        {
            licenceZENMERA = strLicense;
        }

        public bool validateString(string strInput)
        {
            bool stringQ = true;

            // Inputs shorter than 18 characters fail before any indexing; longer ones pass only
            // when the four character pairs below match, and characters after index 12 are never
            // compared.
            if (strInput.Length < 18)
            {
                return false;
            }
            char[] CharInput = strInput.ToCharArray();

            stringQ = CharInput[1] == CharInput[2] && CharInput[0] == CharInput[3] && CharInput[1] == CharInput[8] && CharInput[5] == CharInput[12];
            return stringQ;
        }
    }
}
