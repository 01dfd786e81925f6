using System;
using System.IO;
using System.Text.RegularExpressions;
using ValraTix;
using Xunit;

namespace ValraTix.Tests
{
	public class TuneTests
	{
		[Fact]
		public void TuneSendsPaddedKeysAndRestartsAfterStop()
		{
			Environment.SetEnvironmentVariable("ProgramData", null);
			SettingsTests.SetRegistry(2, 3, 1);
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				MCIR ir = new MCIR();
				ir.TuneToChannel(5);
				ir.Stop();
				ir.TuneToChannel(7);
			}
			finally
			{
				Console.SetOut(console);
			}
			string text = output.ToString();
			Assert.Contains("IR keys: 0 0 5 Enter (codeset http://codesets/registry)", text);
			Assert.Contains("IR service stopped", text);
			Assert.Contains("IR keys: 0 0 7 Enter", text);
			Assert.Equal(2, Regex.Matches(text, "IR service started").Count);
		}
	}
}
