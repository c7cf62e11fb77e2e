using System;
using System.Collections;
using System.IO;
using AxSHDocVw;
using FenvoNex.Compiler;
using FenvoNex.Plugin.Global;

namespace FenvoNex
{
	/// <summary>
	/// The script engine: takes a script from its file to a run on the three browsers, a check of
	/// its C# or a program of its own, and holds the data set that the running script reads.
	/// </summary>
	public class MacroRunner
	{
		private static MacroRunner aSingleton;
		private string[] dataLines = new string[0];
		private ScriptInstance aScriptInstance;

		public static MacroRunner Create()
		{
			if (aSingleton == null)
			{
				aSingleton = new MacroRunner();
			}
			return aSingleton;
		}

		public void loadPlugins()
		{
			Plugins.FindPlugins();
		}

		/// <summary>
		/// The data set of the script: one record a line, fields separated by commas. No file
		/// gives an empty set.
		/// </summary>
		public void setDataFile(string strDataFile)
		{
			dataLines = strDataFile == null ? new string[0] : File.ReadAllLines(strDataFile, stringCommands.GetFileEncoding(strDataFile));
		}

		/// <summary>
		/// The fields of record lineNumber, counted from 0, or null past the end.
		/// </summary>
		public string[] getDataLine(int lineNumber)
		{
			if (lineNumber < 0 || lineNumber >= dataLines.Length)
			{
				return null;
			}
			return dataLines[lineNumber].Split(',');
		}

		/// <summary>
		/// Reads the script and sets its variables, from cleared compilers. Returns its lines.
		/// </summary>
		private string[] prepareScript(string strScriptFile)
		{
			string[] scriptLines = File.ReadAllLines(strScriptFile, stringCommands.GetFileEncoding(strScriptFile));
			ScriptCreator aCreator = ScriptCreator.Create();
			aCreator.Clear();
			ScriptCompiler.Create().Clear();
			UIControler.Create().Clear();
			string strErrors = "";
			aCreator.setVariables(new Queue(scriptLines), ref strErrors);
			return scriptLines;
		}

		/// <summary>
		/// Compiles the script and starts it on the three browsers. Returns false when it could
		/// not be compiled or started.
		/// </summary>
		public bool runScript(string strScriptFile, ref AxWebBrowser axWebBrowser1, ref AxWebBrowser axWebBrowser2, ref AxWebBrowser axWebBrowser3)
		{
			prepareScript(strScriptFile);
			ScriptCreator.Create().compileMacros();
			string strCompileErrors = "";
			object aCompiledScript = ScriptCreator.Create().getCompiledScript(ref strCompileErrors);
			Console.Write(UIControler.Create().getMacroErrs());
			Console.Write(strCompileErrors);
			if (aCompiledScript == null)
			{
				return false;
			}
			aScriptInstance = new ScriptInstance(aCompiledScript);
			return aScriptInstance.LaunchRunMode(ref axWebBrowser1, ref axWebBrowser2, ref axWebBrowser3);
		}

		/// <summary>
		/// Stops the running script, if any.
		/// </summary>
		public void stopScript()
		{
			if (aScriptInstance != null)
			{
				aScriptInstance.StopScript();
				aScriptInstance = null;
			}
		}

		/// <summary>
		/// Compiles the script's C#, its ## lines made plain calls on browser, and prints the
		/// errors with their script lines. Returns true when there are none.
		/// </summary>
		public bool checkScript(string strScriptFile)
		{
			string[] scriptLines = prepareScript(strScriptFile);
			string strSource = new strAutomateSource().getPrecompilSource(SourceHandler.prepareSourceFirstPassCompilation(scriptLines));
			string strErrors = "";
			ScriptCreator.Create().compileScriptFirstPass(strSource, ref strErrors);
			string strMacroErrors = UIControler.Create().getMacroErrs();
			Console.Write(strMacroErrors);
			Console.Write(strErrors);
			return strMacroErrors == "" && strErrors == "";
		}

		/// <summary>
		/// Writes strExeName.exe beside FenvoNex.exe, a program that runs the script on its own.
		/// </summary>
		public bool buildScript(string strExeName, string strScriptFile)
		{
			string strExePath = AppDomain.CurrentDomain.BaseDirectory + strExeName + ".exe";
			File.Delete(strExePath);
			prepareScript(strScriptFile);
			ScriptCreator.Create().compileMacros();
			ScriptCreator.Create().createAutomateExe(new strAutomateSource().getReadySource(), strExeName);
			Console.Write(UIControler.Create().getMacroErrs());
			Console.Write(UIControler.Create().getScriptErrs());
			return File.Exists(strExePath);
		}
	}
}
