using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace FenvoNex
{
	/// <summary>
	/// Summary description for strAutomateSource.
	/// </summary>
	public class strAutomateSource
	{
		/// <summary>
		/// Template text from embedded resources. A wrong resource name gives a null stream, and
		/// the StreamReader constructor then throws.
		/// </summary>
		private string strASource;
		private string strPrecompilSource;

		public strAutomateSource()
		{
			// load the content of the automate into a string
			Stream myFile = Assembly.GetExecutingAssembly().GetManifestResourceStream("FenvoNex.TheAutomate.txt");
			StreamReader sr = new StreamReader(myFile);
			strASource = sr.ReadToEnd();
			sr.Close();
			myFile.Close();

			// load the content of the precompilation class into a string
			myFile = Assembly.GetExecutingAssembly().GetManifestResourceStream("FenvoNex.PreCompilationClass.txt");
			sr = new StreamReader(myFile);
			strPrecompilSource = sr.ReadToEnd();
			sr.Close();
			myFile.Close();
		}

		public string getReadySource()
		{
			StringBuilder strNewSource = new StringBuilder();
			strNewSource.Append(strASource);
			
			// Inserts just after the marker: 19 is the length of "INSERT CLASSES HERE". If the
			// marker is missing, IndexOf gives -1 and the text goes in at offset 18.
			int pos = strASource.IndexOf ("INSERT CLASSES HERE");
			
			string innerClassSource = ScriptCreator.Create().getInnerClassSource();
			innerClassSource = "\n" + innerClassSource + "\n";
			
			strNewSource.Insert(pos+ 19,innerClassSource);

			string strResultSource = strNewSource.ToString();

			return strResultSource;

		}

		public string getPrecompilSource(string strModifiedSource)
		{
			string strResultSource;
			
			// first insert the variable declaration in the rtnvalues array
			string varDeclaration = ScriptCreator.Create().getVarDeclaration();
			
			StringBuilder strNewSource = new StringBuilder();
			strNewSource.Append(strPrecompilSource);
			
			int pos = strPrecompilSource.IndexOf ("INSERT VARIABLES HERE");
			
			string innerClassSource = "\n" + varDeclaration + "\n";
			
			// 22 is one more than the length of "INSERT VARIABLES HERE", so the insertion skips
			// the character that follows the marker.
			strNewSource.Insert(pos+ 22,innerClassSource);

			strResultSource = strNewSource.ToString();

			// create a second string builder to insert source at this specific point
			strNewSource = new StringBuilder();
			strNewSource.Append(strResultSource);

			// find where to insert the source code
			pos = strResultSource.IndexOf ("INSERT CODE HERE");
			innerClassSource = "\n" + strModifiedSource + "\n";

			// 17 is one more than the length of "INSERT CODE HERE", so the insertion skips one
			// character after it. The search runs on the text that already has the variables
			// inserted.
			strNewSource.Insert(pos+ 17,innerClassSource);

			// return the result
			strResultSource = strNewSource.ToString();

			return strResultSource;
		}

	}
}
