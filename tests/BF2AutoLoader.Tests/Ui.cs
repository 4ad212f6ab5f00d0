using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using StandIns;
using Xunit;

namespace BF2AutoLoader.Tests
{
	/// <summary>The stand-ins, started once for the whole run, and the settings they store.</summary>
	public static class Stand
	{
		public const int WebPort = 18181;
		public static readonly string Url = "http://127.0.0.1:" + WebPort + "/";
		private static WebService web;
		private static string serversFile;

		public static WebService Web { get { Ensure(); return web; } }

		public static string ServersFile { get { Ensure(); return serversFile; } }

		public static string Beside(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
		}

		private static void Ensure()
		{
			lock (typeof(Stand)) {
				if (web != null)
					return;
				serversFile = Path.Combine(NewFolder(), "servers.txt");
				File.Copy(Beside("servers.txt"), serversFile);
				web = StandIns.Program.Start(WebPort, "", serversFile);
			}
		}

		/// <summary>Settings as an installed copy holds them before its first login.</summary>
		public static void Reset()
		{
			Ensure();
			File.WriteAllText(serversFile, File.ReadAllText(Beside("servers.txt")));
			if (Registry.CurrentUser.OpenSubKey("Software\\BF2AutoLoader") != null)
				Registry.CurrentUser.DeleteSubKeyTree("Software\\BF2AutoLoader");
			StandIns.Program.StoreSettings(WebPort);
		}

		public static string Call(string action, params object[] args)
		{
			var form = new System.Collections.Specialized.NameValueCollection { { "action", action } };
			for (int i = 0; i < args.Length; i++)
				form.Add("arg" + i, args[i].ToString());
			return Web.Answer(form);
		}

		/// <summary>A new user of the web stand-in with these favourites; returns its id.</summary>
		public static int User(string name, string password, params string[] servers)
		{
			int id = Convert.ToInt32(Call("signin", name, password));
			if (servers.Length > 0)
				Call("addServerWithPort", id, String.Join("|", servers));
			return id;
		}

		public static void Remember(string name, string password, bool remember)
		{
			RegistryKey prog = Registry.CurrentUser.CreateSubKey("Software\\BF2AutoLoader");
			prog.SetValue("username", name);
			prog.SetValue("password", password);
			prog.SetValue("remember", remember.ToString());
			prog.Close();
		}

		public static void Set(string name, string value)
		{
			RegistryKey prog = Registry.CurrentUser.CreateSubKey("Software\\BF2AutoLoader");
			prog.SetValue(name, value);
			prog.Close();
		}

		/// <summary>The values Configuration stores, as CGame.LaunchGame reads them.</summary>
		public static void Configure(string bf2Path, bool disableIntro, string arguments)
		{
			Set("bf2Path", bf2Path);
			Set("disableIntro", disableIntro.ToString());
			Set("closeProgWhenStart", false.ToString());
			Set("additionalArguments", arguments);
		}

		public static string Get(string name)
		{
			RegistryKey prog = Registry.CurrentUser.OpenSubKey("Software\\BF2AutoLoader");
			return prog == null ? null : Convert.ToString(prog.GetValue(name));
		}

		/// <summary>Changes one key of game server <paramref name="index"/>'s reply in the data file.</summary>
		public static void SetServerKey(int index, string key, string value)
		{
			string[] lines = File.ReadAllLines(ServersFile);
			int n = -1;
			for (int i = 0; i < lines.Length; i++) {
				if (lines[i].Trim() == "" || lines[i].StartsWith("#") || ++n != index)
					continue;
				string[] parts = lines[i].Split('\\');
				for (int k = 1; k + 1 < parts.Length; k += 2)
					if (parts[k] == key)
						parts[k + 1] = value;
				lines[i] = String.Join("\\", parts);
			}
			File.WriteAllLines(ServersFile, lines);
		}

		public static string Server(int index)
		{
			return "127.0.0.1:" + (GameServers.FirstPort + index);
		}

		/// <summary>A copy of the game stand-in with its movies in a new folder; returns bf2.exe's path.</summary>
		public static string GameFolder()
		{
			string folder = NewFolder();
			File.Copy(Beside("bf2.exe"), Path.Combine(folder, "bf2.exe"));
			string movies = Path.Combine(folder, "mods", "bf2", "Movies");
			Directory.CreateDirectory(movies);
			foreach (string movie in Directory.GetFiles(Path.Combine(Beside("mods"), "bf2", "Movies")))
				File.Copy(movie, Path.Combine(movies, Path.GetFileName(movie)));
			return Path.Combine(folder, "bf2.exe");
		}

		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "bf2al-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static string WaitForFile(string path, int ms = 15000)
		{
			for (int waited = 0; waited < ms; waited += 100) {
				// The recorder creates the log before it writes to it.
				if (File.Exists(path) && new FileInfo(path).Length > 0)
					return File.ReadAllText(path);
				Thread.Sleep(100);
			}
			throw new TimeoutException(path + " never appeared");
		}
	}

