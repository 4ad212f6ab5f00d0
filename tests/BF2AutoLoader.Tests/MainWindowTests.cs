/*
 * Drives the main window started by App.MainWindow through login at start, the update and about
 * menus, the favourite server list with its details and refresh, launching the game, auto-join,
 * and error paths of the web and UDP helpers. Favourites creates a user whose favourites are the
 * given servers, logs in with remembered credentials and waits until every row is present. It
 * stores that user's id in lastUser, which later direct web calls need, so it must run first. A
 * click that opens a dialog is sent with Post and then handled with Answer or WaitFor, because the
 * click does not return while the dialog is open.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BF2AutoLoader.Tests
{
	public class MainWindowTests
	{
		private static bool LoggedIn(App app)
		{
			// Counts as logged in only when the label starts with "Logged in as" and all three
			// server buttons are enabled; callers poll this because login finishes after start.
			return app.Do(() => app.Get<Label>("lb_logged").Text.StartsWith("Logged in as") && app.Get<Button>("bt_addServer").Enabled
				&& app.Get<Button>("bt_refreshServer").Enabled && app.Get<Button>("bt_deleteServer").Enabled);
		}

		/// <summary>Fills the login dialog shown at start and presses OK.</summary>
		private static void SubmitLogin(App app, string username, string password)
		{
			LoginForm login = app.WaitFor<LoginForm>();
			app.Do(() => {
				App.Field<TextBox>(login, "tb_username").Text = username;
				App.Field<TextBox>(login, "tb_password").Text = password;
			});
			// Post, because pressing OK may open a message box that the caller then answers.
			app.Post(() => App.Field<Button>(login, "bt_ok").PerformClick());
		}

		[Fact]
		public void Login_remembered_at_start_otherwise_through_the_dialog()
		{
			Stand.Reset();
			Stand.User("remembered", "pw");
			Stand.Remember("remembered", "pw", true);
			using (App app = App.MainWindow()) {
				// Remembered credentials skip the dialog; a user with no favourites first gets the
				// "You dont have any server" message.
				Assert.Contains("You dont have any server", app.Answer(DialogResult.OK));
				app.Until(() => LoggedIn(app), "the remembered login");
				Assert.Equal("Logged in as remembered", app.Do(() => app.Get<Label>("lb_logged").Text));
			}

			// Unknown username: the dialog, then "sign in?" Yes signs in and logs in.
			Stand.Reset();
			using (App app = App.MainWindow()) {
				SubmitLogin(app, "newcomer", "pw");
				Assert.Contains("Username not found", app.Answer(DialogResult.Yes));
				Assert.Contains("You dont have any server", app.Answer(DialogResult.OK));
				app.Until(() => LoggedIn(app), "the new user's login");
				// The user created through the dialog now exists on the web service with that
				// password, so a direct login gives no error.
				Assert.DoesNotContain("error", Stand.Call("login", "newcomer", "pw"));
			}

			// Wrong password: the message, and not logged in.
			Stand.Reset();
			using (App app = App.MainWindow()) {
				SubmitLogin(app, "newcomer", "wrong");
				Assert.Contains("Password incorrect", app.Answer(DialogResult.OK));
				app.Until(() => app.Get<Label>("lb_logged").Text == "Not logged in", "the failed login");
				// None of the three server buttons may be enabled after a failed login.
				Assert.False(app.Do(() => app.Get<Button>("bt_addServer").Enabled || app.Get<Button>("bt_refreshServer").Enabled || app.Get<Button>("bt_deleteServer").Enabled));
			}
		}

		[Fact]
		public void Update_at_the_current_version_says_so_about_shows_the_version_and_a_download_shows_its_progress()
		{
			Stand.Reset();
			// A local web service reporting version 1.0.0 listens on port 18184 and is set as
			// serverURL.
			StandIns.WebService current = new StandIns.WebService("1.0.0");
			current.Start(18184);
			Stand.Set("serverURL", "http://127.0.0.1:18184/");
			// Nothing to fetch from: a wrong update check shows the download window, not a new program.
			Stand.Set("updateURL", "http://127.0.0.1:1/maj.zip");
			try {
				using (App app = App.MainWindow()) {
					LoginForm login = app.WaitFor<LoginForm>();
					// Cancelling the start-up login leaves the main window open and logged out.
					app.Do(() => App.Field<Button>(login, "bt_cancel").PerformClick());
					app.Until(() => app.Get<Label>("lb_logged").Text == "Not logged in", "the main window");

					app.Post(() => app.Get<MenuItem>("menuItem_update").PerformClick());
					// At the same version, the update check shows only this message and no
					// download window opens.
					Assert.Equal("You have the latest version of BF2AutoLoader.", app.Answer(DialogResult.OK));
					Assert.Empty(app.OpenForms().OfType<WebDownloadForm>());

					app.Post(() => app.Get<MenuItem>("menuItem_about").PerformClick());
					// The about box ends with the program's version on a line of its own.
					Assert.EndsWith(Environment.NewLine + "Version 1.0.0", app.Answer(DialogResult.OK));

					// An older program downloads; the service's plain answer holds no package, so nothing starts.
					Stand.Set("updateURL", "http://127.0.0.1:18184/");
					WebDownloadForm download = null;
					bool shownElsewhere = false;
					app.Do(() => {
						// Built as version 0.9.0, which is older than the service's, so it
						// downloads into a fresh folder.
						CUpdater older = new CUpdater("0.9.0");
						older.UpdateDirectory = Stand.NewFolder();
						download = new WebDownloadForm(older, (MainForm)app.Main);
						Thread ui = Thread.CurrentThread;
						// Flags any change to the percentage label made off the window's thread.
						App.Field<Label>(download, "lb_pourcent").TextChanged += (s, e) => shownElsewhere |= Thread.CurrentThread != ui;
						download.StartDownload();
					});
					// 100% means progress was reported right through to the end.
					app.Until(() => App.Field<Label>(download, "lb_pourcent").Text == "100%", "the download's progress");
					Assert.False(shownElsewhere, "The progress was shown from another thread than the window's");
				}
			} finally {
				// Stops the web service even when an assert above fails.
				current.Stop();
			}
		}

		/// <summary>A main window logged in at start (remembered) whose favourites are these servers.</summary>
		private static App Favourites(params string[] servers)
		{
			// A fresh name each call keeps tests from sharing favourites.
			string name = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// lastUser is static and overwritten on each call; it names the current test's user in
			// direct web calls.
			lastUser = Stand.User(name, "pw", servers);
			Stand.Remember(name, "pw", true);
			App app = App.MainWindow();
			app.Until(() => LoggedIn(app), "the login");
			// Rows appear before the servers answer, so only their count is awaited here.
			app.Until(() => List(app).Items.Count == servers.Length, "the favourites");
			return app;
		}

		private static int lastUser;

		private static ListView List(App app)
		{
			return app.Get<ListView>("lv_serverList");
		}

		private static string Cell(App app, int row, int column)
		{
			// Runs on the UI thread; the tests read column 0 as the host name, 1 as a non-negative
			// number, 2 as the map and 3 as players.
			return app.Do(() => List(app).Items[row].SubItems[column].Text);
		}

		private static string Text(App app, string field)
		{
			return app.Do(() => app.Get<Control>(field).Text);
		}

		private static void ClickRow(App app, int row)
		{
			app.Do(() => {
				List(app).Items[row].Selected = true;
				// Selecting alone does not fill the details, so the list's click handler is raised
				// as a user's click would raise it.
				App.Raise(List(app), "OnClick", EventArgs.Empty);
			});
		}

		private static void Click(App app, string button)
		{
			app.Post(() => app.Get<Button>(button).PerformClick());
		}

		[Fact]
		public void Favourites_show_each_servers_answer_and_keep_a_silent_one_unknown()
		{
			Stand.Reset();
			// The third entry points at a port where nothing answers.
			using (App app = Favourites(Stand.Server(0), Stand.Server(2), "127.0.0.1:29950")) {
				// Long host names get cut, so the first row only needs to start with "Full
				// Karkand".
				app.Until(() => Cell(app, 0, 0).StartsWith("Full Karkand") && Cell(app, 1, 0) == "Empty Night Server", "the answers");
				Assert.Equal(new[] { "Strike at Karkand", "16/16" }, new[] { Cell(app, 0, 2), Cell(app, 0, 3) });
				Assert.Equal(new[] { "Dalian Plant", "0/64" }, new[] { Cell(app, 1, 2), Cell(app, 1, 3) });
				Assert.True(Int32.Parse(Cell(app, 0, 1)) >= 0);
				Thread.Sleep(1000);
				// After a further second the silent server's row still shows only its address and
				// question marks.
				Assert.Equal(new[] { "127.0.0.1", "?", "?", "?" }, Enumerable.Range(0, 4).Select(c => Cell(app, 2, c)).ToArray());
			}
		}

		[Fact]
		public void Details_of_the_row_clicked_or_reached_by_keyboard_and_more_info()
		{
			Stand.Reset();
			using (App app = Favourites(Stand.Server(0), Stand.Server(1))) {
				ClickRow(app, 0);
				// The name label cuts a long name and ends it with an ellipsis.
				Assert.Equal("Full Karkand 24/7 Stand-in Server With A Rath...", Text(app, "lb_serverName"));
				Assert.Equal("Strike at Karkand", app.Do(() => app.Get<StatusBarPanel>("sbp_mapname").Text));
				Assert.Equal("16/16 players", app.Do(() => app.Get<StatusBarPanel>("sbp_players").Text));
				Assert.Equal("Spawn 15 s", app.Do(() => app.Get<StatusBarPanel>("sbp_spawntime").Text));
				string[] icons = { "pb_windows", "pb_linux", "pb_64bits", "pb_ranked", "pb_voiced", "pb_punkbuster", "pb_dedicated" };
				Func<bool[]> shown = () => app.Do(() => icons.Select(i => app.Get<PictureBox>(i).Visible).ToArray());
				// A dark box hides each flag's icon; a true flag takes its box away.
				Assert.Equal(new[] { true, false, false, false, false, false, false }, shown());

				app.Do(() => {
					List(app).Items[1].Selected = true;
					// A key release, not a click, moves the details to the selected second row.
					App.Raise(List(app), "OnKeyUp", new KeyEventArgs(Keys.Down));
				});
				Assert.Equal("Private Clan Server", Text(app, "lb_serverName"));
				Assert.Equal("Password ON", app.Do(() => app.Get<StatusBarPanel>("sbp_password").Text));
				Assert.Equal(new[] { false, true, false, true, true, true, false }, shown());

				app.Do(() => app.Get<MenuItem>("contextMenu_moreInfos").PerformClick());
				// More info opens ServerInfos, which must list every key: value pair of that
				// server's reply.
				ServerInfos infos = app.WaitFor<ServerInfos>();
				string text = app.Do(() => App.Field<TextBox>(infos, "tb_infos").Text);
				foreach (string pair in GameServersReply(1))
					Assert.Contains(pair, text);
			}
		}

		private static string[] GameServersReply(int index)
		{
			string reply = StandIns.GameServers.ReadReplies(Stand.ServersFile)[index];
			// A reply starts with a backslash, so Split yields an empty first part and then keys
			// at odd and values at even indexes; for example "\a\1\b\2" splits into "", a, 1, b,
			// 2, a length of 5, which gives two pairs: "a: 1" and "b: 2".
			string[] parts = reply.Split('\\');
			return Enumerable.Range(0, parts.Length / 2).Select(i => parts[2 * i + 1] + ": " + parts[2 * i + 2]).ToArray();
		}

		[Fact]
		public void Refresh_list_and_remove_server()
		{
			Stand.Reset();
			using (App app = Favourites(Stand.Server(0), Stand.Server(1), Stand.Server(2))) {
				app.Until(() => Cell(app, 1, 0) == "Private Clan Server", "the answers");
				Click(app, "bt_deleteServer");
				// Delete with nothing selected only shows a message.
				Assert.Equal("No server selected", app.Answer(DialogResult.OK));

				ClickRow(app, 1);
				Click(app, "bt_deleteServer");
				Assert.Contains("Private Clan Server", app.Answer(DialogResult.Yes));
				app.Until(() => List(app).Items.Count == 2, "the row to go");
				Assert.Equal("Empty Night Server", Cell(app, 1, 0));
				// The web service keeps the remaining two servers, joined by '|' in list order.
				Assert.Equal(Stand.Server(0) + "|" + Stand.Server(2), Stand.Call("getServerListWithPort", lastUser));
				// The window's own server list shrinks to match.
				Assert.Equal("2", app.Do(() => App.Field<System.Collections.ArrayList>(app.Main, "serverList").Count.ToString()));

				// Changing the host name the server answers with shows that refresh asks each
				// server again.
				Stand.SetServerKey(0, "hostname", "Renamed Server");
				Click(app, "bt_refreshServer");
				app.Until(() => List(app).Items.Count == 2 && Cell(app, 0, 0) == "Renamed Server", "the refreshed list");
				Assert.Equal("Empty Night Server", Cell(app, 1, 0));

				// A server that answers late, after a reload has put another server in its row.
				using (UdpClient slow = new UdpClient(new IPEndPoint(IPAddress.Loopback, 29962))) {
					// Takes one query, waits three seconds and only then answers, by which time
					// its row belongs to another server.
					Thread late = new Thread(() => {
						IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
						slow.Receive(ref from);
						Thread.Sleep(3000);
						byte[] reply = Encoding.ASCII.GetBytes("\\hostname\\Slow Server\\mapname\\Wake Island\\numplayers\\1\\maxplayers\\8");
						slow.Send(reply, reply.Length, from);
					});
					late.Start();
					Stand.Call("addServerWithPort", lastUser, "127.0.0.1:29962");
					Click(app, "bt_refreshServer");
					// Until it answers, the new row shows only the address.
					app.Until(() => List(app).Items.Count == 3 && Cell(app, 2, 0) == "127.0.0.1", "the list with the late server");
					// Swaps the slow server for another and reloads, so row 2 is reassigned before
					// the late reply arrives.
					Stand.Call("deleteServerWithPort", lastUser, "127.0.0.1", 29962);
					Stand.Call("addServerWithPort", lastUser, Stand.Server(1));
					Click(app, "bt_refreshServer");
					app.Until(() => Cell(app, 2, 0) == "Private Clan Server", "the reloaded list");
					late.Join();
					Thread.Sleep(1000);
					// The late reply must not overwrite the row now held by another server.
					Assert.Equal("Private Clan Server", Cell(app, 2, 0));
				}
			}
		}

		[Fact]
		public void Launch_configures_first_then_joins_with_password_warns_when_full_and_toggles_intro()
		{
			Stand.Reset();
			using (App app = Favourites(Stand.Server(0), Stand.Server(1), Stand.Server(2))) {
				// Launching leaves a .log beside this bf2.exe holding the working folder and the
				// arguments, and the asserts read that log.
				string bf2 = Stand.GameFolder();
				string log = Path.ChangeExtension(bf2, ".log");
				string movies = Path.Combine(Path.GetDirectoryName(bf2), "mods", "bf2", "Movies");
				app.Until(() => Cell(app, 2, 0) == "Empty Night Server", "the answers");

				ClickRow(app, 2);
				Click(app, "bt_launch");
				// Launching with no stored path warns first, then opens the configuration.
				Assert.Equal("bf2.exe location not set", app.Answer(DialogResult.OK));
				ConfigForm config = app.WaitFor<ConfigForm>();
				app.Do(() => {
					App.Field<TextBox>(config, "tb_bf2Path").Text = bf2;
					App.Field<CheckBox>(config, "cb_disableIntro").Checked = true;
					App.Field<TextBox>(config, "tb_additionalArguments").Text = "+fullscreen 0";
					App.Field<Button>(config, "bt_ok").PerformClick();
				});
				app.Until(() => !config.Visible, "Configuration to close");
				Assert.Equal(bf2, Stand.Get("bf2Path"));

				Click(app, "bt_launch");
				// Row 2 answers with port 16569, and the extra arguments follow the join
				// arguments.
				Assert.Equal(Path.GetDirectoryName(bf2) + Environment.NewLine + "+joinServer 127.0.0.1 +port 16569 +fullscreen 0" + Environment.NewLine, Stand.WaitForFile(log));
				// With the intro disabled, the two intro movies end in .bck instead of .bik, while
				// the menu movies stay as they are.
				Assert.Equal(new[] { "intro_dice.bck", "intro_ea.bck", "menu.bik", "menu_loggedin.bik" }, Directory.GetFiles(movies).Select(Path.GetFileName).OrderBy(f => f).ToArray());
				File.Delete(log);

				ClickRow(app, 1);
				// A double-click on the passworded server asks for the password, which is appended
				// last.
				app.Post(() => App.Raise(List(app), "OnDoubleClick", EventArgs.Empty));
				ServerPasswordForm password = app.WaitFor<ServerPasswordForm>();
				app.Do(() => {
					App.Field<TextBox>(password, "tb_password").Text = "secret";
					App.Field<Button>(password, "bt_done").PerformClick();
				});
				Assert.EndsWith("+joinServer 127.0.0.1 +port 16568 +fullscreen 0 +password secret" + Environment.NewLine, Stand.WaitForFile(log));
				File.Delete(log);

				ClickRow(app, 0);
				app.Post(() => app.Get<MenuItem>("contextMenu_join").PerformClick());
				// Row 0 is full at 16/16, so join warns instead of launching.
				Assert.Contains("The server you selected is full.", app.Answer(DialogResult.OK));

				// Configuration shows what was stored; with the intro back on, the movies come back.
				Click(app, "bt_config");
				config = app.WaitFor<ConfigForm>();
				Assert.Equal(new object[] { bf2, true, "+fullscreen 0" }, app.Do(() => new object[] {
					App.Field<TextBox>(config, "tb_bf2Path").Text, App.Field<CheckBox>(config, "cb_disableIntro").Checked,
					App.Field<TextBox>(config, "tb_additionalArguments").Text }));
				app.Do(() => {
					App.Field<CheckBox>(config, "cb_disableIntro").Checked = false;
					App.Field<Button>(config, "bt_ok").PerformClick();
				});
				app.Until(() => !config.Visible, "Configuration to close");
				ClickRow(app, 2);
				Click(app, "bt_launch");
				Stand.WaitForFile(log);
				// With the intro back on, the intro movies end in .bik again.
				Assert.Equal(new[] { "intro_dice.bik", "intro_ea.bik", "menu.bik", "menu_loggedin.bik" }, Directory.GetFiles(movies).Select(Path.GetFileName).OrderBy(f => f).ToArray());
			}
		}

		[Fact]
		public void Auto_join_launches_once_a_slot_frees_up()
		{
			Stand.Reset();
			string bf2 = Stand.GameFolder();
			// The configuration is stored beforehand, so launching opens no dialog.
			Stand.Configure(bf2, false, "");
			using (App app = Favourites(Stand.Server(0), Stand.Server(1))) {
				app.Until(() => Cell(app, 0, 3) == "16/16", "the answer");
				ClickRow(app, 0);
				app.Do(() => { app.Get<CheckBox>("cb_autoJoin").Checked = true; });
				Thread.Sleep(2500);
				// On a full server auto-join only waits: there is no launch after 2.5 seconds.
				Assert.False(File.Exists(Path.ChangeExtension(bf2, ".log")));
				Stand.SetServerKey(0, "numplayers", "15");
				// One free slot, 15/16, makes a later check launch the game and clear the
				// checkbox.
				Assert.Contains("+joinServer 127.0.0.1 +port 16567", Stand.WaitForFile(Path.ChangeExtension(bf2, ".log")));
				Assert.False(app.Do(() => app.Get<CheckBox>("cb_autoJoin").Checked));
				File.Delete(Path.ChangeExtension(bf2, ".log"));

				// A passworded server with a free slot: joined at once with the password given, and no more checks.
				ClickRow(app, 1);
				// Post, because enabling auto-join on a passworded server opens the password
				// dialog at once.
				app.Post(() => { app.Get<CheckBox>("cb_autoJoin").Checked = true; });
				ServerPasswordForm password = app.WaitFor<ServerPasswordForm>();
				Thread.Sleep(2500);
				app.Do(() => {
					App.Field<TextBox>(password, "tb_password").Text = "secret";
					App.Field<Button>(password, "bt_done").PerformClick();
				});
				Assert.EndsWith("+port 16568 +password secret" + Environment.NewLine, Stand.WaitForFile(Path.ChangeExtension(bf2, ".log")));
				Thread.Sleep(2500);
				// Both the checkbox and the tmr_autoJoin timer are off, so no further checks
				// follow the join.
				Assert.False(app.Do(() => app.Get<CheckBox>("cb_autoJoin").Checked || App.Field<System.Windows.Forms.Timer>(app.Main, "tmr_autoJoin").Enabled));
				Assert.Empty(app.OpenForms().OfType<ServerPasswordForm>());
			}
		}

		[Fact]
		public void Rules_full_server_web_errors_and_silent_servers()
		{
			CServer server = new CServer("127.0.0.1", 1);
			// 64 of 64 is full, while the second reply's 63 players is not.
			server.fillUpClass("127.0.0.1", 1, "\\numplayers\\64\\maxplayers\\64");
			Assert.True(server.isFull());
			server.fillUpClass("127.0.0.1", 1, "\\numplayers\\63");
			Assert.False(server.isFull());
			// The tree version's server reads a port above 32767 and an empty count, and goes on.
			CServeur other = new CServeur("127.0.0.1", 1, "\\hostport\\40000\\numplayers\\\\maxplayers\\64\\mapname\\Wake Island", 0);
			Assert.Equal(new object[] { 40000, 0, 64, "Wake Island" }, new object[] { other.Hostport, other.Numplayers, other.Maxplayers, other.Mapname });

			Stand.Reset();
			using (App app = new App(() => new Form())) {
				System.Collections.ArrayList reply = new System.Collections.ArrayList();
				// Post, because CWebWrapper shows the service's error text in a message box that
				// blocks; the request then returns null.
				app.Post(() => reply = new CWebWrapper().Request(Stand.Url, "noSuchAction", null));
				Assert.Equal("Unknown action noSuchAction", app.Answer(DialogResult.OK));
				Assert.Null(reply);
				// Nothing listens on port 1, so the connect fails with this message and null.
				app.Post(() => reply = new CWebWrapper().Request("http://127.0.0.1:1/", "login", null));
				Assert.StartsWith("Failed to connect to server.", app.Answer(DialogResult.OK));
				Assert.Null(reply);
			}

			// Both an address that does not parse and a bound socket that never answers give null.
			Assert.Null(CSocket.requestServerInfos("not an address", StandIns.GameServers.FirstPort, "\\status\\"));
			using (System.Net.Sockets.UdpClient silent = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 29960)))
				Assert.Null(CSocket.requestServerInfos("127.0.0.1", 29960, "\\status\\"));
		}
	}
}
