/*
 * Hidden form that watches for message 0x0401, which is WM_USER+1, and tunes to the channel number
 * carried in WParam. It does this through an MCIR created on the first such message and disposed
 * with the form. The designer places the form off-screen at x=-200 with no taskbar entry. Win32API
 * supplies the shell32 import and folder constants that MCIR uses to find common application data.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Reflection;

namespace ValraTix
{
	public class ValraTixMessage : System.Windows.Forms.Form
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		private const int WM_IR_CHANNEL = 0x0401;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private MCIR m_IR = null;
		/// <summary>
		/// The MCIR is disposed here, which stops its IR service if it was started.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();

			if(disposing)
			{
				if (m_IR != null)
					m_IR.Dispose();
				log.Debug("Disposing");
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ValraTixMessage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(131, 30);
			this.ControlBox = false;
			this.Location = new System.Drawing.Point(-200, 0);
			this.Name = "ValraTixMessage";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.ResumeLayout(false);

		}
		#endregion

		public ValraTixMessage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Every message, handled or not, is written to the console and passed on to the base
		/// procedure. Tuning errors are logged so that the message loop keeps running.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			Console.WriteLine(m);
			if (m.Msg == WM_IR_CHANNEL)
			{
				try
				{
					if (m_IR == null)
						m_IR = new MCIR();
					if (m_IR == null)
						log.Error("can't create MCIR");
					else 
						m_IR.TuneToChannel((int)m.WParam);
				}
				catch (Exception e)
				{
					log.Error("",e);
				}
				Console.WriteLine("Processing the messages : " + m.Msg);
			}
			base.WndProc(ref m);
		}
	}

	public class Win32API 
	{

        /// <summary>
        /// SHGetFolderPath writes into the StringBuilder, so the caller must give it at least
        /// MAX_PATH capacity.
        /// </summary>
        [System.Runtime.InteropServices.DllImport ("shell32.dll", SetLastError = true, EntryPoint = "SHGetFolderPath")]    
		public static extern int SHGetFolderPath(int handle, int folder, int token, int flags, StringBuilder path);
		public static int CSIDL_COMMON_VIDEO=0x0037;
		public static int CSIDL_COMMON_APPDATA=0x0023;
		public static int CSIDL_COMMON_DOCUMENTS=0x002e;
		public static int MAX_PATH=260;
		public Win32API() {}
	}
}
