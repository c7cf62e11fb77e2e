using System.Timers;
using SHDocVw;
using AxSHDocVw;

namespace FenvoNex
{
	/// <summary>
	/// The recorder's start: the click timer that onclick starts, and the navigation event that
	/// attaches the page's click sink.
	/// </summary>
	public partial class SPBrowserRecorder
	{
		public SPBrowserRecorder(AxWebBrowser axWebBrowser)
		{
			localBrowser = axWebBrowser;
			elapsedTimer = new ElapsedEventHandler(isTimerElapsed);
			aClickTimer = new Timer(500);
			aClickTimer.Elapsed += elapsedTimer;
			ie_events = (WebBrowserClass)localBrowser.GetOcx();
			ie_events.NavigateComplete2 += new DWebBrowserEvents2_NavigateComplete2EventHandler(NavigComplete);
			isClickActivated = true;
		}
	}
}
