/*
 * String helpers for script parsing and page lookup: removing control characters or spaces,
 * splitting comma lists without breaking quoted text, parsing name=value pairs, getting lines by
 * 1-based number, recognising simple variable declarations, and choosing a file's encoding from
 * its byte-order mark.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace FenvoNex
{
	/// <summary>
	/// Summary description for stringCommands.
	/// </summary>
	public class stringCommands
	{
		public stringCommands()
		{
		}

		// cleaning functions
		public static string cleanString(string strOriginal)
		{
			string strResult ="";

			// remove eol
			string strSuspect;

			// Each character is matched alone against carriage return, tab, form feed, backspace
			// (\b inside a character class), newline and NUL. "a\tb\n" becomes "ab". A null input
			// throws.
			string thePattern = @"[\r\t\f\b\n\0]";

			for (int i =0 ; i < strOriginal.Length ; i++ )
			{
				strSuspect = strOriginal.Substring(i,1);

				Match tstMatch = Regex.Match(strSuspect,thePattern);
				if (!tstMatch.Success) 
				{
					strResult+=strSuspect;
				}
			}

			return strResult;
		}
		public static string TrimSpaces(string strOriginal)
		{
			// Every space is removed, then Trim strips other whitespace at the ends: " a b\t"
			// becomes "ab\t" and then "ab".
			if (strOriginal == "") {return "";}
			int nb = strOriginal.Length;
			string strResult="";
			for (int i=0;i<nb;i++)
			{
				if (!(strOriginal.Substring(i,1).Equals(" ")))
				{
					strResult+=strOriginal.Substring(i,1);
				}
			}
			return strResult.Trim();
		}

		/// <summary>
		/// Returns true when qs starts with a double quote, with the inner text in no_quote_s. If
		/// the closing quote is missing, only the opening one is dropped ("\"ab" gives "ab"), and a
		/// lone quote gives "". Other input is returned unchanged with false.
		/// </summary>
		public static bool IsQuoted ( string qs, out string no_quote_s )
		{
			bool set = false;
			if (qs.Length>0)
			{
				if ( qs[0] == '"' )
				{
					if ( qs.Length>1 && qs[qs.Length-1] == '"')
					{
						no_quote_s = qs.Substring(1,qs.Length-2);
					}
					else
					{
						no_quote_s = qs.Substring(1,qs.Length-1);
					}
					set = true;
				}
				else
				{
					no_quote_s = qs;
				}
			}
			else
			{
				no_quote_s = "";
			}

			return set;
		}

		/// <summary>
		/// Splits at the first "=", trims both sides and unquotes the value: ' name = "a=b" ' gives
		/// name "name" and value "a=b".
		/// </summary>
		public static bool simpleParseEqual ( string se, out string name, out string val )
		{
			// parse "name=value" into name and value
			// set name and val to empty strings if parse fails
			int s = se.IndexOf("=");

			if ( s == -1)
			{
				name = "";
				val = "";
				return false;
			}

			name = se.Substring(0,s).Trim();
			val = se.Substring(s+1).Trim();

			// remove quotes
			string novalquote;
			if ( IsQuoted ( val, out novalquote ) )
			{
				val = novalquote;
			}
			return true;
		}

		
		// parsing funcs
		public static string[] splitQuote ( string s )
		{
			// split a string on commas, but ignore commas inside quoted substrings because they're likely to be part of vital strings
			// unbalanced quotes are ignored, so are escaped quotes
			int totalsize = 1;
			// The array is sized for every comma, then cut to the parts actually produced, because
			// commas inside quotes do not split. 'a,"b,c",d' sizes 4 and yields a, "b,c" (quotes
			// kept) and d. An empty string yields one empty part.
			int k;
			for ( k = 0 ; k < s.Length; k++ )
			{
				if (s[k] == ',') {totalsize ++;}
			}

			string[] asTable = new string[totalsize];

			int last_i=0;
			int index = 0;
			for ( int i=0 ; i<s.Length ; i++ )
			{
				// An opening quote moves i to the matching quote. With no closing quote, i moves
				// to the end, so no comma after an unbalanced quote splits.
				if ( s[i] == '"' )
				{
					int j=i+1;
					for(; j<s.Length; j++)
					{
						if ( s[j] == '"' ) 
						{
							break;
						}
					}
					// break not hit
					if ( j == s.Length )
					{
						i=s.Length;
					}
					else
					{
						i=j;
					}
				}
				else if ( s[i] == ',' )
				{
					asTable[index]=s.Substring(last_i, i-last_i);
					index++;
					last_i=i+1;
				}
			}
			// the final parameter needs special parsing
			asTable[index]=s.Substring(last_i, s.Length-last_i);

			int correctSize=index+1;

			if (correctSize==totalsize) {return asTable;}

			string[] resultAsTable = new string[index+1];

			Array.Copy(asTable,0,resultAsTable,0,index+1);

			return resultAsTable;
		}
		/// <summary>
		/// Counts the pieces between "\n" characters, so text without a newline is 1 line and a
		/// trailing newline adds an empty last line.
		/// </summary>
		public static int countLines(string strSource)
		{
			char[] separator= new char[1];
			separator[0]='\n';

			return strSource.Split(separator).Length;
		}

		/// <summary>
		/// lineNumber is 1-based; 0 or a number past the end returns "". A "\r" before the "\n"
		/// stays at the end of the returned line.
		/// </summary>
		public static string getLine(string source,int lineNumber)
		{
			char[] separator = 				new char[1];
			separator[0]='\n';
			string[] split = source.Split(separator);
			if (lineNumber==0)
			{
				return "";
			}
			if (split.Length<lineNumber)
			{
				return "";
			}
			return split[lineNumber-1];

		}

		// returns true if the variable is declared
		// returns strType thru out param,
		// returns strName thru out param
		// returns false if not
		public static bool isCommand_VariableDeclaration (string strCommand,out string strType, out string strName)
		{
			strType = "";
			strName = "";

			// Null input returns false, with both outputs empty.
			if (strCommand==null) {return false;}; 

			strCommand = strCommand.Trim();

			// Words are split on single spaces. The type match uses the lower-cased copy, while
			// the outputs keep the original casing.
			string[] splitCommand = strCommand.Split(' ');
			string[] originalSplitCmd = new string[splitCommand.Length];
			for (int j=0;j<splitCommand.Length;j++)
			{
				originalSplitCmd[j] = splitCommand[j];
			}
			
			for (int i=0;i<splitCommand.Length;i++)
			{
				splitCommand[i] = splitCommand[i].ToLower();
			}


			// A declaration needs at least a type and a name.
			if (splitCommand.Length<2) {return false;}

			// Case-folded, and the type name must stand as a whole word in the first word:
			// "int[]" and "System.String" match, "points" and "interval" do not. The "/[/]" parts
			// are never needed because "int" alone already matches.
			string strFirstPattern = "\\b(char|byte|sbyte|int|uint|short|ushort|long|";  
			strFirstPattern+="ulong|float|double|decimal|";
			strFirstPattern+="bool|char|string|";
			strFirstPattern+="char/[/]|byte/[/]|sbyte/[/]|int/[/]|uint/[/]|short/[/]|ushort/[/]|long/[/]|";
			strFirstPattern+="ulong/[/]|float/[/]|double/[/]|decimal/[/]|";
			strFirstPattern+="bool/[/]|char/[/]|string/[/])\\b";

			Match firstMatch = Regex.Match(splitCommand[0],strFirstPattern);

			string strRestDeclCommand="";
			
			bool typeFound=false;

			if (firstMatch.Success) 
			{
				typeFound=true;
			}
			else
			{
				// When no built-in type matches, the first word counts as a type if the
				// autocomplete lookup maps it to a different full-path name.
				string strFullPathType = CSharpAutoComplete.Create().getFullPathType(originalSplitCmd[0]);
				if ((strFullPathType!=originalSplitCmd[0]))
				{
					typeFound = true;
				}
			}

			if (!typeFound) 
			{
				return false;
			}
			else
			{
				strType = originalSplitCmd[0];
				strName = originalSplitCmd[1];
				// The words after the type are joined without spaces, so "int x = 5;" gives
				// "x=5;".
				for (int i=1;i<splitCommand.Length;i++)
				{
					strRestDeclCommand+=originalSplitCmd[i];
				}
				strRestDeclCommand=strRestDeclCommand.Trim();
				// handle local initializaion first
				string strLocalAffectDeclaration="^[a-zA-Z0-9]*=[^;]*;";

				// "x=5;" matches the initialisation pattern, and strName becomes the text before
				// "=", here "x".
				Match declareAffectMatch = Regex.Match(strRestDeclCommand,strLocalAffectDeclaration);
               
				if (declareAffectMatch.Success)
					
				{
					int index = strRestDeclCommand.IndexOf("=");
					strName = strRestDeclCommand.Substring(0,index);
					return true;
				}

				// handle local non initializaion next
				string strLocalDeclaration="^[a-zA-Z0-9]*;";

				// "x;" matches; strName still holds the second word "x;", and its trailing ";" is
				// removed. Anything else, such as "int x" without a semicolon, returns false,
				// though strType and strName have already been set.
				Match declareMatch = Regex.Match(strRestDeclCommand,strLocalDeclaration);
               
				if (declareMatch.Success)
				{
					strName=cleanLicitCommandEnding(strName);
					return true;
				}

				return false;
			}
			

		}
		/// <summary>
		/// Removes trailing characters that are not ASCII letters or digits, one at a time: "x;;"
		/// gives "x", and ";" gives "".
		/// </summary>
		private static string cleanLicitCommandEnding(string strName)
		{
			bool bClean = true;

			if (strName=="") {return "";}

			while (bClean)
			{                


				bClean=false;
                
				string lastchar = strName.Substring(strName.Length-1);

				string strCharpattern = @"[a-zA-Z0-9]";
                

				Match charMatch = Regex.Match(lastchar, strCharpattern);

				if (!(charMatch.Success))
				{
					bClean=true;
					strName=strName.Substring(0,strName.Length-1);
				}
				if ((bClean)&&(strName.Length>0))
				{
					continue;
				}
				break;
			}
			return strName;
		}


		/// <summary>
		/// Checks the byte-order marks of big-endian UTF-16, little-endian UTF-16 and UTF-8 in that
		/// order, reading from the start of the file each time; the first match wins. With no mark,
		/// or on an IOException, it returns Encoding.Default.
		/// </summary>
		public static System.Text.Encoding GetFileEncoding(string FileName)
		{
			// Look for BigEndianUnicode.
			// Look for UTF8.
			// Look for Unicode.
			System.Text.Encoding Encoding = null;

			FileInfo ObjIFile = new FileInfo(FileName);
			FileStream ObjFStream = null;

			try {
				ObjFStream = ObjIFile.OpenRead();

				foreach(System.Text.Encoding CurrentEncoding in new System.Text.Encoding[] {System.Text.Encoding.BigEndianUnicode, System.Text.Encoding.Unicode, System.Text.Encoding.UTF8}) {
					if(Encoding != null) {
						break;
					}

					ObjFStream.Position = 0;
					byte[] Preamble = CurrentEncoding.GetPreamble();
					
					bool PreamblesAreEqual = true;
					// Stops at the first byte that differs. A file shorter than the mark gives -1
					// from ReadByte, which never matches.
					for(int i = 0; PreamblesAreEqual && i < Preamble.Length; i++) {
						PreamblesAreEqual = Preamble[i] == ObjFStream.ReadByte();
					}
					
					if(PreamblesAreEqual) {
						Encoding = CurrentEncoding;
					}
				}
			} 
			catch(System.IO.IOException) {
			} 
			finally {
				if(ObjFStream != null) {
					ObjFStream.Close();
				}
			}

			if(Encoding == null) {
				Encoding = System.Text.Encoding.Default;
			}

			return(Encoding);

		}
	}
}
