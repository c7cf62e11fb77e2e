/*
 * Finds windows of the current process by exact title and either closes them or sends them key
 * input. Both public methods store the title, and for doAction the key, in instance fields, then
 * enumerate the windows of every thread of the process with a callback that reads those fields.
 * The fields must therefore be set before enumeration, and a later call on the shared instance
 * from Create replaces them.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace FenvoNex
{
	public class WindowThread
	{
		private static WindowThread aWindowThread;
		private string strWindowTitle;
		private string strActionKey;
		
		public WindowThread()
		{
		}
		
		public static WindowThread Create()
		{
			if (aWindowThread == null)
			{
				aWindowThread = new WindowThread();
				return aWindowThread;
			}
			return aWindowThread;
		}

		public void killPopUp(string strTitle)
		{
			strWindowTitle = strTitle;
			
			Process currentProcess = Process.GetCurrentProcess();
			int threadId;
			//kill the pop up on all threads of the process 
			foreach (System.Diagnostics.ProcessThread oThread in currentProcess.Threads)
			{			
				threadId = oThread.Id;
				
				NativeWIN32.EnumThreadProc ptrKillPopUp = new NativeWIN32.EnumThreadProc(KillPopUp);
        		NativeWIN32.EnumThreadWindows(threadId, ptrKillPopUp, IntPtr.Zero);
			}
		}

		public void doAction(string strKey, string strTitle)
		{
			strWindowTitle = strTitle;
			strActionKey = strKey;
			
			Process currentProcess = Process.GetCurrentProcess();
			int threadId;
			//send the action on all threads of the process 
			foreach (System.Diagnostics.ProcessThread oThread in currentProcess.Threads)
			{			
				threadId = oThread.Id;
				NativeWIN32.EnumThreadProc ptrAction = new NativeWIN32.EnumThreadProc(SendKey);
				NativeWIN32.EnumThreadWindows(threadId, ptrAction, IntPtr.Zero);
			}
		}
		
		private bool SendKey(IntPtr hwnd, IntPtr lParam)
		{
			NativeWIN32.STRINGBUFFER windowtitle;
			// The title is read with a 256-character limit, so a longer title is compared in
			// truncated form and does not match.
			NativeWIN32.GetWindowText(hwnd, out windowtitle, 256);
			string strCurrentWindowTitle = windowtitle.szText;
			
			if (strCurrentWindowTitle == strWindowTitle)
			{
				// Runs once per matching window, so two windows with the same title each receive
				// the input.
				NativeWIN32.MySendInput(strActionKey);
			}
			// Returning true keeps the enumeration going over the thread's remaining windows.
			return true;
		}

		
		private bool KillPopUp(IntPtr hwnd, IntPtr lParam)
		{
	        NativeWIN32.STRINGBUFFER windowtitle;
			NativeWIN32.GetWindowText(hwnd, out windowtitle, 256);
			string strCurrentWindowTitle = windowtitle.szText;
			
			if (strCurrentWindowTitle == strWindowTitle)
			{		
				// Asks the window to close as its system menu Close would; SendMessage waits until
				// the window's thread has handled the message.
				NativeWIN32.SendMessage(hwnd, NativeWIN32.WM_SYSCOMMAND, NativeWIN32.SC_CLOSE, IntPtr.Zero);
		    }
			return true;
		}
	}
}
