/*
 * Shows the user's buddy list and runs presence and chat over IRC, where each user is the nick
 * "al" plus a seven-digit id. The constructor loads the list from a web service and starts a
 * background thread that connects, logs in and listens; once registered, paced /hereiam messages
 * go to the buddies and to the ids from getToWhomIamBuddyList. Incoming private messages either
 * update a row's status and any open ChatForm, or are queued and delivered by a one-second timer
 * that opens chat windows as needed. Closing only hides the form, while Dispose sends /logout and
 * disconnects.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Meebey.SmartIrc4net;
using Microsoft.VisualBasic;

namespace BF2AutoLoader
{
	public class BuddiesListForm : System.Windows.Forms.Form
	{
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private System.Windows.Forms.Button bt_hide;
		private System.Windows.Forms.Button bt_addBuddy;
		private System.Windows.Forms.Button bt_deleteBuddy;
		private System.Windows.Forms.ListView lv_buddyList;
		private System.Windows.Forms.Timer tm_chatBox;
		private System.Windows.Forms.TextBox tb_ircLog;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Sub-item positions in each row; the list shows only the first three as columns, so the
		/// IRC nick and buddy id ride along as hidden sub-items.
		/// </summary>
		private const int INDEX_NAME		= 0;
		private const int INDEX_STATUS		= 1;
		private const int INDEX_SERVER		= 2;
		private const int INDEX_IRCNICK		= 3;
		private const int INDEX_BUDDYID     = 4;

		/// <summary>
		/// Milliseconds between paced outgoing messages, and also the interval of the chat-delivery
		/// timer.
		/// </summary>
		private const int SLEEP_TO_NOT_FLOOD = 1000;

		private IrcClient irc;
		private int userID			= 0;
		private string ircNickName	= "";
		private string[] serverlist;
		private int ircPort			= 0;
		private string url			= "";
		private System.Threading.Thread ircThread;
		private SynchronizationContext uiContext;
		/// <summary>
		/// Set by Dispose; stops the IRC thread's reconnect loop and makes OnNoSuchNick ignore late
		/// replies.
		/// </summary>
		private bool formClosing	= false;
		/// <summary>
		/// Open ChatForm instances, passed to each ChatForm and guarded by newChatMutex where this
		/// form searches or adds to it.
		/// </summary>
		private ArrayList chatWindows;
		/// <summary>
		/// Ordinary chat messages waiting for tm_chatBox_Tick to route them to a window.
		/// </summary>
		private System.Collections.Queue msgQueue;
		private System.Threading.Mutex newChatMutex;
		/// <summary>
		/// Held for a whole paced send run, so QueryWhosOnline and SendGreetings never interleave
		/// their messages.
		/// </summary>
		private System.Threading.Mutex checkOnline;
			
		public BuddiesListForm(
			int _userID, 
			string[] _ircServerList, 
			int _ircPort,
			string _url)
		{
			InitializeComponent();

			// parameters input
			userID			= _userID;
			// For example, userID 42 gives the nick al0000042; other users are reached through the
			// same format.
			ircNickName		= "al" + userID.ToString("0000000");
			serverlist		= _ircServerList;
			ircPort			= _ircPort;
			url				= _url;
			this.Text		= "Buddies List - AL# " + userID;

			// init data members
			chatWindows		= new ArrayList();
			msgQueue		= new Queue();
			newChatMutex	= new System.Threading.Mutex();
			checkOnline		= new System.Threading.Mutex();

			// init irc 
			// Created after the Form constructor, so the client takes this thread's UI context and
			// raises its events on it.
			irc							= new IrcClient();
			irc.SendDelay				= 10;
			irc.AutoRetry				= true;
			irc.ActiveChannelSyncing	= true;
			irc.OnQueryMessage			+= new IrcEventHandler(this.OnQueryMessage);
			irc.OnRawMessage			+= new IrcEventHandler(this.OnRawMessage);
			irc.OnConnected				+= new EventHandler(this.OnConnected);
			irc.OnRegistered			+= new EventHandler(this.OnRegistered);
			irc.OnNoSuchNick			+= new IrcEventHandler(this.OnNoSuchNick);
			irc.OnNickNameAlreadyInUse	+= new IrcEventHandler(this.OnNickNameAlreadyInUse);

			// refresh list & process by name 
			ColumnClickEventArgs e = new ColumnClickEventArgs(INDEX_STATUS);
			// Installs the status-column sorter before any rows exist, so the rows added next and
			// later status changes sort by status.
			lv_buddyList_ColumnClick(null, e);
			RefreshBuddiesList();

			// connect to irc
			uiContext = SynchronizationContext.Current;
			ircThread = new Thread(new ThreadStart(ircThreadProcess));
			ircThread.Start();
		}

		protected override void Dispose( bool disposing )
		{
			formClosing = true;
			// When connected, each id from getToWhomIamBuddyList gets /logout so that user's list
			// shows OFFLINE; the short sleep leaves time for those sends before the disconnect.
			if (irc.IsConnected) {
				CWebWrapper myWeb = new CWebWrapper();
				ArrayList myParam = new ArrayList();
				myParam.Add(userID);
				ArrayList result = myWeb.Request(url, "getToWhomIamBuddyList", myParam);
				foreach (string item in result) {
					if (item != "") {
						irc.RfcPrivmsg("al" + Convert.ToInt32(item).ToString("0000000"), "/logout");
					}
				}
				System.Threading.Thread.Sleep(250);
				irc.Disconnect();
			} else {
				// Without a connection the thread may still be in its connect or retry loop, so it
				// is aborted instead.
				ircThread.Abort();
			}
			
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The Close button is also the CancelButton, so Escape hides the form; the chat timer
		/// starts enabled with a one-second interval.
		/// </summary>
		private void InitializeComponent() 
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BuddiesListForm));
			this.lv_buddyList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.bt_hide = new System.Windows.Forms.Button();
			this.bt_addBuddy = new System.Windows.Forms.Button();
			this.bt_deleteBuddy = new System.Windows.Forms.Button();
			this.tm_chatBox = new System.Windows.Forms.Timer(this.components);
			this.tb_ircLog = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lv_buddyList
			// 
			this.lv_buddyList.BackColor = System.Drawing.SystemColors.Window;
			this.lv_buddyList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.columnHeader1,
																						   this.columnHeader2,
																						   this.columnHeader3});
			this.lv_buddyList.FullRowSelect = true;
			this.lv_buddyList.Location = new System.Drawing.Point(8, 64);
			this.lv_buddyList.MultiSelect = false;
			this.lv_buddyList.Name = "lv_buddyList";
			this.lv_buddyList.Size = new System.Drawing.Size(352, 376);
			this.lv_buddyList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lv_buddyList.TabIndex = 0;
			this.lv_buddyList.View = System.Windows.Forms.View.Details;
			this.lv_buddyList.DoubleClick += new System.EventHandler(this.lv_buddyList_DoubleClick);
			this.lv_buddyList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lv_buddyList_ColumnClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Buddy name";
			this.columnHeader1.Width = 127;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Status";
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Current server";
			this.columnHeader3.Width = 144;
			// 
			// bt_hide
			// 
			this.bt_hide.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_hide.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bt_hide.Location = new System.Drawing.Point(284, 448);
			this.bt_hide.Name = "bt_hide";
			this.bt_hide.TabIndex = 1;
			this.bt_hide.Text = "Close";
			this.bt_hide.Click += new System.EventHandler(this.bt_hide_Click);
			// 
			// bt_addBuddy
			// 
			this.bt_addBuddy.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bt_addBuddy.Location = new System.Drawing.Point(8, 448);
			this.bt_addBuddy.Name = "bt_addBuddy";
			this.bt_addBuddy.TabIndex = 2;
			this.bt_addBuddy.Text = "Add buddy";
			this.bt_addBuddy.Click += new System.EventHandler(this.bt_addBuddy_Click);
			// 
			// bt_deleteBuddy
			// 
			this.bt_deleteBuddy.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bt_deleteBuddy.Location = new System.Drawing.Point(92, 448);
			this.bt_deleteBuddy.Name = "bt_deleteBuddy";
			this.bt_deleteBuddy.Size = new System.Drawing.Size(92, 23);
			this.bt_deleteBuddy.TabIndex = 3;
			this.bt_deleteBuddy.Text = "Remove buddy";
			this.bt_deleteBuddy.Click += new System.EventHandler(this.bt_deleteBuddy_Click);
			// 
			// tm_chatBox
			// 
			this.tm_chatBox.Enabled = true;
			this.tm_chatBox.Interval = SLEEP_TO_NOT_FLOOD;
			this.tm_chatBox.Tick += new System.EventHandler(this.tm_chatBox_Tick);
			// 
			// tb_ircLog
			// 
			this.tb_ircLog.Location = new System.Drawing.Point(8, 4);
			this.tb_ircLog.Multiline = true;
			this.tb_ircLog.Name = "tb_ircLog";
			this.tb_ircLog.ReadOnly = true;
			this.tb_ircLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tb_ircLog.Size = new System.Drawing.Size(352, 52);
			this.tb_ircLog.TabIndex = 4;
			this.tb_ircLog.Text = "";
			this.tb_ircLog.TextChanged += new System.EventHandler(this.tb_ircLog_TextChanged);
			// 
			// BuddiesListForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.bt_hide;
			this.ClientSize = new System.Drawing.Size(368, 479);
			this.ControlBox = false;
			this.Controls.Add(this.tb_ircLog);
			this.Controls.Add(this.bt_deleteBuddy);
			this.Controls.Add(this.bt_addBuddy);
			this.Controls.Add(this.bt_hide);
			this.Controls.Add(this.lv_buddyList);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "BuddiesListForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Buddies List";
			this.VisibleChanged += new System.EventHandler(this.BuddiesListForm_VisibleChanged);
			this.ResumeLayout(false);

		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing is always cancelled, so the form and its IRC connection survive; the form is
			// only hidden and is torn down through Dispose.
			e.Cancel = true;
			base.OnClosing (e);
		}

		private void ircThreadProcess() 
		{
			// Loops until connected or the form is closing; Listen blocks until the connection
			// drops, which makes IsConnected false and lets the loop reconnect.
			while (!formClosing && !irc.IsConnected) {
				WriteLog("Connecting to chat service...");
				irc.Connect(serverlist, ircPort);
				if (irc.IsConnected) {
					irc.Login(ircNickName,"BF2AutoLoader user");
					irc.Listen();
					if (!formClosing) {
						WriteLog("Disconnected.");
						// Counts down 60, 50, 40, 30, 20, 10, logging each and sleeping ten
						// seconds, so a reconnect follows a one-minute wait.
						for (int retrying = 60; retrying > 0; retrying-=10) {
							WriteLog("Retrying in " + retrying + "s...");
							System.Threading.Thread.Sleep(10000);
						}
					}
				}
			}
		}

		// The IRC thread hands its log lines to the UI thread, which owns the text box.
		private void WriteLog(string line)
		{
			uiContext.Post(delegate { tb_ircLog.Text += line + Environment.NewLine; }, null);
		}

		/// <summary>
		/// Rebuilds the rows from the web service, whose entries look like 42:Some%20Name, an id
		/// and a URL-encoded name; 42 becomes nick al0000042. An empty first entry means no
		/// buddies. Every row starts OFFLINE until a reply arrives.
		/// </summary>
		private void RefreshBuddiesList()
		{
			CWebWrapper myWeb = new CWebWrapper();
			ArrayList myParam = new ArrayList();
			myParam.Add(userID);
			ArrayList result = myWeb.Request(url, "getBuddiesList", myParam);
			
			lv_buddyList.Items.Clear();
			if (result[0].ToString().Trim() != "" ) {
				foreach (string buddy in result) {
					string[] temp = buddy.Split(':');
					string [] myItem = {HttpUtility.UrlDecode(temp[1]),"OFFLINE","not supported yet",
						"al" + Convert.ToInt32(temp[0]).ToString("0000000"),temp[0]};
					ListViewItem li = new ListViewItem(myItem);
					lv_buddyList.Items.Add(li);
				}
			}
			// Before registration the query is left to OnRegistered.
			if (irc.IsRegistered) {
				new Thread(new ThreadStart(QueryWhosOnline)).Start();
			}
		}

		private void bt_hide_Click(object sender, System.EventArgs e)
		{
			this.Hide();
		}

		/// <summary>
		/// Handles the server's no-such-nick reply, whose fourth raw word is the nick that was
		/// messaged; a nick the server does not know marks that buddy offline.
		/// </summary>
		private void OnNoSuchNick(object sender, IrcEventArgs e) 
		{
			if (formClosing) {
				return;
			}
			foreach (ListViewItem li in lv_buddyList.Items) {
				if (li.SubItems[INDEX_IRCNICK].Text == e.Data.RawMessageArray[3]) {
					foreach (ChatForm chatWindow in chatWindows) {
						if (chatWindow.Buddy == e.Data.RawMessageArray[3]) {
							chatWindow.SetBuddyStatus("OFFLINE");
							break;
						}
					}
					li.SubItems[INDEX_STATUS].Text = "OFFLINE";
					break;
				}
			}
		}

		/// <summary>
		/// Disconnecting ends Listen, so the IRC thread then logs its countdown and tries again
		/// with the same nick.
		/// </summary>
		private void OnNickNameAlreadyInUse(object sender, IrcEventArgs e) 
		{
			tb_ircLog.Text += "Your nick is already in use! Are you running BF2AL on another machine?" + Environment.NewLine;
			irc.Disconnect();
		}

		/// <summary>
		/// The first word of a private message selects a control command; each one updates the
		/// matching row and any open chat window for the sender. Anything else is queued for the
		/// timer.
		/// </summary>
		private void OnQueryMessage(object sender, IrcEventArgs e) 
		{
			switch (e.Data.MessageArray[0]) 
			{
				case "/hereiam":
					foreach (ListViewItem li in lv_buddyList.Items) {
						if (li.SubItems[INDEX_IRCNICK].Text == e.Data.Nick) {
							foreach (ChatForm chatWindow in chatWindows) {
								if (chatWindow.Buddy == e.Data.Nick) {
									chatWindow.SetBuddyStatus("ONLINE");
									break;
								}
							}
							li.SubItems[INDEX_STATUS].Text = "ONLINE";
							break;
						}
					}
					// Answering with /iamalsohere, which is handled without a reply, tells the
					// sender this user is online without starting a loop of greetings.
					irc.RfcPrivmsg(e.Data.Nick, "/iamalsohere");
					break;
				case "/iamalsohere":
					foreach (ListViewItem li in lv_buddyList.Items) {
						if (li.SubItems[INDEX_IRCNICK].Text == e.Data.Nick) {
							foreach (ChatForm chatWindow in chatWindows) {
								if (chatWindow.Buddy == e.Data.Nick) {
									chatWindow.SetBuddyStatus("ONLINE");
									break;
								}
							}
							li.SubItems[INDEX_STATUS].Text = "ONLINE";
							break;
						}
					}
					break;
				case "/iamtyping":
					foreach (ListViewItem li in lv_buddyList.Items) {
						if (li.SubItems[INDEX_IRCNICK].Text == e.Data.Nick) {
							foreach (ChatForm chatWindow in chatWindows) {
								if (chatWindow.Buddy == e.Data.Nick) {
									chatWindow.SignalIsTyping(true);
									chatWindow.SetBuddyStatus("ONLINE");
									break;
								}
							}
							li.SubItems[INDEX_STATUS].Text = "ONLINE";
							break;
						}
					}
					break;
				case "/iamnottyping":
					foreach (ListViewItem li in lv_buddyList.Items) {
						if (li.SubItems[INDEX_IRCNICK].Text == e.Data.Nick) {
							foreach (ChatForm chatWindow in chatWindows) {
								if (chatWindow.Buddy == e.Data.Nick) {
									chatWindow.SignalIsTyping(false);
									chatWindow.SetBuddyStatus("ONLINE");
									break;
								}
							}
							li.SubItems[INDEX_STATUS].Text = "ONLINE";
							break;
						}
					}
					break;
				case "/logout":
					foreach (ListViewItem li in lv_buddyList.Items) {
						if (li.SubItems[INDEX_IRCNICK].Text == e.Data.Nick) {
							foreach (ChatForm chatWindow in chatWindows) {
								if (chatWindow.Buddy == e.Data.Nick) {
									chatWindow.SetBuddyStatus("OFFLINE");
									break;
								}
							}
							li.SubItems[INDEX_STATUS].Text = "OFFLINE";
							break;
						}
					}
					break;
				default:
					msgQueue.Enqueue(e);
					break;
			}
			// Re-sorts so rows whose status changed move to their place.
			lv_buddyList.Sort();
		}

		private void OnRawMessage(object sender, IrcEventArgs e) 
		{
		}

		private void OnConnected(object sender, EventArgs e) 
		{
			tb_ircLog.Text += "Connected, logging in..." + Environment.NewLine;
		}

		private void OnRegistered(object sender, EventArgs e) 
		{
			tb_ircLog.Text += "Logged in." + Environment.NewLine;
			new Thread(new ThreadStart(QueryWhosOnline)).Start();
			new Thread(new ThreadStart(SendGreetings)).Start();
		}

		/// <summary>
		/// Sends /hereiam to each buddy one second apart, so n buddies hold checkOnline for about n
		/// seconds; replies arrive through OnQueryMessage.
		/// </summary>
		private void QueryWhosOnline(){
			checkOnline.WaitOne();	// waiting, for not flooding
			// The nicks are read on the form's thread, which sorts and changes the rows while this
			// thread sleeps.
			ArrayList nicks = new ArrayList();
			uiContext.Send(delegate { foreach (ListViewItem li in lv_buddyList.Items) nicks.Add(li.SubItems[INDEX_IRCNICK].Text); }, null);
			foreach (string nick in nicks) {
				irc.RfcPrivmsg(nick, "/hereiam");
				System.Threading.Thread.Sleep(SLEEP_TO_NOT_FLOOD);
			}
			checkOnline.ReleaseMutex();
		}
		/// <summary>
		/// The web request runs before the mutex is taken, so the fetch does not hold up a running
		/// query; empty entries are skipped.
		/// </summary>
		private void SendGreetings()
		{
			CWebWrapper myWeb = new CWebWrapper();
			ArrayList myParam = new ArrayList();
			myParam.Add(userID);
			ArrayList result = myWeb.Request(url, "getToWhomIamBuddyList", myParam);
			checkOnline.WaitOne();	// waiting, for not flooding
			foreach (string item in result) {
				if (item != "") {
					irc.RfcPrivmsg("al" + Convert.ToInt32(item).ToString("0000000"), "/hereiam");
					System.Threading.Thread.Sleep(SLEEP_TO_NOT_FLOOD);
				}
			}
			checkOnline.ReleaseMutex();
		}
		/// <summary>
		/// Opens a chat with the selected buddy, or restores and raises an existing window for that
		/// nick; nothing happens before registration.
		/// </summary>
		private void lv_buddyList_DoubleClick(object sender, System.EventArgs e)
		{
			if (!irc.IsRegistered) {
				return;
			}
			newChatMutex.WaitOne();
			foreach (ChatForm chatWindow in chatWindows) {
				if (chatWindow.Buddy == lv_buddyList.SelectedItems[0].SubItems[INDEX_IRCNICK].Text) {
					if (chatWindow.WindowState == FormWindowState.Minimized) {
						chatWindow.WindowState = FormWindowState.Normal;
					}
					chatWindow.BringToFront();
					newChatMutex.ReleaseMutex();
					return;
				}
			}
			ChatForm chat = new ChatForm(irc, lv_buddyList.SelectedItems[0].SubItems[INDEX_IRCNICK].Text, lv_buddyList.SelectedItems[0].SubItems[INDEX_NAME].Text, chatWindows, FormWindowState.Normal, lv_buddyList.SelectedItems[0].SubItems[INDEX_STATUS].Text);
			chatWindows.Add(chat);
			chat.Show();
			newChatMutex.ReleaseMutex();
		}

		/// <summary>
		/// Drains the queue each tick. A message goes to the sender's open window; else to a new
		/// minimized window for a listed buddy, which is marked ONLINE; else to a new window for an
		/// unlisted nick of the form al plus seven digits. Other messages are dropped.
		/// </summary>
		private void tm_chatBox_Tick(object sender, System.EventArgs e)
		{
			newChatMutex.WaitOne();
			while (msgQueue.Count > 0) {
				bool msgFound = false;
				IrcEventArgs ev = (IrcEventArgs)msgQueue.Dequeue();
				foreach (ChatForm chatWindow in chatWindows) {
					if (chatWindow.Buddy == ev.Data.Nick) {
						chatWindow.WriteToChatBox(ev.Data.Message);
						chatWindow.Blink();
						msgFound = true;
						break;
					}
				}
				if (!msgFound) {
					foreach (ListViewItem li in lv_buddyList.Items) {
						if (li.SubItems[INDEX_IRCNICK].Text == ev.Data.Nick) {
							li.SubItems[INDEX_STATUS].Text = "ONLINE";
							ChatForm chat = new ChatForm(irc, ev.Data.Nick, li.SubItems[INDEX_NAME].Text, chatWindows, FormWindowState.Minimized, li.SubItems[INDEX_STATUS].Text);
							chatWindows.Add(chat);
							chat.Show();
							chat.WriteToChatBox(ev.Data.Message);
							msgFound = true;
							break;
						}
					}
				}
				if (!msgFound) {	// was not found in buddy list
					// For example al0000042 passes the checks and gives id 42 and the title AL#
					// 42.
					if (ev.Data.Nick.Length == 9 && ev.Data.Nick.Substring(0,2) == "al" && Information.IsNumeric(ev.Data.Nick.Substring(2,7))) {
						int buddyid = int.Parse(ev.Data.Nick.Substring(2,7));
						ChatForm chat = new ChatForm(irc, ev.Data.Nick, "AL# " + buddyid, chatWindows, FormWindowState.Minimized, "ONLINE");
						chatWindows.Add(chat);
						chat.Show();
						chat.WriteToChatBox(ev.Data.Message);
					}
				}
			}
			newChatMutex.ReleaseMutex();
		}

		/// <summary>
		/// After the dialog returns OK, the whole list is fetched again but only the entry whose id
		/// matches is added, then /hereiam asks that buddy for status.
		/// </summary>
		private void bt_addBuddy_Click(object sender, System.EventArgs e)
		{
			AddBuddyForm abf = new AddBuddyForm(userID, url);
			if (abf.ShowDialog(this) == DialogResult.OK) {
				int buddyId = Convert.ToInt32(abf.tb_alid.Text);
				abf.Close();
				CWebWrapper myWeb = new CWebWrapper();
				ArrayList myParam = new ArrayList();
				myParam.Add(userID);
				ArrayList result = myWeb.Request(url, "getBuddiesList", myParam);

				if (result[0].ToString().Trim() != "" ) {
					foreach (string buddy in result) {
						string[] temp = buddy.Split(':');
						if (Convert.ToInt32(temp[0]) == buddyId) {
							string [] myItem = {HttpUtility.UrlDecode(temp[1]),"OFFLINE","not supported yet",
												   "al" + buddyId.ToString("0000000"),temp[0]};
							ListViewItem li = new ListViewItem(myItem);
							lv_buddyList.Items.Add(li);
							irc.RfcPrivmsg("al" + buddyId.ToString("0000000"), "/hereiam");
							break;
						}
					}
				}
			}
		}

		private void bt_deleteBuddy_Click(object sender, System.EventArgs e)
		{
			if (lv_buddyList.SelectedItems.Count == 0) {
				MessageBox.Show("You must select a buddy to remove", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (MessageBox.Show("Delete " + lv_buddyList.SelectedItems[0].SubItems[INDEX_NAME].Text + " from your buddies list?", "Confirm delete",
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Question) == DialogResult.Yes)
			{
				CWebWrapper myWeb = new CWebWrapper();
				ArrayList myParam = new ArrayList();
				myParam.Add(userID);
				myParam.Add(lv_buddyList.SelectedItems[0].SubItems[INDEX_BUDDYID].Text);
				ArrayList result = myWeb.Request(url, "removeBuddy", myParam);
				// The row is removed only when the web request returns a result.
				if (result != null) {
					lv_buddyList.SelectedItems[0].Remove();
				}
			}
		}

		/// <summary>
		/// The status column gets a sorter built with textDESC, every other column one built with
		/// text.
		/// </summary>
		private void lv_buddyList_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			ColumnSorter cs;
			if (e.Column == INDEX_STATUS) {
				cs = new ColumnSorter(e.Column, "textDESC");
			} else {
				cs = new ColumnSorter(e.Column, "text");
			}
			lv_buddyList.ListViewItemSorter = cs;
			lv_buddyList.Sort();
		}

		private void tb_ircLog_TextChanged(object sender, EventArgs e)
		{
			// Keeps the newest log line in view; the length check keeps SelectionStart from
			// becoming -1 on an empty log.
			if (this.Visible && tb_ircLog.Text.Length > 0) {
				tb_ircLog.SelectionStart = tb_ircLog.Text.Length -1;
				tb_ircLog.ScrollToCaret();
			}
		}

		private void BuddiesListForm_VisibleChanged(object sender, EventArgs e)
		{
			// Scrolls to the end on showing, since TextChanged skips scrolling while the form is
			// hidden.
			if (this.Visible && tb_ircLog.Text.Length > 0) {
				tb_ircLog.SelectionStart = tb_ircLog.Text.Length -1;
				tb_ircLog.ScrollToCaret();
			}
		}
	}
}