	/// <summary>
	/// Shows a form on the one UI thread of the test run (WinForms under Mono wants a single UI
	/// thread) and lets the test act on it as a user would: click, read, answer dialogs.
	/// </summary>
	public class App : IDisposable
	{
		public Form Main;
		private static Control marshal;
		/// <summary>What the UI thread threw since the last check; without a handler Mono ends Application.Run.</summary>
		private static Exception uiFailure;
		/// <summary>Set when Main runs on a thread of its own; Do and Post then act on that thread.</summary>
		private readonly bool ownThread;

		/// <param name="ownThread">
		/// Runs the form as a caller's Main does: Application.Run on a new thread with no form yet.
		/// Under Mono every UI context posts to the first UI thread of the application domain, so
		/// call it in a domain where no other App has started.
		/// </param>
		public App(Func<Form> create, bool ownThread = false)
		{
			this.ownThread = ownThread;
			lock (typeof(App)) {
				if (marshal == null && !ownThread) {
					ManualResetEvent ready = new ManualResetEvent(false);
					StartUiThread(() => {
						marshal = new Control();
						marshal.CreateControl();
						ready.Set();
						Application.Run();
					});
					ready.WaitOne();
				}
			}
			uiFailure = null;
			Exception failure = null;
			bool created = false;
			if (ownThread) {
				StartUiThread(() => {
					try {
						Main = create();
					} catch (Exception e) {
						failure = e;
						created = true;
						return;
					}
					Main.HandleCreated += (s, e) => created = true;
					Application.Run(Main);
				});
			} else {
				// Posted, not waited on: showing a form may open a modal dialog the test answers.
				Post(() => {
					try {
						Main = create();
					} catch (Exception e) {
						failure = e;
					}
					created = true;
					if (Main != null)
						Main.Show();
				});
			}
			for (int waited = 0; !created && waited < 30000; waited += 10)
				Thread.Sleep(10);
			if (failure != null)
				throw failure;
		}

		/// <summary>Runs <paramref name="body"/> on a new STA thread whose UI failures Do reports.</summary>
		private static void StartUiThread(ThreadStart body)
		{
			Thread thread = new Thread(() => {
				Application.ThreadException += (s, e) => uiFailure = e.Exception;
				body();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>MainForm started as MainForm.Main starts it.</summary>
		public static App MainWindow()
		{
			return new App(() => new MainForm());
		}

		private Control Target { get { return ownThread ? Main : marshal; } }

		public T Do<T>(Func<T> f)
		{
			if (!Target.InvokeRequired)
				return f();
			IAsyncResult done = Target.BeginInvoke(f);
			for (int waited = 0; !done.IsCompleted; waited += 10) {
				if (waited > 30000)
					throw new TimeoutException("The UI thread did not answer within 30 s");
				Thread.Sleep(10);
			}
			T result = (T)Target.EndInvoke(done);
			Exception thrown = Interlocked.Exchange(ref uiFailure, null);
			if (thrown != null)
				throw new InvalidOperationException("The UI thread threw", thrown);
			return result;
		}

		public void Do(Action a)
		{
			Do(() => { a(); return true; });
		}

		/// <summary>For an action that opens a modal dialog: does not wait for it to end.</summary>
		public void Post(Action a)
		{
			Target.BeginInvoke(a);
		}

		public T Get<T>(string field)
		{
			return Field<T>(Main, field);
		}

		public static T Field<T>(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType) {
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		/// <summary>Raises a control's event the way a user's action does (OnClick, OnDoubleClick...).</summary>
		public static void Raise(Control c, string onEvent, EventArgs e)
		{
			c.GetType().GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
		}

		public void Until(Func<bool> condition, string what, int ms = 20000)
		{
			for (int waited = 0; waited < ms; waited += 100) {
				if (Do(condition))
					return;
				Thread.Sleep(100);
			}
			throw new TimeoutException("Timed out waiting for " + what);
		}

		public Form[] OpenForms()
		{
			return Do(() => Application.OpenForms.Cast<Form>().Where(f => f.Visible && !f.IsDisposed).ToArray());
		}

		public T WaitFor<T>(int ms = 20000) where T : Form
		{
			T found = null;
			Until(() => (found = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible)) != null, typeof(T).Name, ms);
			return found;
		}

		public static bool IsMessageBox(Form f)
		{
			return f.GetType().Name == "MessageBoxForm";
		}

		/// <summary>Waits for a message box, answers it and returns its text.</summary>
		public string Answer(DialogResult result, int ms = 20000)
		{
			Form box = null;
			Until(() => (box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && IsMessageBox(f))) != null, "a message box", ms);
			string text = Do(() => Field<string>(box, "msgbox_text"));
			Do(() => { box.DialogResult = result; });
			Until(() => !box.Visible, "the message box to close");
			return text;
		}

		public void Dispose()
		{
			Action[] steps = {
				() => {
					foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToArray()) {
						if (f == Main)
							continue;
						if (f.Modal)
							f.DialogResult = DialogResult.Cancel;
						else
							f.Close();
					}
				},
				() => Main.Close()
			};
			foreach (Action step in steps) {
				try {
					IAsyncResult done = Target.BeginInvoke(step);
					for (int waited = 0; !done.IsCompleted && waited < 3000; waited += 10)
						Thread.Sleep(10);
				} catch (Exception) {
				}
			}
		}
	}
}
