/*
 * Builds fragments of C# source as strings, which are joined into a generated compiledScript
 * class. The fragments are a using/namespace header, a class header that wraps three browser
 * controls and starts a lowest-priority script thread, per-line debug, try/catch and wait
 * statements, macro evaluator calls and closing braces. getHeadersClasses ends inside an open
 * LaunchExecutionThread body, and getEnderClasses closes that method and the class. The namespace
 * brace opened by getHeaderNameSpace is not closed by any method here.
 */
using System;

namespace FenvoNex
{
	/// <summary>
	/// Summary description for strSourceBlocks.
	/// </summary>
	public class strSourceBlocks
	{
		public strSourceBlocks()
		{
		}
		/// <summary>
		/// An empty or null waitingTime becomes "100". With waitBrowser, the generated code sleeps
		/// that many milliseconds, then spins while each of the three browsers is busy, one after
		/// another. The spin count is the text with "000" appended, so "100" gives
		/// SpinWait(100000). The value is pasted in as text.
		/// </summary>
		public static string getWaitingStatement(string waitingTime, bool waitBrowser)
		{
			string result="";
			if (waitingTime=="")
			{
				waitingTime="100";
			}
			if (waitingTime==null)
			{
				waitingTime="100";
			}

			if (waitBrowser)
			{
				result +=" \n";
				result+="Thread.Sleep("+waitingTime+");";
				result +=" \n";
				result += "while (localBrowser.isBusyPrivate())";
				result+="{";
				result += "\tThread.SpinWait("+waitingTime+"000);";
				result+="}";
				result +=" \n";
				result += "while (localBrowser2.isBusyPrivate())";
				result+="{";
				result += "\tThread.SpinWait("+waitingTime+"000);";
				result+="}";
				result +=" \n";
				result += "while (localBrowser3.isBusyPrivate())";
				result+="{";
				result += "\tThread.SpinWait("+waitingTime+"000);";
				result+="}";
				result +=" \n";
			}
			else
			{
				result +=" \n";
			}
			return result;
		}




		/// <summary>
		/// strCallCommand must be complete statements. A failure is reported to the controller with
		/// the script line number and the exception message plus stack trace, and execution
		/// continues with the next statement.
		/// </summary>
		public static string getCatchStatement(string strCallCommand, int lineNb)
		{
			string result="";
			result += "try { \n";
			result+=strCallCommand;
			result += "}  \n";
			result += "catch(Exception e)  \n";
			result += "{  \n";
			result += "\t\tUIControler.Create().setScriptLineError("+lineNb.ToString()+",e.Message+e.StackTrace); \n";
			result += "}  \n";
			return result;
		}

		/// <summary>
		/// The generated code reports the current line and rtnValues, then polls every 500 ms while
		/// the controller is locked, which gives step-by-step pausing.
		/// </summary>
		public static string getDebugStatement(int line)
		{

			string result="";
			result+=" \n";
			result+="UIControler.Create().setScriptLine("+line+");";
			result+="UIControler.Create().setDebugVariables(rtnValues);";
			result+="while (UIControler.Create().getIsLocked())";
			result+="{";
			result+= "\tThread.Sleep(500);";
			result+="}";
			result+=" \n";

			return result;
		}

		/// <summary>
		/// strIncludeDir is placed verbatim after the fixed using lines, so it has to carry
		/// complete directives and its own line breaks.
		/// </summary>
		public static string getHeaderNameSpace(string strIncludeDir)
		{
			string result="";
			result +="using System;";
			result+= " \n";
			result +="using System.Collections;";
			result+= " \n";
			result +="using System.Threading;";
			result+= " \n";
			result +="using System.Windows.Forms;";
			result+= " \n";
			result +=strIncludeDir;
			result +="namespace FenvoNex { ";
			result+= " \n";
			return result;
		}

