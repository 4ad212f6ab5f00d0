/*
 * Drives the buddy list, chat and add-buddy windows end to end against a local ngircd IRC server
 * on port 6667 and the web service at Stand.Url. Each test first calls Ngircd, which reuses a
 * server that is already listening or else starts one and waits for it. The finally block kills
 * only a process the test started itself. Forms are built and touched only through App, whose Do,
 * Post and Until run code or poll on the form's UI thread. Private controls and lists are reached
 * by name through App.Field, so the helpers below depend on those field names.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Meebey.SmartIrc4net;
using Xunit;

namespace BF2AutoLoader.Tests
{
	/// <summary>BuddiesListForm, ChatForm and AddBuddyForm against Debian's ngircd and the web stand-in.</summary>
	public class BuddiesTests
	{
		/// <summary>
		/// Handed both to BuddiesListForm and to IrcClient.Connect, so every client in a test meets
		/// on the same loopback server.
		/// </summary>
		private static readonly string[] Irc = { "127.0.0.1" };

		/// <summary>Starts ngircd unless something already listens on 6667; returns what to stop.</summary>
		private static Process Ngircd()
		{
			try {
				// A successful connect means a server is already up, so null is returned and the
				// caller's finally block leaves that server running.
				new TcpClient("127.0.0.1", 6667).Close();
				return null;
			} catch (SocketException) {
			}
			// Output and error are redirected and read asynchronously, so the server is never
			// stalled by a full pipe.
			Process server = Process.Start(new ProcessStartInfo("/usr/sbin/ngircd", "-n") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			server.BeginOutputReadLine();
			server.BeginErrorReadLine();
			// Polls up to 50 times at 100 ms, about five seconds; if the port never opens, the
			// process is still returned and the test fails later while waiting for registration.
			for (int i = 0; i < 50; i++) {
				try {
					new TcpClient("127.0.0.1", 6667).Close();
					break;
				} catch (SocketException) {
					Thread.Sleep(100);
				}
			}
			return server;
		}

		private static string Status(BuddiesListForm form, string name)
		{
			// Returns null when no row has that name, which the tests use to check that a row is
			// gone; column 1 holds the status text such as ONLINE or OFFLINE.
			ListViewItem row = App.Field<ListView>(form, "lv_buddyList").Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == name);
			return row == null ? null : row.SubItems[1].Text;
		}

		private static ChatForm[] Chats(BuddiesListForm form)
		{
			// Copying the form's ArrayList of open chats lets callers count them and pick one
			// without keeping the live list.
			return App.Field<ArrayList>(form, "chatWindows").Cast<ChatForm>().ToArray();
		}

		private static string ChatText(ChatForm chat)
		{
			return App.Field<TextBox>(chat, "tb_chat").Text;
		}

		[Fact]
		public void Buddies_see_each_other_add_remove_sort_and_chat()
		{
			Process server = Ngircd();
			try {
				Stand.Reset();
				// A random six-hex suffix keeps user names apart between runs; the spaces in the
				// other names exercise URL decoding of the buddy list.
				int alice = Stand.User("alice" + Guid.NewGuid().ToString("N").Substring(0, 6), "pw");
				int bob = Stand.User("Bob Smith " + Guid.NewGuid().ToString("N").Substring(0, 6), "pw");
				int carol = Stand.User("Carol " + Guid.NewGuid().ToString("N").Substring(0, 6), "pw");
				// Links are made in both directions so that each user sees the other's status.
				Stand.Call("addBuddy", alice, bob);
				Stand.Call("addBuddy", bob, alice);
				// getBuddiesList answers id:name entries with a URL-encoded name, so with a single
				// buddy the part after the first colon is that name; for example
				// "12:Bob+Smith+a1b2c3" decodes to "Bob Smith a1b2c3".
				string bobName = System.Web.HttpUtility.UrlDecode(Stand.Call("getBuddiesList", alice).Split(':')[1]);
				string aliceName = System.Web.HttpUtility.UrlDecode(Stand.Call("getBuddiesList", bob).Split(':')[1]);
				BuddiesListForm a = null, b = null;
				using (App app = new App(() => a = new BuddiesListForm(alice, Irc, 6667, Stand.Url))) {
					// Registration must finish before the row is read; bob has no form yet, so his
					// row reads OFFLINE.
					app.Until(() => App.Field<IrcClient>(a, "irc").IsRegistered, "alice's registration");
					Assert.Equal("OFFLINE", app.Do(() => Status(a, bobName)));

					app.Do(() => { b = new BuddiesListForm(bob, Irc, 6667, Stand.Url); b.Show(); });
					// Both sides must flip to ONLINE, allowing 30 seconds because the change
					// depends on IRC traffic between two clients.
					app.Until(() => Status(a, bobName) == "ONLINE" && Status(b, aliceName) == "ONLINE", "both to be ONLINE", 30000);

					// Post rather than Do, because the click opens AddBuddyForm and may not return
					// while it is open; WaitFor then finds that form.
					app.Post(() => App.Field<Button>(a, "bt_addBuddy").PerformClick());
					AddBuddyForm add = app.WaitFor<AddBuddyForm>();
					app.Do(() => {
						add.tb_alid.Text = carol.ToString();
						App.Field<Button>(add, "bt_add").PerformClick();
					});
					// With two buddies the entries are joined by '|', and the second entry is
					// carol's, read the same way as above.
					string carolName = System.Web.HttpUtility.UrlDecode(Stand.Call("getBuddiesList", alice).Split('|')[1].Split(':')[1]);
					app.Until(() => Status(a, carolName) == "OFFLINE", "carol's row");

					app.Do(() => App.Raise(App.Field<ListView>(a, "lv_buddyList"), "OnColumnClick", new ColumnClickEventArgs(1)));
					// The expected order puts ONLINE before OFFLINE, which is descending text
					// order, as ColumnSorter gives with textDESC.
					Assert.Equal(new[] { "ONLINE", "OFFLINE" }, app.Do(() => App.Field<ListView>(a, "lv_buddyList").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray()));

					app.Do(() => App.Field<ListView>(a, "lv_buddyList").Items.Cast<ListViewItem>().First(i => i.Text == carolName).Selected = true);
					app.Post(() => App.Field<Button>(a, "bt_deleteBuddy").PerformClick());
					// The delete click asks for confirmation naming the buddy; Answer replies Yes
					// and returns the text of the prompt.
					Assert.Contains(carolName, app.Answer(DialogResult.Yes));
					app.Until(() => Status(a, carolName) == null, "carol's row to go");
					// The removal must also reach the web service, where carol's id no longer
					// appears as an id: prefix.
					Assert.DoesNotContain(carol + ":", Stand.Call("getBuddiesList", alice));

					Action openBobChat = () => {
						App.Field<ListView>(a, "lv_buddyList").Items.Cast<ListViewItem>().First(i => i.Text == bobName).Selected = true;
						App.Raise(App.Field<ListView>(a, "lv_buddyList"), "OnDoubleClick", EventArgs.Empty);
					};
					app.Do(openBobChat);
					// Opening the same buddy twice must reuse the first window, which Single
					// checks.
					app.Do(openBobChat);
					ChatForm chat = app.Do(() => Chats(a).Single());
					// Two sends in a row: the first is echoed under "You said:", and the second
					// brings the anti-spam notice.
					app.Do(() => {
						App.Field<TextBox>(chat, "tb_toSend").Text = "hello bob";
						App.Field<Button>(chat, "bt_send").PerformClick();
						App.Field<TextBox>(chat, "tb_toSend").Text = "again";
						App.Field<Button>(chat, "bt_send").PerformClick();
					});
					Assert.Contains("You said:" + Environment.NewLine + "    hello bob", app.Do(() => ChatText(chat)));
					Assert.Contains("--- Please, do not spam the chat service ---", app.Do(() => ChatText(chat)));

					// Bob's form opens a chat window by itself when the IRC message arrives.
					app.Until(() => Chats(b).Length == 1 && ChatText(Chats(b)[0]).Contains(aliceName + " said:" + Environment.NewLine + "    hello bob"), "bob's chat window", 10000);
					ChatForm bobChat = app.Do(() => Chats(b)[0]);
					// The receiving window's title ends with the sender's status, and the first
					// panel of its status bar carries the typing notice.
					app.Until(() => bobChat.Text.EndsWith("ONLINE") && App.Field<StatusBar>(bobChat, "sb_chat").Panels[0].Text == aliceName + " is typing a message", "the typing notice");
					// Emptying the sender's box makes the notice on the other side clear.
					app.Do(() => { App.Field<TextBox>(chat, "tb_toSend").Text = ""; });
					app.Until(() => App.Field<StatusBar>(bobChat, "sb_chat").Panels[0].Text == "", "the typing notice to clear");
					// Spaces this send from the earlier ones so that it is not refused as spam.
					Thread.Sleep(800);
					app.Do(() => {
						App.Field<TextBox>(chat, "tb_toSend").Text = "second";
						App.Field<Button>(chat, "bt_send").PerformClick();
					});
					app.Until(() => ChatText(bobChat).Contains("second"), "the second message");
					app.Until(() => !App.Field<System.Windows.Forms.Timer>(bobChat, "tm_flashWindow").Enabled, "the blink to end", 10000);
					// The window blinks through tm_flashWindow on an incoming message; once that
					// timer stops, the flash counter stands at 3.
					Assert.Equal(3, app.Do(() => App.Field<int>(bobChat, "flash")));

					// Disposing bob's form ends his session, which must show as OFFLINE in alice's
					// list and in her chat title.
					app.Do(() => b.Dispose());
					app.Until(() => Status(a, bobName) == "OFFLINE" && chat.Text.EndsWith("OFFLINE"), "bob's logout");
					app.Do(() => a.Dispose());
				}
			} finally {
				if (server != null)
					server.Kill();
			}
		}

		[Fact]
		public void A_message_from_an_unknown_al_nick_opens_a_chat_and_others_are_dropped()
		{
			Process server = Ngircd();
			try {
				Stand.Reset();
				int alice = Stand.User("solo" + Guid.NewGuid().ToString("N").Substring(0, 6), "pw");
				// Under Mono every UI context posts to the first UI thread of its application domain;
				// in a domain of its own the form's thread is that first one, as in a caller's Main.
				AppDomain caller = AppDomain.CreateDomain("caller", null, AppDomain.CurrentDomain.SetupInformation);
				// The user id travels as domain data because the callback runs inside the new
				// domain and reads the id back there.
				caller.SetData("alice", alice);
				caller.DoCallBack(() => {
					int solo = (int)AppDomain.CurrentDomain.GetData("alice");
					BuddiesListForm a = null;
					bool writtenElsewhere = false;
					// Started as the README's example starts it, on a thread with no form yet.
					using (App app = new App(() => {
						a = new BuddiesListForm(solo, Irc, 6667, Stand.Url);
						Thread creator = Thread.CurrentThread;
						// Flags any change to the IRC log made on a thread other than the one that
						// built the form.
						App.Field<TextBox>(a, "tb_ircLog").TextChanged += (s, e) => writtenElsewhere |= Thread.CurrentThread != creator;
						return a;
					}, true)) {
						app.Until(() => App.Field<IrcClient>(a, "irc").IsRegistered, "the registration");
						string[] log = { "Connecting to chat service...", "Connected, logging in...", "Logged in.", "" };
						// The log must read exactly these lines, with a trailing newline and
						// nothing else.
						app.Until(() => App.Field<TextBox>(a, "tb_ircLog").Text == String.Join(Environment.NewLine, log), "the chat log");
						Assert.False(writtenElsewhere, "The chat log was written from another thread than the form's");
						IrcClient stranger = new IrcClient(), other = new IrcClient(), shortNick = new IrcClient();
						stranger.Connect(Irc, 6667);
						other.Connect(Irc, 6667);
						shortNick.Connect(Irc, 6667);
						stranger.Login("al0009999", "x");
						other.Login("randomnick", "x");
						shortNick.Login("x", "x");
						Thread.Sleep(1500);
						// The stranger sends last, so any window opened by the other two would
						// already exist; the count must still come to exactly one.
						shortNick.RfcPrivmsg("al" + solo.ToString("0000000"), "from a one-letter nick");
						other.RfcPrivmsg("al" + solo.ToString("0000000"), "spam from elsewhere");
						stranger.RfcPrivmsg("al" + solo.ToString("0000000"), "hi there");
						app.Until(() => Chats(a).Length == 1, "the stranger's chat window", 10000);
						// Gives a late window from the dropped messages time to appear before
						// Single checks.
						Thread.Sleep(1500);
						ChatForm chat = app.Do(() => Chats(a).Single());
						// The seven-digit nick shows in the title without its leading zeros.
						Assert.Equal("Chat with AL# 9999 - ONLINE", app.Do(() => chat.Text));
						Assert.Contains("hi there", app.Do(() => ChatText(chat)));
						stranger.Disconnect();
						other.Disconnect();
						shortNick.Disconnect();
						app.Do(() => {
							chat.Close();
							a.Dispose();
						});
					}
				});
			} finally {
				if (server != null)
					server.Kill();
			}
		}
	}
}
