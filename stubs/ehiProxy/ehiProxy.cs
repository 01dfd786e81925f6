// A stand-in for the media center's IR service and the IR blaster it drives, a device that
// can't be had here. It prints what it would do instead of sending infrared keys.
using System;
using System.Xml;

namespace ehiProxy
{
	public interface IIRServiceManager
	{
		void Start();
		void Stop();
	}

	public interface ISetTopBox
	{
		void Initialize(string xml);
		void TuneToChannel(int channel);
	}
}

namespace IRService
{
	public class IRServiceManager : ehiProxy.IIRServiceManager
	{
		public void Start()
		{
			Console.WriteLine("IR service started");
		}
		public void Stop()
		{
			Console.WriteLine("IR service stopped");
		}
	}

	public class CSetTopBox : ehiProxy.ISetTopBox
	{
		private XmlDocument m_Settings = new XmlDocument();

		public void Initialize(string xml)
		{
			m_Settings.LoadXml(xml);
		}
		/// <summary>
		/// Prints the keys it would send: the channel's digits padded with zeros to numdigits,
		/// then Enter when useenter is true.
		/// </summary>
		public void TuneToChannel(int channel)
		{
			XmlNode stb = m_Settings["stb"];
			string digits = channel.ToString().PadLeft(Int32.Parse(stb["numdigits"].InnerText), '0');
			string keys = String.Join(" ", digits.ToCharArray());
			if (stb["useenter"].InnerText == "true")
				keys += " Enter";
			Console.WriteLine("IR keys: " + keys + " (codeset " + stb["codeseturl"].InnerText + ")");
		}
	}
}
