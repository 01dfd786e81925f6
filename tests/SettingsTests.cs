using System;
using Microsoft.Win32;
using ValraTix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValraTix.Tests
{
	public class SettingsTests
	{
		const string Settings = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Media Center\\Settings\\";

		/// <summary>
		/// Sets the TVConfig and RecorderSettings0 values that readMCEConfig falls back to.
		/// </summary>
		internal static void SetRegistry(int iVideoSource, int cDigits, int fEnter)
		{
			Registry.LocalMachine.DeleteSubKeyTree(Settings, false);
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Settings + "TVConfig"))
			{
				key.SetValue("fHasSTB", 1);
				key.SetValue("iVideoSource", iVideoSource);
			}
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Settings + "RecorderSettings0"))
			{
				key.SetValue("cDigits", cDigits);
				key.SetValue("fEnter", fEnter);
				key.SetValue("fHasSTBRemote", 1);
				key.SetValue("strCodesetSTB", "http://codesets/registry");
			}
		}

		[Fact]
		public void RegistrySettingsWhenTheConfigFileCannotBeRead()
		{
			Environment.SetEnvironmentVariable("ProgramData", null);
			SetRegistry(4, 3, 1);
			MCIR ir = new MCIR();
			Assert.Equal(4, ir.getInputSource());
			Assert.Equal("<stb>\r\n<keyinterval>200</keyinterval>\r\n<useenter>true</useenter>\r\n<numdigits>3</numdigits>\r\n<codeseturl>http://codesets/registry</codeseturl>\r\n</stb>", ir.buildXml());

			// A missing RecorderSettings0 value ends the registry read; the TVConfig values stand.
			Registry.LocalMachine.OpenSubKey(Settings + "RecorderSettings0", true).DeleteValue("cDigits");
			ir = new MCIR();
			Assert.Equal(4, ir.getInputSource());
			Assert.Contains("<useenter>false</useenter>", ir.buildXml());
		}
	}
}
