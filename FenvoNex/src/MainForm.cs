using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AxSHDocVw;
using FenvoNex.Plugin.Global;

namespace FenvoNex
{
	/// <summary>
	/// The main window: three browsers on three tabs, and a tab for each plug-in that has an
	/// interface. It plays every window part that UIControler connects; what a window would show
	/// of the script's run goes to the console.
	/// </summary>
	public class MainForm : Form, IScriptCompiler, IScriptDebugger, IScriptRecorder, IScriptRunner
	{
		public AxWebBrowser axWebBrowser1 = new AxWebBrowser();
		public AxWebBrowser axWebBrowser2 = new AxWebBrowser();
		public AxWebBrowser axWebBrowser3 = new AxWebBrowser();
		private TabControl browserTabs = new TabControl();
		private Label statusLabel = new Label();
		private bool isClosed = false;
		private bool isRecording = false;
		private int popUpsReceived = 0;
		private SPBrowserRecorder aRecorder;
		public int exitCode = 0;

		public MainForm()
		{
			Text = "FenvoNex";
			Width = 800;
			Height = 600;
			AxWebBrowser[] browsers = { axWebBrowser1, axWebBrowser2, axWebBrowser3 };
			for (int i = 0; i < browsers.Length; i++)
			{
				addTab("Browser " + i, browsers[i]);
			}
			foreach (Plugin.Types.AvailablePlugin aPlugin in Plugins.AvailablePlugins)
			{
				if (aPlugin.Instance.isControl)
				{
					addTab(aPlugin.Instance.Name, aPlugin.Instance.MainInterface);
				}
			}
			browserTabs.Dock = DockStyle.Fill;
			statusLabel.Dock = DockStyle.Bottom;
			Controls.Add(browserTabs);
			Controls.Add(statusLabel);
			FormClosed += new FormClosedEventHandler(onClosed);

			UIControler.Create().registerCompiler(this);
			UIControler.Create().registerDebugger(this);
			UIControler.Create().registerRecorder(this);
			UIControler.Create().registerRunner(this);
		}

		private void addTab(string strTitle, Control aControl)
		{
			TabPage aPage = new TabPage(strTitle);
			aControl.Dock = DockStyle.Fill;
			aPage.Controls.Add(aControl);
			browserTabs.TabPages.Add(aPage);
		}

		/// <summary>
		/// A closed window stops the script and ignores the calls that still reach it.
		/// </summary>
		private void onClosed(object sender, FormClosedEventArgs e)
		{
			isClosed = true;
			MacroRunner.Create().stopScript();
		}

		private bool isGone
		{
			get { return isClosed || IsDisposed; }
		}

		/// <summary>
		/// Runs action on the window's thread; a closed window ignores it.
		/// </summary>
		private void onWindow(MethodInvoker action)
		{
			if (isGone)
			{
				return;
			}
			if (InvokeRequired)
			{
				BeginInvoke(action);
			}
			else
			{
				action();
			}
		}

		/// <summary>
		/// Starts the script once the window is up; one that can't start closes it with exit code 1.
		/// </summary>
		public void runOnLoad(string strScriptFile)
		{
			Load += delegate
			{
				bool isStarted = false;
				try
				{
					isStarted = MacroRunner.Create().runScript(strScriptFile, ref axWebBrowser1, ref axWebBrowser2, ref axWebBrowser3);
				}
				catch (IOException e)
				{
					Console.WriteLine(e.Message);
				}
				if (!isStarted)
				{
					Console.WriteLine("The script could not be compiled or started.");
					exitCode = 1;
					BeginInvoke(new MethodInvoker(Close));
				}
			};
		}

		/// <summary>
		/// Opens strURL in the first browser and records the clicks on it until the window closes
		/// or Enter is typed on the console.
		/// </summary>
		public void recordOnLoad(string strURL)
		{
			Load += delegate
			{
				isRecording = true;
				aRecorder = new SPBrowserRecorder(axWebBrowser1);
				ScriptRecorder.getInstance().Clear();
				ScriptRecorder.getInstance().addGoToURL(strURL);
				aRecorder.goToURL(strURL);
				Thread aConsoleReader = new Thread(delegate()
				{
					if (Console.In.ReadLine() != null)
					{
						onWindow(new MethodInvoker(Close));
					}
				});
				aConsoleReader.IsBackground = true;
				aConsoleReader.Start();
			};
		}

