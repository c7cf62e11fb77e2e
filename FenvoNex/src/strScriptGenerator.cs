/*
 * Generates a line of C# source that refills a varValues table with the current value of each
 * declared variable.
 */
using System.Collections;

namespace FenvoNex
{
	/// <summary>
	/// Summary description for strScriptGenerator.
	/// </summary>
	public class strScriptGenerator
	{
		

		public strScriptGenerator()
		{
		}
		/// <summary>
		/// For a queue holding a then b, the result is "varValues.Clear(); \n" followed by
		/// varValues.Add("a",a);varValues.Add("b",b); with no separator between the Add calls.
		/// </summary>
		public static string getVarHashtable(Queue declaredVars, Hashtable variableTypes)
		{
			string strResult="";

			strResult+="varValues.Clear(); \n";
			foreach (string strVarName in declaredVars)
			{
				string strType = (string)variableTypes[strVarName];
				strResult+="varValues.Add(\""+strVarName+"\","+strVarName+");";
			}

			return strResult;

		}

	}
}
