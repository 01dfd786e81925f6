/*
 * Checks how MCIR picks its set-top-box settings and how buildXml turns them into stb XML. It uses
 * the six values from ehshell.config under ProgramData when all of them are there, and otherwise
 * the TVConfig and RecorderSettings0 registry values. Both tests change the process's registry and
 * its ProgramData variable, which is why parallel test runs are turned off.
 */
using System;
using System.IO;
using Microsoft.Win32;
using ValraTix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValraTix.Tests
{
	public class SettingsTests
	{
		internal const string Settings = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Media Center\\Settings\\";

		/// <summary>
		/// Sets the TVConfig and RecorderSettings0 values that readMCEConfig falls back to.
		/// </summary>
		internal static void SetRegistry(int iVideoSource, int cDigits, int fEnter)
		{
			// Removing the whole Settings tree first keeps values from an earlier test out, and
			// false lets the call pass when the tree is absent.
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
			// With no ProgramData the config file can't be found, so only the registry is read.
			Environment.SetEnvironmentVariable("ProgramData", null);
			SetRegistry(4, 3, 1);
			MCIR ir = new MCIR();
			Assert.Equal(4, ir.getInputSource());
			// cDigits 3 becomes numdigits 3 and fEnter 1 becomes useenter true, while keyinterval
			// is 200 in every case shown.
			Assert.Equal("<stb>\r\n<keyinterval>200</keyinterval>\r\n<useenter>true</useenter>\r\n<numdigits>3</numdigits>\r\n<codeseturl>http://codesets/registry</codeseturl>\r\n</stb>", ir.buildXml());

			// A missing RecorderSettings0 value ends the registry read; the TVConfig values stand.
			Registry.LocalMachine.OpenSubKey(Settings + "RecorderSettings0", true).DeleteValue("cDigits");
			ir = new MCIR();
			Assert.Equal(4, ir.getInputSource());
			// useenter falls to false even though fEnter is still 1 in the registry.
			Assert.Contains("<useenter>false</useenter>", ir.buildXml());
		}

		[Fact]
		public void ConfigFileSettingsComeBeforeTheRegistry()
		{
			SetRegistry(4, 3, 1);
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string file = Path.Combine(dir, "Microsoft", "eHome", "ehshell.config");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			// The six values sit three elements deep under STBSettings and are still found.
			string config = "<ehshell><STBSettings><a><b><c>{0}</c></b></a></STBSettings></ehshell>";
			string values = "<iVideoSource>2</iVideoSource><fHasSTB>1</fHasSTB><cDigits>5</cDigits><fEnter>0</fEnter><fHasSTBRemote>1</fHasSTBRemote><strCodesetSTB>http://codesets/file</strCodesetSTB>";
			Environment.SetEnvironmentVariable("ProgramData", dir);
			try
			{
				File.WriteAllText(file, String.Format(config, values));
				MCIR ir = new MCIR();
				Assert.Equal(2, ir.getInputSource());
				Assert.Equal("<stb>\r\n<keyinterval>200</keyinterval>\r\n<useenter>false</useenter>\r\n<numdigits>5</numdigits>\r\n<codeseturl>http://codesets/file</codeseturl>\r\n</stb>", ir.buildXml());

				// With one of the six values missing from the file, the registry values stand.
				File.WriteAllText(file, String.Format(config, values.Replace("<fHasSTBRemote>1</fHasSTBRemote>", "")));
				ir = new MCIR();
				// iVideoSource is 4 from the registry, not 2 from the file, so the file's
				// remaining values are not mixed in.
				Assert.Equal(4, ir.getInputSource());
				Assert.Contains("<codeseturl>http://codesets/registry</codeseturl>", ir.buildXml());
			}
			finally
			{
				Environment.SetEnvironmentVariable("ProgramData", null);
			}
		}
	}
}