		#region IScriptCompiler
		public void setCompileProgress(int rate)
		{
			if (!isGone) Console.WriteLine("Compiling: " + rate + "%");
		}
		#endregion

		#region IScriptDebugger
		/// <summary>
		/// Prints the line and the variables; in debug mode the script then waits until Enter is
		/// typed on the console.
		/// </summary>
		public void setScriptLine(int linePos)
		{
			if (isGone) return;
			Console.WriteLine("Line " + (linePos + 1));
			UIControler.Create().arrangeVariables();
			ArrayList names = new ArrayList(UIControler.Create().getVariableDescriptions().Keys);
			names.Sort();
			foreach (string strName in names)
			{
				Console.WriteLine("    " + UIControler.Create().getVarDescription(strName));
			}
			if (UIControler.Create().getDebugMode())
			{
				Thread aConsoleReader = new Thread(delegate()
				{
					Console.In.ReadLine();
					UIControler.Create().unLock();
				});
				aConsoleReader.IsBackground = true;
				aConsoleReader.Start();
			}
		}

		public void setScriptLineError(int linePos, string strException)
		{
			if (!isGone) Console.WriteLine("Error in line " + (linePos + 1) + ": " + strException);
		}

		public void setBrowserPostedData(string strNewData)
		{
			if (!isGone) Console.WriteLine("Posted data: " + strNewData);
		}
		#endregion

		#region IScriptRecorder
		public bool getIsRecording()
		{
			return isRecording;
		}

		/// <summary>
		/// The recorder's own page actions, each done and recorded.
		/// </summary>
		public void popUpContextMenu()
		{
			onWindow(delegate
			{
				ContextMenuStrip aMenu = new ContextMenuStrip();
				aMenu.Items.Add("Back", null, delegate { aRecorder.Back(); ScriptRecorder.getInstance().addGoBack(); });
				aMenu.Items.Add("Forward", null, delegate { aRecorder.Forward(); ScriptRecorder.getInstance().addGoForward(); });
				aMenu.Items.Add("Fill the form", null, delegate { aRecorder.fillCurrentForm(); ScriptRecorder.getInstance().addFillForm(); });
				aMenu.Show(Cursor.Position);
			});
		}

		public void setLabelText(string strLabel)
		{
			onWindow(delegate { statusLabel.Text = strLabel; });
		}

		public void deleteLabelText(bool isClicked)
		{
			onWindow(delegate { statusLabel.Text = ""; });
		}

		/// <summary>
		/// Records the first way of finding the clicked element, and the click.
		/// </summary>
		public bool showExtractElementForm(mshtml.IHTMLElement objSrc, SPBrowserRecorder aBRecorder)
		{
			Queue suggestions = new SPBrowserObject(objSrc, aBRecorder).getExtractString();
			if (suggestions.Count == 0)
			{
				return false;
			}
			ScriptRecorder.getInstance().addBO((string)suggestions.Peek());
			ScriptRecorder.getInstance().addDoClick();
			return true;
		}
		#endregion

		#region IScriptRunner
		public bool hasRegisterPopUps(string strBrowserDesc)
		{
			return popUpsReceived > 0;
		}

		public void setEndScript()
		{
			onWindow(new MethodInvoker(Close));
		}

		/// <summary>
		/// The new window opens in the second browser.
		/// </summary>
		public void addPopUp(DWebBrowserEvents2_NewWindow2Event e)
		{
			if (isGone) return;
			popUpsReceived++;
			e.ppDisp = axWebBrowser2.Application;
		}

		public void forceBrowserChange(int browserNumber)
		{
			if (browserNumber >= 0 && browserNumber < 3)
			{
				onWindow(delegate { browserTabs.SelectedIndex = browserNumber; });
			}
		}

		public void NavigComplete()
		{
			onWindow(delegate
			{
				AxWebBrowser aBrowser = browserTabs.SelectedIndex == 1 ? axWebBrowser2 : browserTabs.SelectedIndex == 2 ? axWebBrowser3 : axWebBrowser1;
				Text = "FenvoNex - " + aBrowser.LocationName;
			});
		}

		public int[] getFormLocation()
		{
			return new int[] { Location.X, Location.Y };
		}
		#endregion
	}
}
