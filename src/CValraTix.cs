/*
 * Starts the program only when the registry reports a set-top box. When one is present, it creates
 * a hidden ValraTixMessage window and runs a message loop with this context, so the window can
 * receive channel messages without a main form. When none is present, it exits. Exceptions thrown
 * during startup are logged and end the program.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;

namespace ValraTix
{
	internal class CValraTix : System.Windows.Forms.ApplicationContext
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		private const string windowTitle = "ValraTixMessage";

		private static readonly string CABSERVICE_TUNETOCHANNEL = "STBTuneToChannel";
		private delegate void CabServiceHandler(string source,
			object inParams,
			ref object outParams, 
			ref int retCode);
		private delegate object[] cab_ServiceRequestedDelegate(string source, 
			string service, 
			object inParams);

		private object cabServices;
		private Hashtable cabServicesHandlers = new Hashtable();

		public CValraTix()
		{
		}

		[STAThread]
		static void Main()
		{
			
			try
			{
				CValraTix valratix = new CValraTix();
				// Show followed by Hide creates the window handle while leaving the window
				// invisible. The form is disposed only after Application.Run returns.
				if (valratix.HasSetTopBox()) 
				{
					ValraTixMessage mainForm = new ValraTixMessage();
					mainForm.Show();
					mainForm.Hide();
					mainForm.Text = windowTitle;
					Application.Run(valratix);
					mainForm.Dispose();
				}
				else 
					Application.Exit();
			}
			catch (Exception e)
			{
				log.Error("",e);
			}
        }
		/// <summary>
		/// Reads HasSetTopBox from the native registry path first and falls back to the Wow6432Node
		/// path only if that key is absent. Any value above zero means a box is present. If neither
		/// key exists, the result is false. If a key exists but the value is missing or not
		/// numeric, the call throws, and Main logs the error.
		/// </summary>
		private bool HasSetTopBox()
		{
			int has = 0;
			RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Orb networks\\Orb\\OrbTV");
			if (key != null)
			{
				has = Int32.Parse(key.GetValue("HasSetTopBox").ToString());
				key.Close();
			}
			else 
			{
				key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Orb networks\\Orb\\OrbTV");
				if (key != null)
				{
					has = Int32.Parse(key.GetValue("HasSetTopBox").ToString());
					key.Close();
				}
			}
			if (has > 0)
				return true;
			return false;
		}
	}
}
