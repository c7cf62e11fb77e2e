/*
 * Turns lines of a macro script into six-column rows, which SourceHandler.commentPlugInFunctions
 * reads. getCommandPattern tries the shapes in a fixed order and stops at the first that fits: a
 * direct ##browser. call, an assignment from browser (MacroPattern2), an assignment from another
 * object's method (MacroPattern3), then a ##macro directive whose kind and value come from
 * strIsInclude or strIsMacroInterval. Column 0 holds a tag from getCommandStructures and column 5
 * the original line. parseSource builds one row per input line.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FenvoNex.Plugin.Global;

namespace FenvoNex.Compiler
{
	/// <summary>
	/// This class converts a script source code into a string of key structures. 
	/// </summary>
	public class SourceParser
	{
		public SourceParser()
		{
		}

		public static string[,] parseSource(Queue sourceInputLines)
		{
			int counter = -1;
			string[,] returnValue = new string[sourceInputLines.Count, 6];
			foreach (String sourceInputLine in sourceInputLines)
			{
				counter++;
				try
				{
					String[] parsedString = getCommandPattern(sourceInputLine);
					for  (int j=0; j<6; j++)
					{
						returnValue[counter,j] = parsedString[j];
					}
				}
				catch(Exception e) 
				{
					ErrorLog.ErrorRoutine(false, e);
					// Stopping here leaves this row and every later row with all columns null.
					break;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Rows are indexed by array position, so row i always belongs to sourceInputLines[i],
		/// which commentPlugInFunctions relies on when it pairs parsed rows with source lines.
		/// </summary>
		public static string[,] parseSource(string[] sourceInputLines)
		{
			string[,] returnValue = new string[sourceInputLines.Length, 6];
			
			for ( int i=0; i<sourceInputLines.Length; i++ )
			{
				string strCommand = sourceInputLines[i];
				try
				{
					String[] parsedString = getCommandPattern(strCommand);
					for  (int j=0; j<6; j++)
					{
						returnValue[i,j] = parsedString[j];
					}
				}
				catch(Exception e) 
				{
					ErrorLog.ErrorRoutine(false, e);
					break;
				}
			}
			return returnValue;
		}

		public static bool isMacroCommand(string input)
		{
			if (input == null) return false;
			bool macroBool = true; 
			// The length test uses the untrimmed input, so a line shorter than ten characters is
			// never a macro, even when it starts with ##.
			if (input.Length < 10) macroBool = false;
				else
				{
					if (!stringCommands.TrimSpaces(input).StartsWith("##")) macroBool = false;
				}
			return macroBool;
		}

		public static bool isMacroSpecificCmd(string strInput)
		{
			if (strInput == null) return false;
			bool boolMacroSpecific = false;
			string strInputTrimmed = stringCommands.TrimSpaces(strInput); 
			// The match is case-sensitive, unlike strIsInclude.
			if (strInputTrimmed.StartsWith("##macro")) boolMacroSpecific = true;
			return boolMacroSpecific;
		}

		public static string strIsInclude(string strCommand)
		{
			string strTrimmed = stringCommands.TrimSpaces(strCommand).ToLower(); 
			// The prefix test ignores case; a shorter trimmed line is no include. The text after the
			// first "include" keeps its case and spacing, e.g. "##macroinclude Foo" gives "using
			// Foo".
			string strCur = strTrimmed.Substring(0, Math.Min(14, strTrimmed.Length));
			string returnString = "";
			if (strCur == "##macroinclude")
			{
				int intPos = strCommand.ToLower().IndexOf("include");
				returnString = "using " + strCommand.Substring(intPos + 7);
			}
			return returnString;
		}

		public static string strIsMacroInterval(string strCommand)
		{
			string strTrimmed = stringCommands.TrimSpaces(strCommand).ToLower(); 
			string strCur = strTrimmed.Substring(0, Math.Min(15, strTrimmed.Length));
			string returnString;
			if (strCur == "##macrointerval")
			{
				int intlen = strTrimmed.Length;
				// Returns the rest of the lowercased, trimmed line after the fifteen prefix
				// characters, e.g. "##macroInterval500" gives "500".
				returnString = strTrimmed.Substring(15, intlen-15);
			}
			else returnString = "";
			return returnString;
		}		
		
		public static String[] MacroPattern3(String strCommand)
		{ 
			string strTrimmed = stringCommands.TrimSpaces(strCommand); 
			// Matches ##, a target name, '=', a source name and one further character; only the
			// match length is used afterwards.
			string strTempRefl = "##[0-9A-Za-z_]+=[0-9A-Za-z_]+.";
			Match matchReThree = Regex.Match(strTrimmed, strTempRefl);
			
			String[] returnMacroThree; 

			if (matchReThree.Success) 
			{
				returnMacroThree = new String[6];

				String returnMethod = "";
				
				int equalPos = strTrimmed.IndexOf("=");
				string strObject =  strTrimmed.Substring(2, (equalPos - 2)); 
				// The match spans "##", the target, "=", the source and one character, so the
				// source length is the match length minus the target length minus four: for
				// "##t=doc.GetText()" the match "##t=doc." has length 8, giving 8-1-4 = 3 and
				// "doc". This assumes the match starts at index 0.
				string strSourceObject =  strTrimmed.Substring((equalPos + 1), matchReThree.Length - strObject.Length - 4); 
				
				// The method text is cut from the original command after the first "doc."
				// occurrence, so element 0 keeps the arguments ("GetText()"), and element 4, cut
				// at the first "(", is the bare name ("GetText").
				int intSourcePlusDotPos = strCommand.IndexOf(strSourceObject + ".");
				returnMethod = strCommand.Substring((intSourcePlusDotPos + strSourceObject.Length +1)); 
				
				int trailingParenthesisPos = returnMethod.IndexOf("(");
				string strRetMethod = returnMethod.Substring(0, (trailingParenthesisPos) );

				returnMacroThree[1] = strObject;
				returnMacroThree[2] = strSourceObject;
				returnMacroThree[0] = returnMethod;
				returnMacroThree[4] = strRetMethod;
				returnMacroThree[5] = strCommand;

			} else returnMacroThree = new String[0];

			return returnMacroThree;
		}

		public static String[] MacroPattern2(String strCommand)
		{ 
			string strTrimmed = stringCommands.TrimSpaces(strCommand.ToLower()); 
			// Runs on lowercased text; [^o] keeps "=browserObject..." out of this shape so
			// MacroPattern3 takes it, while "=browser." matches here.
			string strTempRefl = "##[a-zA-Z0-9]*=browser[^o]";
			Match matchReTwo = Regex.Match(strTrimmed, strTempRefl);

			String[] returnMacroTwo; 

			if (matchReTwo.Success) 
			{
				returnMacroTwo = new String[6];

				int equalPos = strCommand.IndexOf("=");
				int atPos = strCommand.IndexOf("##");
				int objectBase =  strCommand.ToLower().IndexOf("browser.");
				int trailingParenPos = strCommand.ToLower().IndexOf("(");

				// Positions come from the original command, so results keep their case:
				// "##win=Browser.Open(1)" yields target "win", function "Open" and parameters
				// "Open(1)"; 8 is the length of "browser.".
				string strObject = stringCommands.TrimSpaces( strCommand.Substring( 2 + atPos , equalPos - 2 - atPos ) ); 
				string strFunction  = strCommand.Substring(8 + objectBase , trailingParenPos - 8 - objectBase); 
				string strParameters = strCommand.Substring(objectBase+8);
		
				returnMacroTwo[0] = strObject;
				returnMacroTwo[1] = strParameters;
				returnMacroTwo[4] = strFunction;
				returnMacroTwo[5] = strCommand;

			} else returnMacroTwo = new String[0];

			return returnMacroTwo;
		}

		public static String[] getCommandStructures()
		{
			// Element 0 describes the array; elements 1 to 6 are the tags written to column 0 of a
			// parsed row.
			String[] returnStructure = new String[7];
			// varname;
			// retMethod;
			// [identifier]varname=retMethod.method();
			// [identifier]varname=new varnameObject.method();
			// [identifier]returnMethod=varname.method();
			// Macro Cmd
			// varname.method();
			returnStructure [0] = "The original command";
			returnStructure [1] = "BROWSER.F()";
			returnStructure [2] = "OA=BROWSER.F()";
			returnStructure [3] = "OA=OB.F()";
			returnStructure [4] = "OA=BROWSEROBJECT.F()";
			returnStructure [5] = "MACRO CMD";
			returnStructure [6] = "BROWSEROBJECT.F()";
			return returnStructure;
		}
		public static String[] getMacroCommandTypes()
		{
			// These are the column-1 values getCommandPattern writes for MACRO CMD rows.
			String[] returnType = new String[2];
			returnType [0] = "MACRO USING PACKAGE";
			returnType [1] = "MACRO INTERVAL";
			return returnType;
		}

		public static String[] getCommandPattern(string strCommand)
		{
			String[] returnStructure = new String[6];

			if (!isMacroCommand(strCommand))
			{
				// A non-macro line gets only column 5; columns 0 to 4 stay null.
				returnStructure [5] = strCommand; 
				return returnStructure;
			}
			// Lowercasing first lets "##Browser." and "##BROWSER." take this branch as well.
			string strTrimmed = stringCommands.TrimSpaces(strCommand.ToLower());

			// For "##browser.Close()", column 4 is "Close" and column 1 is "Close()".
			if (strTrimmed.StartsWith("##browser."))
			{
				returnStructure [0] = "BROWSER.F()";
				int intPos = strCommand.ToLower().IndexOf("browser.");
				int trailingParenthesisPos = strCommand.IndexOf("(");
				// 8 skips "browser."; for "##browser.Close()" the name starts at 2 and the first
				// "(" is at 15, so the length is 15-2-8 = 5.
				int len = trailingParenthesisPos - intPos - 8;
				string strTemp = strCommand.Substring(intPos+8, len);
				string strParams = strCommand.Substring(intPos+8);
				returnStructure [1] = strParams;
				returnStructure [4] = strTemp;
				returnStructure [5] = strCommand;
				return returnStructure;
			} 

			// Tried before MacroPattern3, whose looser pattern would also accept
			// "##x=browser.Open()".
			String[] pattern2 = MacroPattern2(strCommand);
			if (pattern2.Length != 0) 
			{
				returnStructure [0] = "OA=BROWSER.F()";
				returnStructure [1] = pattern2[0];//objectHandle;
				returnStructure [2] = pattern2[1];//parameters;
				returnStructure [4] = pattern2[4];//Function;
				returnStructure [5] = strCommand;
				return returnStructure;
			} 

			// Column 2 holds the source variable, which commentPlugInFunctions looks up in the
			// variable types, and column 4 holds the method name it checks against the object or
			// collection command lists.
			String[] pattern3 = MacroPattern3(strCommand);
			if (pattern3.Length != 0) 
			{
				returnStructure [0] = "OA=OB.F()";
				returnStructure [1] = pattern3[1]; //objectHandle
				returnStructure [2] = pattern3[2]; //sourceObjectHandle
				returnStructure [3] = pattern3[0]; //functionName
				returnStructure [4] = pattern3[4]; //Function
				returnStructure [5] = strCommand;
				return returnStructure;
			} 

			// A ## line that fits none of the shapes and does not start with "##macro" returns
			// with all six columns null, column 5 included.
			if (isMacroSpecificCmd(strCommand)) 
			{
				returnStructure [0] = "MACRO CMD";
				// The two prefixes part after "##macroin", so at most one branch fires; a ##macro
				// line that is neither leaves columns 1 and 2 null.
				if (strIsInclude(strCommand).Length != 0)
				{
					returnStructure [1] = "MACRO USING PACKAGE";
					returnStructure [2] = strIsInclude(strCommand);
				}
				if (strIsMacroInterval(strCommand).Length != 0)
				{
					returnStructure [1] = "MACRO INTERVAL";
					returnStructure [2] = strIsMacroInterval(strCommand);
				}
				returnStructure [5] = strCommand;
			}

			return returnStructure;
		}

		public static bool isScriptConform(string[] scriptLines)
		{
			// Each non-blank trimmed line must have at least three characters and start with "##";
			// blank lines are skipped, so an empty script conforms, while a lone "##" does not.
			bool isScriptConform = true;
			string strCurLine="";
			for (int i=0; i<scriptLines.Length; i++)
			{
				strCurLine = scriptLines[i].Trim();
				if (strCurLine.Equals("") == false)
				{
					if (strCurLine.Length<3) isScriptConform = false;
					else
					{
						if (strCurLine.Substring(0, 2).Equals("##") == false) isScriptConform = false;
					}
				}
			}
		return isScriptConform;
		}
	}
}
