using System.Reflection;
using System.Windows.Forms;
using FenvoNex.Plugin;

using AxSHDocVw;
using mshtml;



[assembly: System.Reflection.AssemblyVersion("1.0.*")]


namespace FirstPlugIn
{
	/// <summary>
	/// Empty panel handed to the host as the plug-in's interface; it holds only the designer
	/// container.
	/// </summary>
	public class PluginControl : System.Windows.Forms.UserControl
    {
		private System.ComponentModel.Container components = null;

		
		public PluginControl()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
		#endregion

		/// <summary>
		/// Disposes the designer container only on an explicit dispose, then lets the base control
		/// release its handle.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

	}
}
