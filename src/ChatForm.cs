using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections;
using System.Web;
using Meebey.SmartIrc4net;              // because Irc object are used in public constructors...
using System.Drawing.Imaging;

/////////////////////////////////////////////////////////////////////////////////////////
//                                      Chat                                           //
/////////////////////////////////////////////////////////////////////////////////////////

namespace BF2AutoLoader
{
	/// <summary>
	/// Classe de la fenêtre de tchat relative à un team mate
	/// </summary>
	public class ChatForm : System.Windows.Forms.Form
	{
		// 2nd form : chat

		private const string CMPASK_IAMTYPING = "/iamtyping";
		/// <summary>
		/// Both notices go out as ordinary private messages to the teammate's IRC nick.
		/// </summary>
		private const string CMPASK_IAMNOTTYPING = "/iamnottyping";

		private int flash;
		private string buddyStatus;
		private IrcClient irc;
		private string buddyIrcNick;
		private string buddyNick;
		private ArrayList chatWindows;
		private string title;
		private System.Windows.Forms.TextBox tb_chat;
		private System.Windows.Forms.TextBox tb_toSend;
		private System.Windows.Forms.Button bt_send;
		private System.Windows.Forms.Timer tm_flashWindow;
		private System.Windows.Forms.Button bt_unloadform;
		private System.Windows.Forms.StatusBar sb_chat;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.ComponentModel.IContainer components;
		private DateTime lastMessageTime;

		// in order to use kind of DLL calls :
		[System.Runtime.InteropServices.DllImport("user32.DLL", EntryPoint="FlashWindow")]
		public static extern int FlashWindow(int hwnd, int bInvert);

		private bool typing = false;

		#region constructeur_de_la_fenetre_chat

