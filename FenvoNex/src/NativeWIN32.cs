using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace FenvoNex
{
    /// <summary>
    /// Summary description for NativeWIN32.
    /// </summary>
    public class NativeWIN32
    {
        
        //windows message id's
        public const int WM_PAINT		= 0x000F;
        public const int WM_PRINT		= 0x0317;
        public const int WM_PRINTCLIENT	= 0x0318;
        public const int WM_ERASEBKGND	= 0x0014;
        //printing parameters
        public const int PRF_CHECKVISIBLE =0x00000001;
        public const int PRF_NONCLIENT	  =0x00000002;
        public const int PRF_CLIENT		  =0x00000004;
        public const int PRF_ERASEBKGND   =0x00000008;
        public const int PRF_CHILDREN	  =0x00000010;
        public const int PRF_OWNED		  =0x00000020;





        //keys codes
        public const int VK_LBUTTON		=0x01; // Mouse button
        public const int VK_RBUTTON		=0x02; // Mouse right button
        public const int VK_CANCEL		=0x03; // Control-break
        public const int VK_BACK		=0x08; // BACKSPACE
        public const int VK_TAB			=0x09; // TAB
        public const int VK_RETURN		=0x0D; // ENTER
        public const int VK_SPACE		=0x20; // SPACEBAR
        public const int VK_NEXT		=0x22; // PAGE DOWN
        public const int VK_END			=0x23; // END
        public const int VK_PRINT		=0x2A; // PRINT
        public const int VK_DELETE		=0x2E; // DEL
        public const int VK_HELP		=0x2F; // HELP

        public const int KEYEVENTF_KEYUP		= 0x0002;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText( IntPtr hWnd, out STRINGBUFFER ClassName, int nMaxCount );

        /// <summary>
        /// Pack = 1 lays the fields out with no padding between them: the keyboard form of the
        /// 32-bit INPUT, whose 28 bytes are those of its largest form, the mouse input. This struct
        /// is the element type handed to SendInput.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 28)]
        public struct Input 
        {
            public uint	type;
            public ushort	wVk;
            public ushort	wScan;
            public uint	dwFlags;
            public uint	time;
            public uint	dwExtraInfo;
        }


        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Overload with an int wParam and an IntPtr result, for messages whose wParam is a plain
        /// number or flag set.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern uint SendInput( uint nInputs, Input[]inputs, int cbSize); 
        public const int WM_SYSCOMMAND = 0x112;
        public const int WM_LBUTTONDOWN = 0x201; // LEFT click
        public const int WM_MBUTTONDOWN = 0x207; // MIDDLE click
        public const int WM_RBUTTONDOWN = 0x204; // RIGHT click
        public const int WM_LBUTTONUP   = 0x0202; //left button up
        public const int WM_RBUTTONUP   = 0x0205; //right button up
        public const int WM_MBUTTONUP   = 0x0208; //middle button up

        public const int SC_CLOSE = 0xF060;

        /// <summary>
        /// Presses and releases one key by name. Any name outside the switch falls back to VK_BACK,
        /// so an unknown action still sends a backspace.
        /// </summary>
        public static void MySendInput( string strAction)
        {
            Input[] 	Outputs;  // for injecting event into the **SPApp App
			
				
			int VK_key=VK_BACK;
            switch (strAction)
            {
                case "left":
                    VK_key = VK_LBUTTON;
                    break;
                case "right":
                    VK_key = VK_RBUTTON;
                    break;
                case "cancel":
                    VK_key = VK_CANCEL;
                    break;
                case "back":
                    VK_key = VK_BACK;
                    break;
                case "tab":
                    VK_key = VK_TAB;
                    break;
                case "return":
                    VK_key = VK_RETURN;
                    break;
                case "space":
                    VK_key = VK_SPACE;
                    break;
                case "next":
                    VK_key = VK_NEXT;
                    break;
                case "end":
                    VK_key = VK_END;
                    break;
                case "print":
                    VK_key = VK_PRINT;
                    break;
                case "delete":
                    VK_key = VK_DELETE;
                    break;
                case "help":
                    VK_key = VK_HELP;
                    break;
            }
						
			// The key-down entry has to come before the key-up entry, so both are queued in a
			// single SendInput call in that order.
			Outputs				= new Input[2]; // Create two of the event argument structures
 	
			// Type 1 marks a keyboard entry. dwFlags is left at zero here, which makes this entry
			// the key-down.
			Outputs[0].type		= 1;  // Make the first one contains key down information		
			Outputs[0].wVk	= (ushort)VK_key;

			Outputs[1].type		= 1;  // Make the second one conatins key up information
			Outputs[1].wVk	= (ushort)VK_key;

			Outputs[1].dwFlags	= KEYEVENTF_KEYUP;
            // cbSize is taken from the marshalled size of the managed Input struct, so any field
            // added to or removed from Input changes what SendInput is told.
            SendInput(2, Outputs, Marshal.SizeOf(Outputs[0].GetType()));

        }


        /// <summary>
        /// Callback function that will be called for each thread.
        /// </summary>
        /// <param name="hwnd">window handle of the current thread.</param>
        /// <param name="lParam"> lParam value of the
        /// EnumThreadWindows function. See remarks.
        /// </param>
        /// <returns>true to continue with the enumaration of the threads,
        /// false to stop the enumaration of the threads.</returns>
		public delegate bool EnumThreadProc(IntPtr hwnd, IntPtr lParam);
        /// <summary>
        /// An application defined function for threads.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool EnumThreadWindows(
            int threadId,
            EnumThreadProc pfnEnum,
            IntPtr lParam);


        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx( IntPtr parent, IntPtr next, string sClassName, IntPtr sWindowTitle);
        // fsModifiers
        [Flags]
        public enum KeyModifiers
        {
            None = 0,
            Alt = 1,
            Control = 2,
            Shift = 4,
            Windows = 8
        }

    

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a registration failed, for
        /// example when the key combination is already taken.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, KeyModifiers fsModifiers, Keys vk);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        // gets the windows display context
        [DllImport("user32.dll",EntryPoint="GetWindowDC")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);
        // releases the windows display context.
        [DllImport("User32.dll", EntryPoint = "ReleaseDC")]
        public static extern int ReleaseDC(int hWnd, int hDC);

        // Core clipboard bitmap printing API imports :
        [DllImport("gdi32.dll", ExactSpelling=true, SetLastError=true)]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);
        [DllImport("gdi32.dll", ExactSpelling=true, SetLastError=true)]
        public static extern bool DeleteDC(IntPtr hdc);
        [DllImport("gdi32.dll", ExactSpelling=true)]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
        [DllImport("gdi32.dll", ExactSpelling=true, SetLastError=true)]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hObject, int width, int height);
        [DllImport("gdi32.dll", ExactSpelling=true, SetLastError=true)]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Fixed buffer of 256 characters. The nMaxCount given to GetWindowText should not exceed
        /// this.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public struct STRINGBUFFER
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String szText;
        }
    }
}
