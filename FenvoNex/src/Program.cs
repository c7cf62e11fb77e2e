using System;
using System.Windows.Forms;
using FenvoNex.Plugin.Global;

namespace FenvoNex
{
	/// <summary>
	/// The start:
	///   FenvoNex.exe [-debug] SCRIPT [DATAFILE]   runs the script on the three browsers
	///   FenvoNex.exe -check SCRIPT                 checks the script's C#
	///   FenvoNex.exe -build NAME SCRIPT            writes NAME.exe, which runs the script
	///   FenvoNex.exe -record URL                   records the clicks on URL as a script
	/// </summary>
	public class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			MacroRunner aRunner = MacroRunner.Create();
			aRunner.loadPlugins();
			MainForm aForm = new MainForm();
			try
			{
				if (args.Length == 2 && args[0] == "-check")
				{
					return aRunner.checkScript(args[1]) ? 0 : 1;
				}
				if (args.Length == 3 && args[0] == "-build")
				{
					return aRunner.buildScript(args[1], args[2]) ? 0 : 1;
				}
				if (args.Length == 2 && args[0] == "-record")
				{
					aForm.recordOnLoad(args[1]);
					Application.Run(aForm);
					Console.Write(ScriptRecorder.getInstance().strGetScript());
					return 0;
				}
				int first = args.Length > 0 && args[0] == "-debug" ? 1 : 0;
				if (args.Length - first < 1 || args.Length - first > 2)
				{
					Console.WriteLine("Usage: FenvoNex.exe [-debug] SCRIPT [DATAFILE] | -check SCRIPT | -build NAME SCRIPT | -record URL");
					return 2;
				}
				if (first == 1)
				{
					UIControler.Create().setDebugOn();
				}
				else
				{
					UIControler.Create().setDebugOff();
				}
				aRunner.setDataFile(args.Length - first == 2 ? args[first + 1] : null);
				aForm.runOnLoad(args[first]);
				Application.Run(aForm);
				return aForm.exitCode;
			}
			finally
			{
				aForm.Dispose();
				Plugins.ClosePlugins();
			}
		}
	}
}
