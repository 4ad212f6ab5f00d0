/*
 * Keeps the bf2.exe location and a server password, stores launch options under
 * HKCU\Software\BF2AutoLoader, and starts the game so it joins a chosen server. ConfigGame writes
 * the options that LaunchGame reads back from the same key. When the executable path is unset,
 * LaunchGame opens the configuration instead of launching. requestServerPassword supplies the
 * password that LaunchGame appends for protected servers. updateMovieFileName toggles the intro
 * videos before each start.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace BF2AutoLoader
{
	/// <summary>
	/// Functions related to launching game, config game, etc.
	/// </summary>
	public class CGame
	{
		/// <summary>
		/// Set by ConfigGame or the Bf2Path setter. LaunchGame treats null, a blank path or a file
		/// that no longer exists as unset.
		/// </summary>
		private FileInfo bf2Path;
		/// <summary>
		/// Stays null until requestServerPassword or the setter assigns it. LaunchGame appends it
		/// only for servers whose Password flag is true.
		/// </summary>
		private string serverPassword;
		
		public CGame() {
			this.serverPassword = null;
		}
		
		/// <summary>
		/// Shows ConfigForm modally. Only on OK are the chosen values copied into the registry;
		/// cancelling just closes the form.
		/// </summary>
		public void ConfigGame() {
			ConfigForm config = new ConfigForm();
			if(config.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				this.bf2Path = config.BF2Path;
				RegistryKey prog;
				prog = Registry.CurrentUser.CreateSubKey("Software\\BF2AutoLoader");
				// When no executable was chosen, the path value is not written, so any earlier
				// stored path stays in place.
				if(this.bf2Path != null)
					prog.SetValue("bf2Path", this.bf2Path.FullName);
				// Booleans are stored as their ToString text, "True" or "False", which LaunchGame
				// turns back into bools with Convert.ToBoolean.
				prog.SetValue("disableIntro", config.DisableIntro.ToString());
				prog.SetValue("closeProgWhenStart", config.CloseProgWhenStart.ToString());
				prog.SetValue("additionalArguments", config.AdditionalArguments);
				prog.Flush();
				prog.Close();
				config.Close();
			} else
				config.Close();
		}
		
		public void LaunchGame(CServer server2Join) {
			//The password stuff.
			string strPass = "";
			// Reopens the configuration instead of launching. The user has to trigger LaunchGame
			// again after choosing a path.
			if(this.bf2Path == null || this.bf2Path.FullName.Trim() == "" || !File.Exists(this.bf2Path.ToString())) {
				System.Windows.Forms.MessageBox.Show("bf2.exe location not set", "Error", System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Error);
				this.ConfigGame();
				return;
			}
			if(server2Join.Password)
				strPass = " +password " + this.serverPassword;
			
			RegistryKey prog = Registry.CurrentUser.CreateSubKey("Software\\BF2AutoLoader");
			string _additionalArguments = prog.GetValue("additionalArguments").ToString();
			// Intro videos are renamed before the process starts, so the game sees the chosen
			// state at startup.
			this.updateMovieFileName(Convert.ToBoolean(prog.GetValue("disableIntro").ToString()));
			// Changes the working directory of this whole program to the game folder before
			// starting the game.
			Environment.CurrentDirectory = this.bf2Path.DirectoryName;
			// With Hostport 16567, empty additional arguments and password pw, the arguments are
			// +joinServer, the Ip, +port 16567, two spaces, then +password pw.
			System.Diagnostics.Process.Start(this.bf2Path.FullName, "+joinServer " + server2Join.Ip + " +port " + server2Join.Hostport + " " + _additionalArguments + strPass);
                        // When closeProgWhenStart is True, the whole program exits right after
                        // starting the game.
                        if (Convert.ToBoolean((prog.GetValue("closeProgWhenStart").ToString()))) {
                            System.Environment.Exit(0);
                        }
			prog.Close();
		}	

        /// <summary>
        /// Lets the user pick only a file named bf2.exe. Returns null when the dialog is cancelled.
        /// </summary>
        public static FileInfo selectBf2Exe()
		{
            System.Windows.Forms.OpenFileDialog fileBrowse;
			fileBrowse = new System.Windows.Forms.OpenFileDialog ();
			fileBrowse.Filter ="Battlefield2 executable (bf2.exe)|bf2.exe";
			if(fileBrowse.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				return new FileInfo(fileBrowse.FileName);
			} else
				return null;
		}
		
		/// <summary>
		/// Cancelling the dialog keeps the previous password.
		/// </summary>
		public void requestServerPassword()
		{
			ServerPasswordForm serverPasswordForm = new ServerPasswordForm();
			if (serverPasswordForm.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				this.serverPassword = serverPasswordForm.Password;
			}
		}
		
		/// <summary>
		/// Rename the file mods\bf2\Movies\* to bik or bck.
		/// The game read only the bik files to play the game introduction.
		/// We need this function to be able to skip the video.
		/// </summary>
		/// <param name="desactiveIntro">
		/// Want to desactivate the video ?
		/// </param>
		private void updateMovieFileName(bool desactiveIntro)
		{
			// Renaming .bik to .bck hides the intro movies, and the else branch renames every .bck
			// back to .bik. Only the last extension changes, so a.b.bik becomes a.b.bck.
			if (desactiveIntro) {
				DirectoryInfo directory;
				FileInfo[] files;
				// The Movies folder is located relative to the folder of bf2.exe.
				directory = new DirectoryInfo(this.bf2Path.DirectoryName+"\\mods\\bf2\\Movies\\");
				files = directory.GetFiles("*.bik");
				foreach(FileInfo aFile in files)
				{
					//Sadly, we cannot rename some video because the game do refer to some specifics file (bad developement style of DICE -_-)
					if (aFile.Name != "menu.bik" && aFile.Name != "menu_loggedin.bik")
						File.Move(aFile.FullName, aFile.DirectoryName + "\\" + aFile.Name.Substring(0, aFile.Name.LastIndexOf('.')) + ".bck");
				}
			} else {
				DirectoryInfo directory;
				FileInfo[] files;
				directory = new DirectoryInfo(this.bf2Path.DirectoryName+"\\mods\\bf2\\Movies\\");
				files = directory.GetFiles("*.bck");
				foreach(FileInfo aFile in files)
				{
					File.Move(aFile.FullName, aFile.DirectoryName + "\\" + aFile.Name.Substring(0, aFile.Name.LastIndexOf('.')) + ".bik");
				}
			}
		}
		
		public FileInfo Bf2Path {
			get {
				return this.bf2Path;
			}
			set {
				this.bf2Path = value;
			}
		}

        public string ServerPassword {
            get { return serverPassword; }
            set { serverPassword = value; }
        }
	}
}