		/// <summary>
		/// The macro source comes first, then the class, with strExtraVars placed among its fields.
		/// execute wraps each passed control in an SPBrowser and starts LaunchExecutionThread on
		/// its own thread, so execute returns at once; dispose aborts that thread if it is still
		/// alive.
		/// </summary>
		public static string getHeadersClasses (string strExtraVars)
		{

			string result="";
			result+=ScriptCompiler.Create().getMacroSource();
			result+="public class compiledScript { ";
			result+=" \n";
			result+=" private SPBrowser localBrowser;";
			result+=" \n";
			result+=" private SPBrowser localBrowser2;";
			result+=" \n";
			result+=" private SPBrowser localBrowser3;";
			result+=" \n";
			result+=" private AxSHDocVw.AxWebBrowser ActiveXBrowser;";
			result+=" \n";
			result+=" private AxSHDocVw.AxWebBrowser ActiveXBrowser2;";
			result+=" \n";
			result+=" private AxSHDocVw.AxWebBrowser ActiveXBrowser3;";
			result+=" \n";
			result+=" private Hashtable rtnValues;";
			result+=" \n";
			result+=" private Thread theScriptThread;";
			result+=" \n";
			result+=strExtraVars;
			result+=" \n";
			result+=	" public compiledScript()" ;
			result+="{" ;


			result+="    rtnValues = new Hashtable();";

			result+="}" ;
			result+=" public void execute (ref AxSHDocVw.AxWebBrowser axWebBrowser1,ref AxSHDocVw.AxWebBrowser axWebBrowser2,ref AxSHDocVw.AxWebBrowser axWebBrowser3)" ;
			result+=" \n";
			result+="{ \n" ;
			result+="     localBrowser = new SPBrowser(ref axWebBrowser1,\"GOO";
			result+="GLEISOURPE";
			result+="TFRIEND\"); \n";
			result+="     localBrowser2 = new SPBrowser(ref axWebBrowser2,\"GOO";
			result+="GLEISOURPETFR";
			result+="IEND\"); \n";
			result+="     localBrowser3 = new SPBrowser(ref axWebBrowser3,\"GOO";
			result+="GLEISOURPETFRIE";
			result+="ND\"); \n";
			result+="     ActiveXBrowser = axWebBrowser1; \n";
			result+="     ActiveXBrowser2 = axWebBrowser2; \n";
			result+="     ActiveXBrowser3 = axWebBrowser3; \n";
			result+="     theScriptThread = new Thread (new ThreadStart(LaunchExecutionThread)); \n";
			result+="     theScriptThread.Priority = ThreadPriority.Lowest; \n";
			result+="     theScriptThread.Start(); \n";

			result+="} \n" ;
			result+=" \n";
					
			result+="  public bool dispose () \n";
			result+=" { \n";
			result+="      if (theScriptThread!=null) \n";
			result+="      { \n";
			result+="          if (theScriptThread.IsAlive) {theScriptThread.Abort();} \n";
			result+="      } \n";
			result+="      return true; \n";
			result+=" } \n";
			result+=" public void LaunchExecutionThread()";
			result+=" { ";
			result+=" \n";

			return result;

		}

		/// <summary>
		/// Placed after the script statements, so setEndScript runs when they have finished.
		/// </summary>
		public static string getEnderClasses()
		{

			string result="";
			result+=  "         UIControler.Create().setEndScript(); \n";
			result+= "    }  \n";
			result+= "  } \n";
			
			return result;

		}
		/// <summary>
		/// Each macro has a generated class named evaluator followed by its index. It gets
		/// rtnValues as parameters and the sender by ref, and the result goes into MacroObject.
		/// Because MacroObject is declared here, one such fragment fits in each C# scope.
		/// </summary>
		public static string getMacroCallSource(int index, string strSenderObject)
		{


			// add the result for the command
			string result ="";
			result+="object MacroObject; \n";
			result+="evaluator"+index+" anEvaluator = new evaluator"+index+"(); \n";
			result+="anEvaluator.setParameters(rtnValues); \n";
			result+="MacroObject=anEvaluator.executeCommand(ref "+strSenderObject+"); \n";
			return result;
		}

	}
}
