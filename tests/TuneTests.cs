/*
 * Runs MCIR's TuneToChannel against the printing IR classes using registry settings only. It
 * captures console output to check the keys sent and to count how often the service starts.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using ValraTix;
using Xunit;

namespace ValraTix.Tests
{
	public class TuneTests
	{
		[Fact]
		public void TuneSendsPaddedKeysAndRestartsAfterStopOrFailure()
		{
			Environment.SetEnvironmentVariable("ProgramData", null);
			// cDigits 3 with fEnter 1 pads channel 5 to 0 0 5, followed by Enter.
			SettingsTests.SetRegistry(2, 3, 1);
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			string text;
			try
			{
				MCIR ir = new MCIR();
				ir.TuneToChannel(5);
				ir.Stop();
				ir.TuneToChannel(7);
				text = output.ToString();
				output.GetStringBuilder().Clear();

				// A box that fails to initialize is not kept, so the next tune starts it again.
				Registry.LocalMachine.OpenSubKey(SettingsTests.Settings + "RecorderSettings0", true).SetValue("strCodesetSTB", "http://codesets/registry?brand=1&model=2");
				ir = new MCIR();
				ir.TuneToChannel(5);
				ir.TuneToChannel(7);
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("IR keys: 0 0 5 Enter (codeset http://codesets/registry)", text);
			Assert.Contains("IR service stopped", text);
			Assert.Contains("IR keys: 0 0 7 Enter", text);
			// One start comes from the first tune and one from the tune after Stop.
			Assert.Equal(2, Regex.Matches(text, "IR service started").Count);
			// Both tunes start the service, because the box that failed is set up again.
			Assert.Equal(2, Regex.Matches(output.ToString(), "IR service started").Count);
		}
	}
}