		/// <summary>
		/// Constructeur de la fenêtre de tchat
		/// </summary>
		/// <param name="_irc">Instance of Irc object (used for chatting function)</param>
		/// <param name="_buddyIrcNick">Team mate's IRC nick</param>
		/// <param name="_buddyNick">Team mate's BF2 in-game nick</param>
		/// <param name="_chatWindows">Encapsulator of all ChatForms</param>
		/// <param name="_windowState">if true, show chatform in normal state. Else, chatform is shown minimized</param>
		public ChatForm(IrcClient _irc, string _buddyIrcNick, string _buddyNick, ArrayList _chatWindows, System.Windows.Forms.FormWindowState _windowState, string _buddyStatus)
		{
			InitializeComponent();
			// we keep the irc reference in object scope
			this.irc = _irc;
			this.buddyIrcNick = _buddyIrcNick;
			this.buddyNick = _buddyNick;
			this.chatWindows = _chatWindows;
			// Overrides the designer's Minimized state; ChatForm_Load reads it to decide whether
			// to blink.
			this.WindowState = _windowState;
			// set title depending on team mate's BF2 in-game nick
			this.title = this.Text + this.buddyNick;
			this.buddyStatus = _buddyStatus;
			this.Text = this.title + " - " + _buddyStatus;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChatForm));
			this.tb_chat = new System.Windows.Forms.TextBox();
			this.tb_toSend = new System.Windows.Forms.TextBox();
			this.bt_send = new System.Windows.Forms.Button();
			this.tm_flashWindow = new System.Windows.Forms.Timer(this.components);
			this.bt_unloadform = new System.Windows.Forms.Button();
			this.sb_chat = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.SuspendLayout();
			// 
			// tb_chat
			// 
			this.tb_chat.BackColor = System.Drawing.Color.White;
			this.tb_chat.Location = new System.Drawing.Point(8, 8);
			this.tb_chat.Multiline = true;
			this.tb_chat.Name = "tb_chat";
			this.tb_chat.ReadOnly = true;
			this.tb_chat.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tb_chat.Size = new System.Drawing.Size(276, 228);
			this.tb_chat.TabIndex = 3;
			this.tb_chat.TabStop = false;
			this.tb_chat.Text = "";
			this.tb_chat.TextChanged += new System.EventHandler(this.tb_chat_TextChanged);
			// 
			// tb_toSend
			// 
			this.tb_toSend.Location = new System.Drawing.Point(8, 248);
			this.tb_toSend.MaxLength = 420;
			this.tb_toSend.Name = "tb_toSend";
			this.tb_toSend.Size = new System.Drawing.Size(192, 20);
			this.tb_toSend.TabIndex = 0;
			this.tb_toSend.Text = "";
			this.tb_toSend.TextChanged += new System.EventHandler(this.tb_toSend_TextChanged);
			// 
			// bt_send
			// 
			this.bt_send.Location = new System.Drawing.Point(208, 244);
			this.bt_send.Name = "bt_send";
			this.bt_send.TabIndex = 1;
			this.bt_send.Text = "Send";
			this.bt_send.Click += new System.EventHandler(this.bt_send_Click);
			// 
			// tm_flashWindow
			// 
			this.tm_flashWindow.Interval = 1000;
			this.tm_flashWindow.Tick += new System.EventHandler(this.tm_flashWindow_Tick);
			// 
			// bt_unloadform
			// 
			this.bt_unloadform.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_unloadform.Location = new System.Drawing.Point(208, 244);
			this.bt_unloadform.Name = "bt_unloadform";
			this.bt_unloadform.TabIndex = 4;
			this.bt_unloadform.Text = "hidden";
			this.bt_unloadform.Click += new System.EventHandler(this.bt_unloadform_Click);
			// 
			// sb_chat
			// 
			this.sb_chat.Location = new System.Drawing.Point(0, 275);
			this.sb_chat.Name = "sb_chat";
			this.sb_chat.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
                                                                                       this.statusBarPanel1});
			this.sb_chat.ShowPanels = true;
			this.sb_chat.Size = new System.Drawing.Size(292, 22);
			this.sb_chat.SizingGrip = false;
			this.sb_chat.TabIndex = 5;
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.Width = 10000;
			// 
			// ChatForm
			// 
			this.AcceptButton = this.bt_send;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.bt_unloadform;
			this.ClientSize = new System.Drawing.Size(292, 297);
			this.Controls.Add(this.tb_toSend);
			this.Controls.Add(this.sb_chat);
			this.Controls.Add(this.bt_send);
			this.Controls.Add(this.bt_unloadform);
			this.Controls.Add(this.tb_chat);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ChatForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Chat with ";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Resize += new System.EventHandler(this.ChatForm_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ChatForm_Closing);
			this.Load += new System.EventHandler(this.ChatForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		#endregion

		#region form_events

		/// <summary>
		/// On form load, check if chat form should be minimized or not. IF minimized, blink !!!!
		/// </summary>
		private void ChatForm_Load(object sender, System.EventArgs e)
		{
			// Starts two seconds in the past so the 750 ms send throttle never rejects the first
			// message after opening.
			this.lastMessageTime = DateTime.Now.Subtract(new TimeSpan(0, 0, 0, 0, 2000));
			if (this.WindowState == FormWindowState.Minimized)  // if true, form is opened in hidden mode
				this.Blink();
		}

		/// <summary>
		/// When Send button is pressed, send message through IRC then write it in the window
		/// </summary>
		private void bt_send_Click(object sender, System.EventArgs e)
		{
			// temporisation : en cas de spam, on empêche d'envoyer
			if (this.lastMessageTime > DateTime.Now.Subtract(new TimeSpan(0, 0, 0, 0, 750))) {
				// A rejected send keeps the typed text in the box, so the user can press Send
				// again once 750 ms have passed.
				tb_chat.Text += Environment.NewLine + "--- Please, do not spam the chat service --- " + Environment.NewLine;
				return;
			}

			if (this.tb_toSend.Text.Trim() != "") {
				this.irc.RfcPrivmsg(buddyIrcNick, this.tb_toSend.Text);
				// Only a real send restarts the throttle; blank or whitespace-only input sends
				// nothing and leaves the timestamp as it was.
				this.lastMessageTime = DateTime.Now;

				#region affichage de ce qui a été écrit - msg ou commande -
				// Any status other than "ONLINE" or "OFFLINE" still sends the message but writes
				// nothing to the history.
				switch(this.buddyStatus) {
					case "ONLINE" :
						tb_chat.Text += "You said:" + Environment.NewLine + "    " + this.tb_toSend.Text + Environment.NewLine;
						break;
					case "OFFLINE" :
						tb_chat.Text += "You said: (" + this.buddyNick + " seems to be OFFLINE)" + Environment.NewLine + "    " + this.tb_toSend.Text + Environment.NewLine;
						break;
				}
				#endregion
				// Clearing the box fires tb_toSend_TextChanged, which sends the not-typing notice
				// while typing is true.
				this.tb_toSend.Text = "";
			}
		}

		/// <summary>
		/// On window close, signal that we stopped typing if needed
		/// </summary>
		private void ChatForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Without this the teammate would keep seeing the typing notice after the window
			// closes.
			if (this.typing)
				this.irc.RfcPrivmsg(this.buddyIrcNick, CMPASK_IAMNOTTYPING);
			// we un-register the form from the collection of 2nd windows
			this.chatWindows.Remove(this);
		}

		/// <summary>
		/// On window resize, we resize the sub objects too
		/// </summary>
		private void ChatForm_Resize(object sender, System.EventArgs e)
		{
			this.tb_chat.Width = this.Width-24;
			this.tb_chat.Height = this.Height-96;
			this.tb_toSend.Top = this.Height-76;
			this.tb_toSend.Width = this.Width-108;
			this.bt_send.Top = this.Height-80;
			this.bt_send.Left = this.Width-92;
			// bt_unloadform moves with bt_send so it stays covered by it; it exists only as the
			// CancelButton for Escape.
			this.bt_unloadform.Top = this.Height-80;
			this.bt_unloadform.Left = this.Width-92;
		}

		/// <summary>
		/// On new text in the conversation history, move the scrollbar to bottom so the added text appear directly
		/// </summary>
		private void tb_chat_TextChanged(object sender, System.EventArgs e)
		{
			// Putting the caret at the end before ScrollToCaret keeps the newest line in view.
			this.tb_chat.SelectionStart = tb_chat.Text.Length;
			this.tb_chat.ScrollToCaret();
		}

		/// <summary>
		/// On timer tick event : blink while necessary
		/// </summary>
		private void tm_flashWindow_Tick(object sender, System.EventArgs e)
		{
			// flash runs 0, 1, 2, so the invert argument goes 0, 1, 0 over three ticks of 1000 ms
			// before the timer stops.
			FlashWindow(this.Handle.ToInt32(), flash%2);
			if (++flash > 2)
				tm_flashWindow.Enabled = false;
		}

		#endregion

		#region methodes

		/// <summary>
		/// Write given parameter into the edit box, as said by the team mate
		/// </summary>
		/// <param name="toWrite">Datat to write to the chat box</param>
		public void WriteToChatBox(string toWrite)
		{
			// clean messages relative to remote user is typing
			sb_chat.Panels[0].Text = "";
			// An incoming message also clears any typing notice shown in the status bar.
			tb_chat.Text += this.buddyNick + " said:" + Environment.NewLine + "    " + toWrite + Environment.NewLine;
		}

		public void SignalIsTyping(bool isTyping) {
			if (isTyping) { 
				sb_chat.Panels[0].Text = this.buddyNick + " is typing a message";
			} else {
				sb_chat.Panels[0].Text = "";
			}
		}

		/// <summary>
		/// Blink if no window focus ...
		/// </summary>
		public void Blink() {
			// Blink does nothing while the form or one of its controls has focus; a new call
			// restarts the three-tick sequence from zero.
			if (this.ContainsFocus) // prefer to test it in this function, as it allows more flexibility
				return;

			// else
			flash = 0;
			tm_flashWindow.Enabled = true;
		}

		public void SetBuddyStatus(string _buddyStatus) {
			// A teammate going offline cannot still be typing, so the notice is cleared.
			if (_buddyStatus == "OFFLINE")
				sb_chat.Panels[0].Text = "";

			this.buddyStatus = _buddyStatus;
			// the title is rebuilt in full, with the status (OFFLINE or ONLINE) at its end
			this.Text = this.title + " - " + _buddyStatus;
		}

		/// <summary>
		/// When escape key is pressed, clicking on the bt_unloadform Button fires event
		/// </summary>
		private void bt_unloadform_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void tb_toSend_TextChanged(object sender, System.EventArgs e)
		{
			if (!typing) {
				this.typing = true;
				this.irc.RfcPrivmsg(this.buddyIrcNick, CMPASK_IAMTYPING);
			} else if (this.tb_toSend.Text == "") {
				this.typing = false;
				this.irc.RfcPrivmsg(this.buddyIrcNick, CMPASK_IAMNOTTYPING);
			}
		}


		#endregion

		#region accesseurs

		/// <summary>
		/// Returns the IRC nick, not the in-game nick.
		/// </summary>
		public string Buddy {
			get { return this.buddyIrcNick; }
		}

		#endregion
	}
}
