/*
 * Runs ValraTix.exe as a separate Mono process and checks its standard output and exit code. Start
 * builds a fresh registry folder, adding the HasSetTopBox value only when asked, and launches the
 * program. Output must follow each Start, because it waits for the exit and returns the text
 * collected since launch. Post and PostWhenUp send window messages through PostMessage.exe to the
 * window titled ValraTixMessage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ValraTix.Tests
{
	/// <summary>
	/// Starts ValraTix.exe under Mono, each run with a registry folder of its own, and sends it
	/// window messages through the PostMessage stand-in.
	/// </summary>
	public class ProgramTests
	{
		const string OrbTV = "software/orb networks/orb/orbtv";
		static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		private Process program;
		private Task<string> output;

		private void Start(string key, bool hasSetTopBox)
		{
			// MONO_REGISTRY_PATH below points Mono's registry at this new folder, so each run sees
			// only the key created here.
			string registry = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(registry, "LocalMachine", key));
			if (hasSetTopBox)
				File.WriteAllText(Path.Combine(registry, "LocalMachine", key, "values.xml"), "<values><value name=\"HasSetTopBox\" type=\"int\">1</value></values>");
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "ValraTix.exe") + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
			// ProgramData is the folder that ehshell.config is looked up in, as SettingsTests
			// shows.
			start.EnvironmentVariables["ProgramData"] = Path.Combine(Bin, "../../../../stubs/ProgramData");
			program = Process.Start(start);
			// Reading starts at once so the child process never blocks on a full output pipe.
			output = program.StandardOutput.ReadToEndAsync();
		}

		private string Output()
		{
			if (!program.WaitForExit(10000))
				program.Kill();
			return output.Result;
		}

		private static int Post(string msg, int wParam)
		{
			Process post = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "PostMessage.exe") + "\" ValraTixMessage " + msg + " " + wParam) { UseShellExecute = false });
			post.WaitForExit();
			return post.ExitCode;
		}

		/// <summary>
		/// Posts once the program's window is up, for at most five seconds.
		/// </summary>
		private void PostWhenUp(string msg, int wParam)
		{
			// Post returns 1 until the window exists. Twenty tries 250 ms apart give about five
			// seconds, and a program that has already exited fails at once.
			for (int tries = 0; Post(msg, wParam) != 0; tries++)
			{
				Assert.True(tries < 20 && !program.HasExited, "no window titled ValraTixMessage");
				Thread.Sleep(250);
			}
		}

		[Fact]
		public void StartsOnlyWithASetTopBox()
		{
			Start("software", false);
			Assert.True(program.WaitForExit(10000));
			Assert.DoesNotContain("ERROR", Output());

			Start(OrbTV, false);
			Assert.True(program.WaitForExit(10000));
			Assert.Contains("ERROR ValraTix.CValraTix", Output());

			Start("software/wow6432node/orb networks/orb/orbtv", true);
			PostWhenUp("0x12", 0);
			Output();
			Assert.Equal(0, program.ExitCode);
		}

		[Fact]
		public void TunesEachPostedChannelAndStopsOnQuit()
		{
			Start(OrbTV, true);
			PostWhenUp("0x401", 5);
			Assert.Equal(0, Post("0x401", 123));
			Assert.Equal(0, Post("0x12", 0));
			string text = Output();
			Assert.Equal(0, program.ExitCode);
			Assert.Contains("IR keys: 0 0 5 Enter (codeset http://codesets/ehshell)", text);
			Assert.Contains("IR keys: 1 2 3 Enter", text);
			// Two tunes start the IR service only once, so the box is kept between them.
			Assert.Equal(1, Regex.Matches(text, "IR service started").Count);
			Assert.Contains("IR service stopped", text);
		}
	}
}
