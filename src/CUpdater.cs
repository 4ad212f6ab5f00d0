/*
 * Compares a local version string with one fetched from the web service, whose address comes from
 * the registry value serverURL, and installs an update from a zip in a per-run folder. The
 * constructor builds that folder name and fetches the remote version right away. isUpdateNeeded
 * creates the folder when the two versions differ. startUpdater then unpacks maj.zip found there
 * and, if maj.exe was unpacked, runs it and exits the program. maj.zip must already be in the
 * folder before startUpdater runs, or nothing happens.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using Microsoft.Win32;

namespace BF2AutoLoader
{
	/// <summary>
	/// Checks for a newer version of the program and installs a downloaded update.
	/// </summary>
	public class CUpdater
	{
		/// <summary>
		/// Fallback returned by retreiveUpdateWebAdress when the registry holds no updateURL value.
		/// </summary>
		private const string latestVersionsUrl = "http://updates.example/maj.zip";
		private string localVersion;
		private string remoteVersion;
		private string updateDirectory;
		
		public CUpdater(string _localVersion)
		{
			// The parts are not zero-padded, so a time of 9:05:03 ends the folder name in _9-5-3.
			this.updateDirectory = Directory.GetCurrentDirectory() + "\\update\\" + DateTime.Now.Day + "-" + DateTime.Now.Month + "-" + DateTime.Now.Year + "_" + DateTime.Now.Hour + "-" + DateTime.Now.Minute + "-" + DateTime.Now.Second;
			this.localVersion = _localVersion;
			// This is a blocking web request during construction. Any failure leaves the remote
			// version null.
			this.remoteVersion = this.retreiveRemoteVersion();
		}
		
		public void startUpdater()
		{
			if (this.extractUpdate()) {
				this.startProcess();
			}
		}
		
		public string retreiveUpdateWebAdress()
		{
			RegistryKey prog = Registry.CurrentUser.OpenSubKey("Software\\BF2AutoLoader");
			// A missing key or a missing value falls back to the built-in address.
			object updateURL = prog == null ? null : prog.GetValue("updateURL");
			if (prog != null)
				prog.Close();
			if (updateURL != null)
				return updateURL.ToString();
			return latestVersionsUrl;
		}
		
		public bool isUpdateNeeded()
		{
			// Any difference between the two strings counts as needing an update, not only a
			// higher remote number. A null or empty remote version never does.
			if (this.remoteVersion == null || this.remoteVersion == "" || this.localVersion == this.remoteVersion)
				return false;
			
			Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\update\\");
			// Creates the per-run folder that extractUpdate later reads maj.zip from.
			Directory.CreateDirectory(this.updateDirectory);
			return true;
		}
		
		#region "Properties"
		public string UpdateDirectory
		{
			get { return this.updateDirectory; }
			set { this.updateDirectory = value; }
		}

		public string RemoteVersion
		{
			get { return this.remoteVersion; }
			set { this.remoteVersion = value; }
		}
		
		public string LocalVersion
		{
			get { return this.localVersion; }
			set { this.localVersion = value; }
		}
		#endregion
		
		
		private bool extractUpdate()
		{
			FileStream zipFile;
			FileStream outputFile = null;
			
			try {
				zipFile = File.OpenRead(this.updateDirectory + "\\maj.zip");
			} catch {
				return false;
			}
			
			ICSharpCode.SharpZipLib.Zip.ZipInputStream zipReader = null;
			try {
				zipReader = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(zipFile); 
				ICSharpCode.SharpZipLib.Zip.ZipEntry fileEntry;
				int size;
				byte[] data;
				// Every entry's full path must start with this base. An entry such as ..\x.exe
				// resolves outside it and stops extraction with false, leaving earlier entries
				// already written.
				string basePath = Path.GetFullPath(this.updateDirectory + "\\");
				while((fileEntry = zipReader.GetNextEntry()) != null)
				{
					// Copies each entry in 2048-byte chunks until Read returns 0.
					size = 2048;
					data = new byte[2048];
					string entryPath = Path.GetFullPath(this.updateDirectory + "\\" + fileEntry.Name);
					if (!entryPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) {
						zipReader.Close();
						zipFile.Close();
						return false;
					}
					outputFile = File.Create(entryPath);
					while((size = zipReader.Read(data, 0, data.Length)) > 0)
					{
						outputFile.Write(data, 0, size);
					}
					outputFile.Close();
				}
			} catch {
				if (outputFile != null)
					outputFile.Close();
				if (zipReader != null)
					zipReader.Close();
				zipFile.Close();
				return false;
			}
			zipReader.Close();
			zipFile.Close();
			
			return true;
		}
		
		private bool startProcess()
		{
			// Without maj.exe in the folder, nothing is started and the program keeps running.
			if(!File.Exists(this.updateDirectory + "\\maj.exe"))
				return false;
			Process.Start(this.updateDirectory + "\\maj.exe");
			// Ends this program right after starting the updater.
			Environment.Exit(0);
			return false;
		}
		
		private string retreiveRemoteVersion()
		{
			try {
				RegistryKey prog = Registry.CurrentUser.OpenSubKey("Software\\BF2AutoLoader");
				CWebWrapper req = new CWebWrapper();
				// A missing key or serverURL value throws here and is caught below, yielding null.
				string serverURL = prog.GetValue("serverURL").ToString();
				prog.Close();
				// The first '|'-separated field of the reply, trimmed, is taken as the remote
				// version.
				ArrayList reply = req.Request(serverURL, "retreiveLastVersion", null);
                if (reply != null)
                    return reply[0].ToString().Trim();
                else
                    return null;
			} catch {
				return null;
			}
		}

	}
}
