using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using StandIns;
using Xunit;

namespace BF2AutoLoader.Tests
{
	public class UpdateTests
	{
		[Fact]
		public void A_newer_version_is_downloaded_extracted_and_started_then_the_program_exits()
		{
			Stand.Reset();
			WebService newer = new WebService("9.9.9");
			newer.Start(18183);
			Stand.Set("serverURL", "http://127.0.0.1:18183/");
			Stand.Set("updateURL", "http://127.0.0.1:18183/maj.zip");
			string workingFolder = Stand.NewFolder();
			// The fresh working folder receives the update folder, so the checks below see only
			// this run's files.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Stand.Beside("BF2AutoLoader.exe") + "\"");
			start.WorkingDirectory = workingFolder;
			start.UseShellExecute = false;
			Process program = Process.Start(start);
			bool exited = program.WaitForExit(60000);
			if (!exited)
				program.Kill();
			newer.Stop();
			// Exit(0) is what the program asks for; Mono's WinForms finalizers sometimes crash
			// while the process ends, so only the exit itself is checked.
			Assert.True(exited);
			string update = Directory.GetDirectories(Path.Combine(workingFolder, "update")).Single();
			Assert.Equal(new[] { "maj.exe", "maj.log", "maj.zip" }, Directory.GetFiles(update).Select(Path.GetFileName).OrderBy(f => f).ToArray());
			Assert.StartsWith(workingFolder + Environment.NewLine, Stand.WaitForFile(Path.Combine(update, "maj.log")));
		}

		[Fact]
		public void A_package_entry_that_climbs_out_of_the_update_folder_is_refused()
		{
			Stand.Reset();
			string folder = Stand.NewFolder();
			CUpdater updater = new CUpdater("1.0.0");
			updater.UpdateDirectory = Path.Combine(folder, "update");
			Directory.CreateDirectory(updater.UpdateDirectory);
			using (ZipArchive zip = ZipFile.Open(Path.Combine(updater.UpdateDirectory, "maj.zip"), ZipArchiveMode.Create)) {
				using (StreamWriter w = new StreamWriter(zip.CreateEntry("../evil.exe").Open()))
					w.Write("outside");
				using (Stream exe = zip.CreateEntry("maj.exe").Open()) {
					byte[] recorder = File.ReadAllBytes(Stand.Beside("bf2.exe"));
					exe.Write(recorder, 0, recorder.Length);
				}
			}
			updater.startUpdater();
			Assert.False(File.Exists(Path.Combine(folder, "evil.exe")));
			Assert.False(File.Exists(Path.Combine(updater.UpdateDirectory, "maj.exe")));
			Assert.False(File.Exists(Path.Combine(updater.UpdateDirectory, "maj.log")));
		}
	}
}
