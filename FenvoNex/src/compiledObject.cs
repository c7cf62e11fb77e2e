namespace FenvoNex
{
	/// <summary>
	/// The source of one ## command as class evaluator&lt;n&gt;. The generated script creates it,
	/// hands it the script's variables through setParameters and runs the command on the sender
	/// through executeCommand, which returns what the command returns.
	/// </summary>
	public class compiledObject
	{
		private int macroNumber;
		private string strMacroCode = "";

		public compiledObject(int n)
		{
			macroNumber = n;
		}

		/// <summary>
		/// Builds the class for command, called on a sender of type senderType. Returns false when
		/// the line holds no command to run.
		/// </summary>
		public bool compile(int n, string varDeclarations, string senderType, string command)
		{
			macroNumber = n;
			if (command == null || command.Trim() == "")
			{
				return false;
			}
			strMacroCode = "public class evaluator" + macroNumber + " { \n";
			strMacroCode += varDeclarations + "\n";
			strMacroCode += " public void setParameters(Hashtable rtnValues) { \n";
			strMacroCode += ScriptCreator.Create().getStrMacroVariables();
			strMacroCode += " } \n";
			strMacroCode += " public object executeCommand(ref " + senderType + " sender) { \n";
			// The command's errors are reported in the file named after the class.
			strMacroCode += "#line 1 \"FenvoNex.evaluator" + macroNumber + "\"\n";
			strMacroCode += "   return sender." + command.Trim() + "\n";
			strMacroCode += "#line default\n";
			strMacroCode += " } \n";
			strMacroCode += "} \n";
			return true;
		}

		public string getMacroCode()
		{
			return strMacroCode;
		}
	}
}
