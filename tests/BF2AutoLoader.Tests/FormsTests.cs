/*
 * Checks single parts of the program in isolation. These are the login and configuration dialogs
 * against values kept by Stand, the ColumnSorter comparer, DownloadThread's callbacks against a
 * one-shot local HttpListener, and CServer parsing a backslash-separated status reply. The dialogs
 * run on their own UI thread through App, and their private controls are reached by name with
 * App.Field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using WebDownload;
using Xunit;

namespace BF2AutoLoader.Tests
{
	public class FormsTests
	{
		[Fact]
		public void LoginForm_stores_what_Login_reads()
		{
			Stand.Reset();
			// The stored values must show in the dialog when it opens; pressing OK then writes the
			// edited ones back.
			Stand.Remember("stored", "old", true);
			using (App app = new App(() => new LoginForm())) {
				Assert.Equal(new object[] { "stored", "old", true }, app.Do(() => new object[] {
					App.Field<TextBox>(app.Main, "tb_username").Text, App.Field<TextBox>(app.Main, "tb_password").Text,
					App.Field<CheckBox>(app.Main, "cb_remember").Checked }));
				Assert.Equal('*', app.Do(() => App.Field<TextBox>(app.Main, "tb_password").PasswordChar));
				app.Do(() => {
					App.Field<TextBox>(app.Main, "tb_username").Text = "alice";
					App.Field<TextBox>(app.Main, "tb_password").Text = "secret";
					App.Field<CheckBox>(app.Main, "cb_remember").Checked = false;
					App.Field<Button>(app.Main, "bt_ok").PerformClick();
				});
				Assert.Equal(DialogResult.OK, app.Do(() => app.Main.DialogResult));
			}
			// The remember flag is kept as the text of a bool, so it reads back as "False" and
			// converts to false.
			Assert.Equal(new[] { "alice", "secret", "False" }, new[] { Stand.Get("username"), Stand.Get("password"), Stand.Get("remember") });
			Assert.False(Convert.ToBoolean(Stand.Get("remember")));
		}

		[Fact]
		public void ConfigForm_shows_the_stored_values_and_returns_the_edited_ones()
		{
			Stand.Reset();
			Stand.Set("bf2Path", "/games/bf2/bf2.exe");
			Stand.Set("disableIntro", "True");
			Stand.Set("closeProgWhenStart", "False");
			Stand.Set("additionalArguments", "+restart 1");
			ConfigForm config = null;
			using (App app = new App(() => config = new ConfigForm())) {
				Assert.Equal("/games/bf2/bf2.exe", app.Do(() => config.BF2Path.FullName));
				Assert.True(config.DisableIntro);
				Assert.False(config.CloseProgWhenStart);
				Assert.Equal("+restart 1", config.AdditionalArguments);
				app.Do(() => {
					// An empty path box makes BF2Path null, and the properties follow the edited
					// controls without OK being pressed.
					App.Field<TextBox>(config, "tb_bf2Path").Text = "";
					App.Field<CheckBox>(config, "cb_closeProgWhenStart").Checked = true;
					App.Field<TextBox>(config, "tb_additionalArguments").Text = "+menu 1";
				});
				Assert.Null(config.BF2Path);
				Assert.True(config.CloseProgWhenStart);
				Assert.Equal("+menu 1", config.AdditionalArguments);
			}
		}

		[Fact]
		public void ColumnSorter_orders_rows_by_one_column_both_ways()
		{
			// Two rows share OFFLINE, so the sorts on column 1 only check where the ONLINE row, c,
			// lands.
			ListViewItem[] rows = { new ListViewItem(new[] { "b", "OFFLINE" }), new ListViewItem(new[] { "c", "ONLINE" }), new ListViewItem(new[] { "a", "OFFLINE" }) };
			ListViewItem[] sorted = (ListViewItem[])rows.Clone();
			ColumnSorter byName = new ColumnSorter();
			byName.CurrentColumn = 0;
			Array.Sort(sorted, byName);
			Assert.Equal(new[] { "a", "b", "c" }, sorted.Select(r => r.Text));
			// Descending text puts ONLINE before OFFLINE, so c comes first; ascending text puts it
			// last.
			Array.Sort(sorted, new ColumnSorter(1, "textDESC"));
			Assert.Equal("c", sorted[0].Text);
			Array.Sort(sorted, new ColumnSorter(1, "text"));
			Assert.Equal("c", sorted[2].Text);
		}

		[Fact]
		public void DownloadThread_reports_progress_then_the_whole_body()
		{
			// 20000 bytes, each the low byte of its index, so any loss or reordering changes the
			// content.
			byte[] body = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:18182/");
			listener.Start();
			new Thread(() => {
				HttpListenerContext context = listener.GetContext();
				// The declared length is what the progress callback reports as the total.
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}).Start();
			List<int[]> progress = new List<int[]>();
			byte[] received = null;
			DownloadThread download = new DownloadThread();
			download.DownloadUrl = "http://127.0.0.1:18182/maj.zip";
			download.ProgressCallback += (soFar, total) => progress.Add(new[] { soFar, total });
			download.CompleteCallback += data => received = data;
			// The asserts read the results right after Download returns, so the download has run
			// and the callbacks have fired by then.
			download.Download();
			listener.Stop();
			Assert.Equal(body, received);
			// More than one progress report, each carrying the full length as its total, and the
			// last one at the full length.
			Assert.True(progress.Count > 1);
			Assert.All(progress, p => Assert.Equal(body.Length, p[1]));
			Assert.Equal(body.Length, progress.Last()[0]);
		}

		[Fact]
		public void FillUpClass_reads_a_status_reply()
		{
			CServer server = new CServer();
			// Key and value pairs separated by backslashes: the empty maxplayers and the text
			// timelimit read as 0, 15.000000 becomes 15, yes or 0 become true or false, and the
			// unknown key is skipped.
			server.fillUpClass("10.0.0.1", 29900, "\\hostname\\Alpha\\numplayers\\12\\maxplayers\\\\password\\0\\bf2_ranked\\yes\\bf2_voip\\0"
				+ "\\bf2_spawntime\\15.000000\\timelimit\\soon\\unknownkey\\x\\bf2_teamratio\\100.000000\\hostport\\16567\\mapname\\Dalian Plant");
			Assert.Equal("Alpha", server.Hostname);
			Assert.Equal(12, server.Numplayers);
			Assert.Equal(0, server.Maxplayers);
			Assert.False(server.Password);
			Assert.True(server.Bf2_ranked);
			Assert.False(server.Bf2_voip);
			Assert.Equal(15, server.Bf2_spawntime);
			Assert.Equal(0, server.Timelimit);
			Assert.Equal(100, server.Bf2_teamratio);
			Assert.Equal(16567, server.Hostport);
			Assert.Equal("Dalian Plant", server.Mapname);
			Assert.Equal("10.0.0.1", server.Ip);
		}
	}
}
