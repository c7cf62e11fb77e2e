using System;
using FenvoNex.Plugin.Global;

namespace FenvoNex.Compiler
{
	/// <summary>
	/// This class performs the task of transforming a script code before interpreting it
	/// in the ScriptInterpreter class. The direct aim of this class is to enable the
	/// browser extension's macro commands.
	/// </summary>
	public class SourceHandler
	{
		public SourceHandler()
		{
		}

		private static string strSource(string[] sourceCode)
		{
			string strReturn = "";
			for (int i=0; i<sourceCode.Length; i++)
			{
				strReturn += sourceCode[i];
				strReturn += "\n";
			}

			int intStart = strReturn.IndexOf("/*");
			int intEnd = -1;
			if (intStart != -1)
			{
				intEnd = strReturn.Substring(intStart).IndexOf("*/");
			}
			
			while ((intStart != -1) && (intEnd != -1))
			{
				int lenOfStrCode = strReturn.Length;
				String preStr = strReturn.Substring(0, intStart);
				String postStr = "";
				if ((intEnd + intStart + 2) < lenOfStrCode)
				{	
					 postStr = strReturn.Substring(intEnd + intStart+2);
				}
				
				strReturn = preStr + postStr;

				intStart = strReturn.IndexOf("/*");
				if (intStart != -1)
				{
					intEnd = strReturn.Substring(intStart).IndexOf("*/");
				}
				
			}

	        return strReturn;

		}

		/// <summary>
		/// Blanks, in the caller's array, lines whose trimmed text starts with "//". The result
		/// ends with an empty element from the final newline, and has fewer rows when a block
		/// spanned lines.
		/// </summary>
		public static string[] deleteComments (String[] sourceCode)
		{
			for (int i=0; i<sourceCode.Length; i++)
			{
				int trimCounter = sourceCode[i].Trim().IndexOf("//");
				if (trimCounter == 0)
				{
					sourceCode[i] = "";
				}
			}

			String strComb = strSource(sourceCode);
			string[] regSplitRows;
			regSplitRows = strComb.Split('\n');
			return regSplitRows;
		}

		/// <summary>
		/// Returns a String containing the original script code (String
		/// array segments from the ScriptIntepreter class), but with macro related commands
		/// transformed into ordinary FenvoNex commands.
		/// </summary>
		public static string prepareSourceFirstPassCompilation(string[] sourceCode)
		{
			string strPrepared="";
			
			// Must run while lines still carry "##", which the parser needs; lines it comments out
			// no longer start with "##" below.
			sourceCode = commentPlugInFunctions(sourceCode);

			for (int i=0; i<sourceCode.Length; i++)
			{
				// A "##" line loses the prefix and its indentation. It is commented out if "macro"
				// appears anywhere in it, in any case. A bare "##" becomes empty.
				int intPos = sourceCode[i].Trim().IndexOf("##");
				if (intPos == 0)
				{
					if (sourceCode[i].Trim().Length>2)
					{
						sourceCode[i] = sourceCode[i].Trim().Substring(2);
						int intStr = sourceCode[i].Trim().ToLower().IndexOf("macro");
						if (intStr != -1)	
						{	
							sourceCode[i] = "// " + sourceCode[i]; 
						}
					}
					else
					{
						sourceCode[i]="";
					}
				}
				strPrepared += sourceCode[i] + "\n";
			}
			return strPrepared;
		}

		public static String[] commentPlugInFunctions(String[] sourceCode)
		{
			string[,] strArrSourceParsed =  SourceParser.parseSource( sourceCode );
			System.Collections.Hashtable stringTypes = ScriptCreator.Create().getVariableTypes();
			String[] returnSourceCode = new String[strArrSourceParsed.GetLength(0)];

			for (int i=0; i<strArrSourceParsed.GetLength(0); i++)
			{
				if (strArrSourceParsed[i, 0]=="OA=BROWSER.F()" || strArrSourceParsed[i, 0]=="BROWSER.F()") 
				{
					if (Plugins.SPBrowserCommandList.Contains(strArrSourceParsed[i, 4]))
					{
						returnSourceCode[i] = "// " + sourceCode[i];
						continue;
					}
				}
				else
				{
					if (strArrSourceParsed[i, 0]== "OA=OB.F()" )
					{
						string strT="";
						if (stringTypes.Contains(strArrSourceParsed[i, 2]))
						{
							// An unknown variable is left as it is. A known variable of any type
							// other than FenvoNex.SPBrowserObject is checked against the collection
							// list.
							if ((string)stringTypes[strArrSourceParsed[i, 2]] == "FenvoNex.SPBrowserObject")
							{
								if (Plugins.SPBrowserObjectCommandList.Contains(strArrSourceParsed[i, 4]))
								{
									strT = "SPBrowserObject";
									returnSourceCode[i] = "// " + sourceCode[i];
								}
							}
							else
							{
								if (Plugins.SPBrowserCollectionCommandList.Contains(strArrSourceParsed[i, 4]))
								{
									strT = "SPBrowserCollection";
									returnSourceCode[i] = "// " + sourceCode[i];
								}
							}
						}
						// strT only marks a line as commented out, so the copy below does not
						// overwrite it.
						if (strT != "")	continue;
					}
				}
				
				returnSourceCode[i] = sourceCode[i];
			}						

			return returnSourceCode;
		}
	}
}
