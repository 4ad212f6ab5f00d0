using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BF2AutoLoader.Tests
{
	public class MasterServerTests
	{
		/// <summary>
		/// The random suffix gives each call its own user, so favourites left by another test never
		/// show. The click is posted because the dialog is modal and would block Do.
		/// </summary>
		private static App Dialog(out AddServerForm dialog)
		{
			string name = "master" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Stand.User(name, "pw", Stand.Server(2));
			Stand.Remember(name, "pw", true);
			App app = App.MainWindow();
			app.Until(() => app.Get<ListView>("lv_serverList").Items.Count == 1 && app.Get<Button>("bt_addServer").Enabled, "the login");
			app.Post(() => app.Get<Button>("bt_addServer").PerformClick());
			// A separate local is needed because C# lambdas cannot capture an out parameter.
			AddServerForm form = dialog = app.WaitFor<AddServerForm>();
			app.Until(() => Rows(form, "lv_serverList").Length == 3, "the master server list");
			return app;
		}

		/// <summary>
		/// Returns each row's subitem texts by column; callers run it on the UI thread.
		/// </summary>
		private static string[][] Rows(AddServerForm dialog, string list)
		{
			return App.Field<ListView>(dialog, list).Items.Cast<ListViewItem>()
				.Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
		}

		private static string[] Names(App app, AddServerForm dialog, string list)
		{
			// Sorting makes the comparison independent of row order.
			return app.Do(() => Rows(dialog, list).Select(r => r[3]).OrderBy(n => n).ToArray());
		}

		/// <summary>
		/// Selects exactly the given indexes, clearing every other row, then raises OnMouseUp so
		/// the dialog reacts as to a user's click.
		/// </summary>
		private static void Select(App app, AddServerForm dialog, string list, params int[] rows)
		{
			app.Do(() => {
				ListView view = App.Field<ListView>(dialog, list);
				foreach (ListViewItem item in view.Items)
					item.Selected = rows.Contains(item.Index);
				App.Raise(view, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			});
		}

		private static int Row(App app, AddServerForm dialog, string list, string name)
		{
			return app.Do(() => Array.FindIndex(Rows(dialog, list), r => r[3] == name));
		}

		[Fact]
		public void Master_server_list_fills_sorts_adds_launches_and_adds_favourites()
		{
			string bf2 = Stand.GameFolder();
			Stand.Reset();
			// Intro stays on and no extra arguments are stored, so the launch line checked below
			// comes from the join alone.
			Stand.Configure(bf2, false, "");
			AddServerForm dialog;
			using (App app = Dialog(out dialog)) {
				string[] full = app.Do(() => Rows(dialog, "lv_serverList").First(r => r[3].StartsWith("Full")));
				Assert.Equal(new[] { "1.1.2965-797.0", "127.0.0.1" }, full.Take(2));
				Assert.True(Int32.Parse(full[2]) >= 0);
				Assert.Equal(new[] { "Strike at Karkand", "16/16", "29900", "16567" }, full.Skip(4));
				Assert.Equal("3", app.Do(() => App.Field<Label>(dialog, "lb_nbrServers").Text));

				// Clicking column 3 sorts the rows by server name, ascending as the next assertion
				// shows.
				app.Do(() => App.Raise(App.Field<ListView>(dialog, "lv_serverList"), "OnColumnClick", new ColumnClickEventArgs(3)));
				Assert.Equal(new[] { "Empty Night Server", "Full Karkand 24/7 Stand-in Server With A Rather Long Name", "Private Clan Server" },
					app.Do(() => Rows(dialog, "lv_serverList").Select(r => r[3]).ToArray()));

				// Rows 0 and 1 go in by the button and row 2 by a double click, so both ways of
				// adding fill the list to add.
				Select(app, dialog, "lv_serverList", 0, 1);
				app.Do(() => App.Field<Button>(dialog, "bt_addServer").PerformClick());
				Select(app, dialog, "lv_serverList", 2);
				app.Do(() => App.Raise(App.Field<ListView>(dialog, "lv_serverList"), "OnDoubleClick", EventArgs.Empty));
				Assert.Equal(3, app.Do(() => Rows(dialog, "lv_serverIPtoAdd").Length));
				Select(app, dialog, "lv_serverIPtoAdd", Row(app, dialog, "lv_serverIPtoAdd", "Empty Night Server"));
				app.Do(() => App.Field<Button>(dialog, "bt_remove").PerformClick());
				Assert.Equal(new[] { "Full Karkand 24/7 Stand-in Server With A Rather Long Name", "Private Clan Server" }, Names(app, dialog, "lv_serverIPtoAdd"));

				Stand.SetServerKey(1, "mapname", "Wake Island 2007");
				Select(app, dialog, "lv_serverIPtoAdd", Row(app, dialog, "lv_serverIPtoAdd", "Private Clan Server"));
				app.Post(() => App.Field<MenuItem>(dialog, "menuItem_Refresh").PerformClick());
				app.Until(() => Rows(dialog, "lv_serverIPtoAdd").Any(r => r[4] == "Wake Island 2007"), "the refreshed row");

				Select(app, dialog, "lv_serverIPtoAdd", Row(app, dialog, "lv_serverIPtoAdd", "Private Clan Server"));
				app.Post(() => App.Field<MenuItem>(dialog, "menuItem_Launch").PerformClick());
				ServerPasswordForm password = app.WaitFor<ServerPasswordForm>();
				app.Do(() => {
					App.Field<TextBox>(password, "tb_password").Text = "clan";
					App.Field<Button>(password, "bt_done").PerformClick();
				});
				Assert.Contains("+joinServer 127.0.0.1 +port 16568 +password clan", Stand.WaitForFile(Path.ChangeExtension(bf2, ".log")));

				int silent = Row(app, dialog, "lv_serverIPtoAdd", "Full Karkand 24/7 Stand-in Server With A Rather Long Name");
				// 29950 is a port where no server answers, so the launch query fails and the
				// no-response box appears instead of the game.
				app.Do(() => { App.Field<ListView>(dialog, "lv_serverIPtoAdd").Items[silent].SubItems[6].Text = "29950"; });
				Select(app, dialog, "lv_serverIPtoAdd", silent);
				app.Post(() => App.Field<MenuItem>(dialog, "menuItem_Launch").PerformClick());
				Assert.Equal("No response from selected server", app.Answer(DialogResult.OK));

				Select(app, dialog, "lv_serverList", 0);
				app.Do(() => App.Field<MenuItem>(dialog, "menuItem_moreInfos").PerformClick());
				Assert.Contains("hostname: Empty Night Server", app.Do(() => App.Field<TextBox>(app.WaitFor<ServerInfos>(), "tb_infos").Text));
				app.Do(() => app.WaitFor<ServerInfos>().Close());

				app.Post(() => App.Field<Button>(dialog, "bt_done").PerformClick());
				// Done saves the two added servers as favourites, so together with the first one
				// the main list reloads with three rows, named once each server answers.
				app.Until(() => app.Get<ListView>("lv_serverList").Items.Count == 3, "the favourites to reload");
				app.Until(() => app.Get<ListView>("lv_serverList").Items.Cast<ListViewItem>().Any(i => i.Text == "Private Clan Server"), "the new favourites' answers");

				app.Post(() => app.Get<Button>("bt_addServer").PerformClick());
				dialog = app.WaitFor<AddServerForm>();
				app.Do(() => App.Field<Button>(dialog, "bt_cancel").PerformClick());
				app.Until(() => !dialog.Visible, "the dialog to close");
				Assert.Equal(3, app.Do(() => app.Get<ListView>("lv_serverList").Items.Count));

				// Nothing listens there: the failure is told, the wait window closes and the dialog opens empty.
				Stand.Set("masterServer", "127.0.0.3");
				app.Post(() => app.Get<Button>("bt_addServer").PerformClick());
				Assert.Contains("master server list", app.Answer(DialogResult.OK));
				dialog = app.WaitFor<AddServerForm>();
				Assert.Empty(app.OpenForms().OfType<WaitForm>());
				Assert.Empty(app.Do(() => Rows(dialog, "lv_serverList")));
			}
		}

		[Fact]
		public void Filters_keep_only_matching_answered_servers_and_add_takes_no_duplicates()
		{
			Stand.Reset();
			AddServerForm dialog;
			using (App app = Dialog(out dialog)) {
				// An extra entry on a port where no server answers; no filter result below lists
				// it, so only answered servers pass.
				app.Do(() => App.Field<System.Collections.ArrayList>(dialog, "serverList").Add(new CServer("127.0.0.1", 29950)));
				// Applies one filter alone with button1, reads the sorted names, then clears the
				// control so the next filter starts from none.
				Func<string, object, string[]> filtered = (control, value) => app.Do(() => {
					Control c = App.Field<Control>(dialog, control);
					if (c is CheckBox) ((CheckBox)c).Checked = (bool)value; else c.Text = (string)value;
					App.Field<Button>(dialog, "button1").PerformClick();
					string[] names = Names(app, dialog, "lv_serverList");
					if (c is CheckBox) ((CheckBox)c).Checked = false; else c.Text = "";
					return names;
				});
				string full = "Full Karkand 24/7 Stand-in Server With A Rather Long Name", clan = "Private Clan Server", empty = "Empty Night Server";
				Assert.Equal(new[] { empty, full, clan }, filtered("tb_serverName", ""));
				Assert.Equal("3", app.Do(() => App.Field<Label>(dialog, "lb_nbrServers").Text));
				Assert.Equal(new[] { empty, clan }, filtered("cb_filter_serverFull", true));
				Assert.Equal(new[] { full, clan }, filtered("cb_hideEmpty", true));
				Assert.Equal(new[] { empty, full }, filtered("cb_punkbuster", true));
				Assert.Equal(new[] { full }, filtered("cb_ranked", true));
				// The upper-case "CLAN" still matches "Private Clan Server", so name matching
				// ignores case.
				Assert.Equal(new[] { clan }, filtered("tb_serverName", "CLAN"));
				Assert.Equal(new[] { empty }, filtered("tb_mapName", "dalian"));
				Assert.Equal(new[] { empty }, filtered("tb_serverVersion", "1.0.28"));
				Assert.Equal(new string[0], filtered("tb_serverIP", "10.0."));
				// Leaves the master list showing all three answered servers, so rows 0 to 2 below
				// cover each of them.
				filtered("tb_serverIP", "127.0.0");

				Select(app, dialog, "lv_serverList", 0, 1);
				app.Do(() => App.Field<Button>(dialog, "bt_addServer").PerformClick());
				// Row 1 is added a second time, yet the list to add keeps each name once.
				Select(app, dialog, "lv_serverList", 1, 2);
				app.Do(() => App.Field<Button>(dialog, "bt_addServer").PerformClick());
				Assert.Equal(new[] { empty, full, clan }, Names(app, dialog, "lv_serverIPtoAdd"));
			}
		}
	}
}
