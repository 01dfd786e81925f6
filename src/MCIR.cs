/*
 * Holds set-top box settings and tunes the box through an IR service. The constructor loads the
 * settings from an XML file under common application data, falling back to registry keys if that
 * fails. The first TuneToChannel call runs Start, which starts the IR service manager and
 * initializes a set-top box object with XML built from those settings. Stop clears both objects,
 * and Dispose calls Stop only while the manager exists.
 */
using System;
using ehiProxy;
using System.Xml;
using Microsoft.Win32;
using System.Text;
using Microsoft.Win32.SafeHandles;
using System.Reflection;

namespace ValraTix
{
	public class MCIR : IDisposable
	{
		/// <summary>
		/// Each bracketed placeholder is replaced by buildXml.
		/// </summary>
		const string DEFAULT_XML = "<stb>\r\n<keyinterval>[KEYINTERVAL]</keyinterval>\r\n<useenter>[USEENTER]</useenter>\r\n<numdigits>[NUMDIGITS]</numdigits>\r\n<codeseturl>[CODESETURL]</codeseturl>\r\n</stb>";
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		private ehiProxy.ISetTopBox m_SetTopBox;
        private ehiProxy.IIRServiceManager m_IRM;
		
		private int m_iVideoSource;
		private int m_fHasSTB;
        private int m_cDigits = 0;
        private int m_fEnter = 0;
        private int m_fHasSTBRemote;
        private string m_strCodesetSTB;
		private string MCE_CONFIG = "Microsoft\\eHome\\ehshell.config";
		public MCIR()
		{
			readMCEConfig();
        }
		public void Dispose()
		{
			log.Debug("Disposing MCIR");
			if(m_IRM != null)
				Stop();
		}
		private string getDefaultXml() 
		{
			return DEFAULT_XML;
		}
		/// <summary>
		/// Any failure on the XML path, such as a missing file, a missing node or a non-numeric
		/// text value, is logged before falling back to the registry. In the registry branch, a
		/// missing key leaves its fields at their current values and still returns true. A missing
		/// value throws, and the method returns false.
		/// </summary>
		private bool readMCEConfig()
		{
			try 
			{
				StringBuilder sb = new StringBuilder(Win32API.MAX_PATH);
				Win32API.SHGetFolderPath(0x0000, Win32API.CSIDL_COMMON_APPDATA,0,0,sb);
				sb.Append("\\" + MCE_CONFIG);
				XmlDocument doc = new XmlDataDocument();
				doc.XmlResolver = null;
				doc.Load(sb.ToString());
				XmlNode root = doc.LastChild;
				// Reaches the settings element by taking the first child three times below
				// STBSettings, so it depends on the file's exact nesting.
				XmlNode recorderSettings = root["STBSettings"].FirstChild.FirstChild.FirstChild;
				m_iVideoSource = Int32.Parse(recorderSettings["iVideoSource"].InnerText);
				m_fHasSTB = Int32.Parse(recorderSettings["fHasSTB"].InnerText);
				m_cDigits = Int32.Parse(recorderSettings["cDigits"].InnerText);
				m_fEnter = Int32.Parse(recorderSettings["fEnter"].InnerText);
				m_fHasSTBRemote = Int32.Parse(recorderSettings["fHasSTBRemote"].InnerText);
				m_strCodesetSTB = recorderSettings["strCodesetSTB"].InnerText;
				return true;
			} 
			catch (Exception e) 
			{
				log.Error("",e);
				// ok, so lets check the registry...
				try 
				{
					
					RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Media Center\\Settings\\TVConfig");
					if (key != null) 
					using (key)
					{
						m_fHasSTB = Int32.Parse(key.GetValue("fHasSTB").ToString());
						m_iVideoSource = Int32.Parse(key.GetValue("iVideoSource").ToString());
						key.Close();
                    }
					key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Media Center\\Settings\\RecorderSettings0");
					if (key != null)
					using (key)
					{
						m_cDigits = Int32.Parse(key.GetValue("cDigits").ToString());
						m_fEnter = Int32.Parse(key.GetValue("fEnter").ToString());
						m_fHasSTBRemote = Int32.Parse(key.GetValue("fHasSTBRemote").ToString());
						m_strCodesetSTB = key.GetValue("strCodesetSTB").ToString();
						key.Close();
                    }
					return true;
				} 
				catch (Exception ex) 
				{
					log.Error("Could not get config from registry",ex);
					return false;
				}
			}
		}
		/// <summary>
		/// Returns 0 when neither the XML file nor the registry supplied iVideoSource.
		/// </summary>
		public int getInputSource()
		{
			return m_iVideoSource;
		}
		/// <summary>
		/// The key interval is always 200. useenter is "true" only when fEnter is exactly 1. For
		/// example, fEnter=1 and cDigits=3 give true and 3. A null codeset removes the placeholder,
		/// leaving the element empty.
		/// </summary>
		public string buildXml()
		{
			string xml = DEFAULT_XML;
			xml = xml.Replace("[KEYINTERVAL]", "200");
			xml = xml.Replace("[USEENTER]", ((m_fEnter == 1) ? "true" : "false"));
			xml = xml.Replace("[NUMDIGITS]", m_cDigits.ToString());
			xml = xml.Replace("[CODESETURL]", m_strCodesetSTB);
			return xml;
		}
		
		/// <summary>
		/// The service must be started before the box is initialized. On any failure the service
		/// is stopped and m_SetTopBox is null, so the next TuneToChannel tries Start again.
		/// </summary>
		public void Start()
		{
			try 
			{
				m_IRM = new IRService.IRServiceManager();
				if (m_IRM == null) 
				{
					log.Debug("MCIR::Start create IRService.IRServiceManager() failed");
					return;
				}
				m_IRM.Start();
				m_SetTopBox = new IRService.CSetTopBox();
				m_SetTopBox.Initialize(buildXml());
				log.Debug("using codeset " + m_strCodesetSTB);
			}
			catch (Exception e) 
			{
				log.Error("",e);
				if (m_IRM != null)
					Stop();
			}
		}
		public void Stop() 
		{
			try 
			{
				// The box is cleared before the manager stops, so it stays null even if Stop
				// throws. The next TuneToChannel call then retries Start.
				m_SetTopBox = null;
				m_IRM.Stop();
				m_IRM = null;
			}
			catch (Exception e)
			{
				log.Error("",e);
			}
		}
		public void TuneToChannel(int channel)
		{
			if (m_SetTopBox == null)
				Start();
			try 
			{   
				// Start catches its own exceptions, so success is checked again here rather than
				// assumed.
				if (m_SetTopBox == null)
				{
					log.Error("can't create ISetopBox");
					return;
				}
				m_SetTopBox.TuneToChannel(channel);
			}
			catch (Exception e) 
			{
				log.Error("",e);
			}
		}
	}
}
