/*
 * Main window of a game-server launcher. It logs in to a web service with values read from the
 * current user's registry, fetches that user's saved servers, shows one list row per server, and
 * starts one background thread per server to query live details. Results come back through
 * m_DelegateUpdateListViewFromThread to updateListView, which finds the matching row by address
 * and port and replaces both the serverList entry and the row. Selecting a row refreshes that
 * CServer and fills the status bars and icons; launching or auto-join passes it to the shared
 * CGame. MainForm_Load must create the delegate and mutex before RetrieveServers starts any
 * worker.
 */
namespace BF2AutoLoader
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Globalization;
	using System.Threading;
	using System.Drawing;
	using System.Collections;
	using System.Windows.Forms;
	using System.ComponentModel;
	using Microsoft.Win32;
	
	public class MainForm : System.Windows.Forms.Form {

		/// <summary>
		/// Kept index-aligned with lv_serverList.Items: row i shows serverList[i]. RetrieveServers
		/// clears both, and updateListView and DeleteServer always change both at the same index.
		/// </summary>
		private System.Collections.ArrayList serverList = new System.Collections.ArrayList();
		private System.Windows.Forms.Button bt_refreshServer;
		private System.Windows.Forms.Button bt_addServer;
		private System.Windows.Forms.Button bt_deleteServer;
		private System.Windows.Forms.Button bt_launch;
		private System.Windows.Forms.CheckBox cb_autoJoin;
		private System.Windows.Forms.PictureBox pb_banner;
		private System.Windows.Forms.Button bt_login;
		private LoginForm loginForm;
		private WaitForm waitForm;
		private AddServerForm addServerForm;
		private string username;
		private string password;
		private string url;
		private int userID;
		/// <summary>
		/// Set only by RefreshServerInfos from the selected row, so it stays null until a row is
		/// clicked or keyed. RetrieveServers and bt_deleteServer_Click reset it because their row
		/// indexes may no longer match.
		/// </summary>
		private CServer currentServer;
		/// <summary>
		/// Row index of currentServer, used by DeleteServer to remove the same position from both
		/// lists.
		/// </summary>
		private int indexCurrentServer;
		private System.Windows.Forms.Label lb_logged;
		private System.Windows.Forms.Label lb_serverName;
		private System.Windows.Forms.StatusBarPanel sbp_players;
		private System.Windows.Forms.StatusBarPanel sbp_ping;
		private System.Windows.Forms.StatusBar sb_serverInfos2;
		private System.Windows.Forms.StatusBarPanel sbp_autobalanced;
		private System.Windows.Forms.StatusBarPanel sbp_friendlyfire;
		private System.Windows.Forms.StatusBarPanel sbp_spawntime;
		private System.Windows.Forms.StatusBarPanel sbp_ticketratio;
		private System.Windows.Forms.StatusBar sb_serverInfos1;
		private System.Windows.Forms.StatusBarPanel sbp_mapname;
		private System.Windows.Forms.StatusBarPanel sbp_gametype;
		private System.Windows.Forms.StatusBarPanel sbp_password;
		private System.Windows.Forms.StatusBarPanel sbp_timelimit;
		private System.Windows.Forms.StatusBarPanel sbp_roundtime;
		/// <summary>
		/// Shared by every launch path: Login sets its game path, auto-join clears its server
		/// password, and the config buttons and add-server dialog use it.
		/// </summary>
		private CGame aGameInstance = new CGame();
		/// <summary>
		/// Gates RetrieveServers: with false it only empties the list.
		/// </summary>
		private bool logged = false;
		private System.Windows.Forms.Timer tmr_autoJoin;
		private System.Windows.Forms.PictureBox pb_loadlow;
		private System.Windows.Forms.PictureBox pb_windows;
		private System.Windows.Forms.PictureBox pb_gametype;
		private System.Windows.Forms.PictureBox pb_ranked;
		private System.Windows.Forms.PictureBox pb_voiced;
		private System.Windows.Forms.PictureBox pb_punkbuster;
		private System.Windows.Forms.PictureBox pb_background;
		private System.Windows.Forms.PictureBox pb_linux;
		private System.Windows.Forms.PictureBox pb_loadmedium;
		private System.Windows.Forms.PictureBox pb_64bits;
		private System.Windows.Forms.PictureBox pb_loadhigh;
		private System.Windows.Forms.PictureBox pb_dedicated;
		private System.Windows.Forms.PictureBox pb_space;
		private System.Windows.Forms.Button bt_config;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem_exit;
		private System.Windows.Forms.MenuItem menuItem_update;
		private System.Windows.Forms.MenuItem menuItem_config;
		private System.Windows.Forms.MenuItem menuItem_report;
		private System.Windows.Forms.MenuItem menuItem_faq;
		private System.Windows.Forms.MenuItem menuItem_about;
		private System.Windows.Forms.ListView lv_serverList;
		private System.Windows.Forms.ColumnHeader ch_ping;
		private System.Windows.Forms.ColumnHeader ch_serverName;
		private System.Windows.Forms.ColumnHeader ch_currentMap;
		private System.Windows.Forms.ColumnHeader ch_nbPlayers;
		private System.Windows.Forms.ContextMenu cm_favoriteList;
		private System.Windows.Forms.MenuItem contextMenu_moreInfos;
		private System.Windows.Forms.MenuItem contextMenu_join;
		private System.Windows.Forms.MenuItem menuItem4;
		
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Built in MainForm_Load, before RetrieveServers hands this form to the worker threads.
		/// </summary>
		public DelegateUpdateListViewMainFromThread m_DelegateUpdateListViewFromThread;

		/// <summary>
		/// Serializes updateListView, so two worker results can never interleave their edits of
		/// serverList and the rows.
		/// </summary>
		private System.Threading.Mutex myMutexThreadSync;

		// listview column indexes
		private const int INDEX_SERVERNAME 	= 0;
		private const int INDEX_PING		= 1;
		private const int INDEX_MAP			= 2;
		private const int INDEX_PLAYERS		= 3;

		public MainForm() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Mono records the thread that owns a form only if its handle exists before Load.
			// Otherwise the workers that RetrieveServers starts in Load run their Invoke calls
			// themselves, changing the list at the same time as the UI thread.
			this.CreateHandle();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// components owns the auto-join timer and the tooltip, which are created with it, so
			// disposing it stops and frees both.
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// bt_launch and cb_autoJoin start disabled until a row is clicked, and the timer ticks
		/// every 2000 ms once enabled. The three load boxes share x=8 and the three OS boxes share
		/// x=23, so only one of each group is meant to be visible at a time. pb_background is added
		/// last, so it is drawn beneath all the other controls.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.bt_refreshServer = new System.Windows.Forms.Button();
			this.bt_addServer = new System.Windows.Forms.Button();
			this.bt_deleteServer = new System.Windows.Forms.Button();
			this.bt_launch = new System.Windows.Forms.Button();
			this.cb_autoJoin = new System.Windows.Forms.CheckBox();
			this.sb_serverInfos2 = new System.Windows.Forms.StatusBar();
			this.sbp_ticketratio = new System.Windows.Forms.StatusBarPanel();
			this.sbp_spawntime = new System.Windows.Forms.StatusBarPanel();
			this.sbp_friendlyfire = new System.Windows.Forms.StatusBarPanel();
			this.sbp_autobalanced = new System.Windows.Forms.StatusBarPanel();
			this.sbp_players = new System.Windows.Forms.StatusBarPanel();
			this.sbp_ping = new System.Windows.Forms.StatusBarPanel();
			this.pb_banner = new System.Windows.Forms.PictureBox();
			this.lb_serverName = new System.Windows.Forms.Label();
			this.bt_login = new System.Windows.Forms.Button();
			this.lb_logged = new System.Windows.Forms.Label();
			this.sb_serverInfos1 = new System.Windows.Forms.StatusBar();
			this.sbp_mapname = new System.Windows.Forms.StatusBarPanel();
			this.sbp_gametype = new System.Windows.Forms.StatusBarPanel();
			this.sbp_password = new System.Windows.Forms.StatusBarPanel();
			this.sbp_timelimit = new System.Windows.Forms.StatusBarPanel();
			this.sbp_roundtime = new System.Windows.Forms.StatusBarPanel();
			this.tmr_autoJoin = new System.Windows.Forms.Timer(this.components);
			this.bt_config = new System.Windows.Forms.Button();
			this.pb_loadlow = new System.Windows.Forms.PictureBox();
			this.pb_windows = new System.Windows.Forms.PictureBox();
			this.pb_gametype = new System.Windows.Forms.PictureBox();
			this.pb_ranked = new System.Windows.Forms.PictureBox();
			this.pb_voiced = new System.Windows.Forms.PictureBox();
			this.pb_punkbuster = new System.Windows.Forms.PictureBox();
			this.pb_background = new System.Windows.Forms.PictureBox();
			this.pb_dedicated = new System.Windows.Forms.PictureBox();
			this.pb_linux = new System.Windows.Forms.PictureBox();
			this.pb_loadmedium = new System.Windows.Forms.PictureBox();
			this.pb_64bits = new System.Windows.Forms.PictureBox();
			this.pb_loadhigh = new System.Windows.Forms.PictureBox();
			this.pb_space = new System.Windows.Forms.PictureBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem_update = new System.Windows.Forms.MenuItem();
			this.menuItem_config = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem_exit = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem_report = new System.Windows.Forms.MenuItem();
			this.menuItem_faq = new System.Windows.Forms.MenuItem();
			this.menuItem_about = new System.Windows.Forms.MenuItem();
			this.lv_serverList = new System.Windows.Forms.ListView();
			this.ch_serverName = new System.Windows.Forms.ColumnHeader();
			this.ch_ping = new System.Windows.Forms.ColumnHeader();
			this.ch_currentMap = new System.Windows.Forms.ColumnHeader();
			this.ch_nbPlayers = new System.Windows.Forms.ColumnHeader();
			this.cm_favoriteList = new System.Windows.Forms.ContextMenu();
			this.contextMenu_moreInfos = new System.Windows.Forms.MenuItem();
			this.contextMenu_join = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.sbp_ticketratio)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_spawntime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_friendlyfire)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_autobalanced)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_players)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_ping)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_mapname)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_gametype)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_password)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_timelimit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_roundtime)).BeginInit();
			this.SuspendLayout();
			// 
			// bt_refreshServer
			// 
			this.bt_refreshServer.Location = new System.Drawing.Point(8, 348);
			this.bt_refreshServer.Name = "bt_refreshServer";
			this.bt_refreshServer.Size = new System.Drawing.Size(80, 23);
			this.bt_refreshServer.TabIndex = 1;
			this.bt_refreshServer.Text = "&Refresh list";
			this.bt_refreshServer.Click += new System.EventHandler(this.bt_refreshServer_Click);
			// 
			// bt_addServer
			// 
			this.bt_addServer.Location = new System.Drawing.Point(96, 348);
			this.bt_addServer.Name = "bt_addServer";
			this.bt_addServer.Size = new System.Drawing.Size(108, 23);
			this.bt_addServer.TabIndex = 2;
			this.bt_addServer.Text = "&Master Server List";
			this.bt_addServer.Click += new System.EventHandler(this.bt_addServer_Click);
			// 
			// bt_deleteServer
			// 
			this.bt_deleteServer.Location = new System.Drawing.Point(212, 348);
			this.bt_deleteServer.Name = "bt_deleteServer";
			this.bt_deleteServer.Size = new System.Drawing.Size(96, 23);
			this.bt_deleteServer.TabIndex = 3;
			this.bt_deleteServer.Text = "R&emove server";
			this.bt_deleteServer.Click += new System.EventHandler(this.bt_deleteServer_Click);
			// 
			// bt_launch
			// 
			this.bt_launch.Enabled = false;
			this.bt_launch.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.bt_launch.Location = new System.Drawing.Point(396, 348);
			this.bt_launch.Name = "bt_launch";
			this.bt_launch.Size = new System.Drawing.Size(68, 23);
			this.bt_launch.TabIndex = 4;
			this.bt_launch.Text = "LAUNCH";
			this.bt_launch.Click += new System.EventHandler(this.bt_launch_Click);
			// 
			// cb_autoJoin
			// 
			this.cb_autoJoin.Enabled = false;
			this.cb_autoJoin.Location = new System.Drawing.Point(316, 348);
			this.cb_autoJoin.Name = "cb_autoJoin";
			this.cb_autoJoin.Size = new System.Drawing.Size(80, 24);
			this.cb_autoJoin.TabIndex = 5;
			this.cb_autoJoin.Text = "&Auto Join";
			this.toolTip1.SetToolTip(this.cb_autoJoin, "When enabled, bf2autoloader will automaticly join the server when a slot will be " +
				"available.");
			this.cb_autoJoin.CheckedChanged += new System.EventHandler(this.cb_autoJoin_CheckedChanged);
			// 
			// sb_serverInfos2
			// 
			this.sb_serverInfos2.Location = new System.Drawing.Point(0, 437);
			this.sb_serverInfos2.Name = "sb_serverInfos2";
			this.sb_serverInfos2.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																							   this.sbp_ticketratio,
																							   this.sbp_spawntime,
																							   this.sbp_friendlyfire,
																							   this.sbp_autobalanced,
																							   this.sbp_players,
																							   this.sbp_ping});
			this.sb_serverInfos2.ShowPanels = true;
			this.sb_serverInfos2.Size = new System.Drawing.Size(470, 22);
			this.sb_serverInfos2.SizingGrip = false;
			this.sb_serverInfos2.TabIndex = 6;
			// 
			// sbp_ticketratio
			// 
			this.sbp_ticketratio.Width = 70;
			// 
			// sbp_spawntime
			// 
			this.sbp_spawntime.Width = 70;
			// 
			// sbp_friendlyfire
			// 
			this.sbp_friendlyfire.Width = 89;
			// 
			// sbp_autobalanced
			// 
			this.sbp_autobalanced.Width = 97;
			// 
			// sbp_players
			// 
			this.sbp_players.Width = 79;
			// 
			// sbp_ping
			// 
			this.sbp_ping.Width = 65;
			// 
			// pb_banner
			// 
			this.pb_banner.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pb_banner.Image = ((System.Drawing.Image)(resources.GetObject("pb_banner.Image")));
			this.pb_banner.Location = new System.Drawing.Point(8, 8);
			this.pb_banner.Name = "pb_banner";
			this.pb_banner.Size = new System.Drawing.Size(456, 77);
			this.pb_banner.TabIndex = 7;
			this.pb_banner.TabStop = false;
			this.pb_banner.Click += new System.EventHandler(this.pb_banner_Click);
			// 
			// lb_serverName
			// 
			this.lb_serverName.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(26)), ((System.Byte)(26)), ((System.Byte)(26)));
			this.lb_serverName.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lb_serverName.ForeColor = System.Drawing.Color.White;
			this.lb_serverName.Location = new System.Drawing.Point(123, 384);
			this.lb_serverName.Name = "lb_serverName";
			this.lb_serverName.Size = new System.Drawing.Size(341, 20);
			this.lb_serverName.TabIndex = 9;
			this.lb_serverName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// bt_login
			// 
			this.bt_login.Location = new System.Drawing.Point(8, 96);
			this.bt_login.Name = "bt_login";
			this.bt_login.Size = new System.Drawing.Size(88, 23);
			this.bt_login.TabIndex = 10;
			this.bt_login.Text = "&Login";
			this.bt_login.Click += new System.EventHandler(this.bt_login_Click);
			// 
			// lb_logged
			// 
			this.lb_logged.Location = new System.Drawing.Point(108, 96);
			this.lb_logged.Name = "lb_logged";
			this.lb_logged.Size = new System.Drawing.Size(240, 23);
			this.lb_logged.TabIndex = 11;
			this.lb_logged.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// sb_serverInfos1
			// 
			this.sb_serverInfos1.Location = new System.Drawing.Point(0, 415);
			this.sb_serverInfos1.Name = "sb_serverInfos1";
			this.sb_serverInfos1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																							   this.sbp_mapname,
																							   this.sbp_gametype,
																							   this.sbp_password,
																							   this.sbp_timelimit,
																							   this.sbp_roundtime});
			this.sb_serverInfos1.ShowPanels = true;
			this.sb_serverInfos1.Size = new System.Drawing.Size(470, 22);
			this.sb_serverInfos1.SizingGrip = false;
			this.sb_serverInfos1.TabIndex = 12;
			// 
			// sbp_mapname
			// 
			this.sbp_mapname.Width = 134;
			// 
			// sbp_gametype
			// 
			this.sbp_gametype.Width = 64;
			// 
			// sbp_password
			// 
			this.sbp_password.Width = 84;
			// 
			// sbp_timelimit
			// 
			this.sbp_timelimit.Width = 94;
			// 
			// sbp_roundtime
			// 
			this.sbp_roundtime.Width = 94;
			// 
			// tmr_autoJoin
			// 
			this.tmr_autoJoin.Interval = 2000;
			this.tmr_autoJoin.Tick += new System.EventHandler(this.tmr_autoJoin_Tick);
			// 
			// bt_config
			// 
			this.bt_config.Location = new System.Drawing.Point(360, 96);
			this.bt_config.Name = "bt_config";
			this.bt_config.Size = new System.Drawing.Size(104, 23);
			this.bt_config.TabIndex = 13;
			this.bt_config.Text = "&Configuration";
			this.bt_config.Click += new System.EventHandler(this.bt_config_Click);
			// 
			// pb_loadlow
			// 
			this.pb_loadlow.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pb_loadlow.BackgroundImage")));
			this.pb_loadlow.Location = new System.Drawing.Point(8, 384);
			this.pb_loadlow.Name = "pb_loadlow";
			this.pb_loadlow.Size = new System.Drawing.Size(15, 20);
			this.pb_loadlow.TabIndex = 14;
			this.pb_loadlow.TabStop = false;
			this.pb_loadlow.Visible = false;
			// 
			// pb_windows
			// 
			this.pb_windows.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pb_windows.BackgroundImage")));
			this.pb_windows.Location = new System.Drawing.Point(23, 384);
			this.pb_windows.Name = "pb_windows";
			this.pb_windows.Size = new System.Drawing.Size(15, 20);
			this.pb_windows.TabIndex = 15;
			this.pb_windows.TabStop = false;
			this.pb_windows.Visible = false;
			// 
			// pb_gametype
			// 
			this.pb_gametype.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(26)), ((System.Byte)(26)), ((System.Byte)(26)));
			this.pb_gametype.Location = new System.Drawing.Point(38, 384);
			this.pb_gametype.Name = "pb_gametype";
			this.pb_gametype.Size = new System.Drawing.Size(15, 20);
			this.pb_gametype.TabIndex = 16;
			this.pb_gametype.TabStop = false;
			// 
			// pb_ranked
			// 
			this.pb_ranked.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(26)), ((System.Byte)(26)), ((System.Byte)(26)));
			this.pb_ranked.Location = new System.Drawing.Point(53, 384);
			this.pb_ranked.Name = "pb_ranked";
			this.pb_ranked.Size = new System.Drawing.Size(15, 20);
			this.pb_ranked.TabIndex = 17;
			this.pb_ranked.TabStop = false;
			// 
			// pb_voiced
			// 
			this.pb_voiced.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(26)), ((System.Byte)(26)), ((System.Byte)(26)));
			this.pb_voiced.Location = new System.Drawing.Point(68, 384);
			this.pb_voiced.Name = "pb_voiced";
			this.pb_voiced.Size = new System.Drawing.Size(15, 20);
			this.pb_voiced.TabIndex = 18;
			this.pb_voiced.TabStop = false;
			// 
			// pb_punkbuster
			// 
			this.pb_punkbuster.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(26)), ((System.Byte)(26)), ((System.Byte)(26)));
			this.pb_punkbuster.Location = new System.Drawing.Point(83, 384);
			this.pb_punkbuster.Name = "pb_punkbuster";
			this.pb_punkbuster.Size = new System.Drawing.Size(15, 20);
			this.pb_punkbuster.TabIndex = 19;
			this.pb_punkbuster.TabStop = false;
			// 
			// pb_background
			// 
			this.pb_background.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pb_background.Image = ((System.Drawing.Image)(resources.GetObject("pb_background.Image")));
			this.pb_background.Location = new System.Drawing.Point(8, 384);
			this.pb_background.Name = "pb_background";
			this.pb_background.Size = new System.Drawing.Size(105, 20);
			this.pb_background.TabIndex = 20;
			this.pb_background.TabStop = false;
			// 
			// pb_dedicated
			// 
			this.pb_dedicated.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(26)), ((System.Byte)(26)), ((System.Byte)(26)));
			this.pb_dedicated.Location = new System.Drawing.Point(98, 384);
			this.pb_dedicated.Name = "pb_dedicated";
			this.pb_dedicated.Size = new System.Drawing.Size(15, 20);
			this.pb_dedicated.TabIndex = 21;
			this.pb_dedicated.TabStop = false;
			// 
			// pb_linux
			// 
			this.pb_linux.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pb_linux.BackgroundImage")));
			this.pb_linux.Location = new System.Drawing.Point(23, 384);
			this.pb_linux.Name = "pb_linux";
			this.pb_linux.Size = new System.Drawing.Size(15, 20);
			this.pb_linux.TabIndex = 23;
			this.pb_linux.TabStop = false;
			this.pb_linux.Visible = false;
			// 
			// pb_loadmedium
			// 
			this.pb_loadmedium.Image = ((System.Drawing.Image)(resources.GetObject("pb_loadmedium.Image")));
			this.pb_loadmedium.Location = new System.Drawing.Point(8, 384);
			this.pb_loadmedium.Name = "pb_loadmedium";
			this.pb_loadmedium.Size = new System.Drawing.Size(15, 20);
			this.pb_loadmedium.TabIndex = 22;
			this.pb_loadmedium.TabStop = false;
			this.pb_loadmedium.Visible = false;
			// 
			// pb_64bits
			// 
			this.pb_64bits.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pb_64bits.BackgroundImage")));
			this.pb_64bits.Location = new System.Drawing.Point(23, 384);
			this.pb_64bits.Name = "pb_64bits";
			this.pb_64bits.Size = new System.Drawing.Size(15, 20);
			this.pb_64bits.TabIndex = 25;
			this.pb_64bits.TabStop = false;
			this.pb_64bits.Visible = false;
			// 
			// pb_loadhigh
			// 
			this.pb_loadhigh.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pb_loadhigh.BackgroundImage")));
			this.pb_loadhigh.Location = new System.Drawing.Point(8, 384);
			this.pb_loadhigh.Name = "pb_loadhigh";
			this.pb_loadhigh.Size = new System.Drawing.Size(15, 20);
			this.pb_loadhigh.TabIndex = 24;
			this.pb_loadhigh.TabStop = false;
			this.pb_loadhigh.Visible = false;
			// 
			// pb_space
			// 
			this.pb_space.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(26)), ((System.Byte)(26)), ((System.Byte)(26)));
			this.pb_space.Location = new System.Drawing.Point(113, 384);
			this.pb_space.Name = "pb_space";
			this.pb_space.Size = new System.Drawing.Size(10, 20);
			this.pb_space.TabIndex = 26;
			this.pb_space.TabStop = false;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1,
																					  this.menuItem2});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem_update,
																					  this.menuItem_config,
																					  this.menuItem4,
																					  this.menuItem_exit});
			this.menuItem1.Text = "&File";
			// 
			// menuItem_update
			// 
			this.menuItem_update.Index = 0;
			this.menuItem_update.Text = "&Update";
			this.menuItem_update.Click += new System.EventHandler(this.menuItem_update_Click);
			// 
			// menuItem_config
			// 
			this.menuItem_config.Index = 1;
			this.menuItem_config.Text = "&Configuration";
			this.menuItem_config.Click += new System.EventHandler(this.menuItem_config_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 2;
			this.menuItem4.Text = "-";
			// 
			// menuItem_exit
			// 
			this.menuItem_exit.Index = 3;
			this.menuItem_exit.Text = "&Exit";
			this.menuItem_exit.Click += new System.EventHandler(this.menuItem_exit_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem_report,
																					  this.menuItem_faq,
																					  this.menuItem_about});
			this.menuItem2.Text = "&Help";
			// 
			// menuItem_report
			// 
			this.menuItem_report.Index = 0;
			this.menuItem_report.Text = "&Report a bug / Forums";
			this.menuItem_report.Click += new System.EventHandler(this.menuItem_report_Click);
			// 
			// menuItem_faq
			// 
			this.menuItem_faq.Index = 1;
			this.menuItem_faq.Text = "&FAQ";
			this.menuItem_faq.Click += new System.EventHandler(this.menuItem_faq_Click);
			// 
			// menuItem_about
			// 
			this.menuItem_about.Index = 2;
			this.menuItem_about.Text = "&About";
			this.menuItem_about.Click += new System.EventHandler(this.menuItem_about_Click);
			// 
			// lv_serverList
			// 
			this.lv_serverList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.ch_serverName,
																							this.ch_ping,
																							this.ch_currentMap,
																							this.ch_nbPlayers});
			this.lv_serverList.FullRowSelect = true;
			this.lv_serverList.HideSelection = false;
			this.lv_serverList.Location = new System.Drawing.Point(8, 128);
			this.lv_serverList.MultiSelect = false;
			this.lv_serverList.Name = "lv_serverList";
			this.lv_serverList.Size = new System.Drawing.Size(456, 212);
			this.lv_serverList.TabIndex = 27;
			this.lv_serverList.View = System.Windows.Forms.View.Details;
			this.lv_serverList.Click += new System.EventHandler(this.lv_serverList_Click);
			this.lv_serverList.DoubleClick += new System.EventHandler(this.lv_serverList_DoubleClick);
			this.lv_serverList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lv_serverList_MouseUp);
			this.lv_serverList.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lv_serverList_KeyUp);
			// 
			// ch_serverName
			// 
			this.ch_serverName.Text = "Server Name";
			this.ch_serverName.Width = 215;
			// 
			// ch_ping
			// 
			this.ch_ping.Text = "Ping";
			this.ch_ping.Width = 35;
			// 
			// ch_currentMap
			// 
			this.ch_currentMap.Text = "Current Map";
			this.ch_currentMap.Width = 126;
			// 
			// ch_nbPlayers
			// 
			this.ch_nbPlayers.Text = "Players";
			// 
			// cm_favoriteList
			// 
			this.cm_favoriteList.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.contextMenu_moreInfos,
																							 this.contextMenu_join});
			// 
			// contextMenu_moreInfos
			// 
			this.contextMenu_moreInfos.Index = 0;
			this.contextMenu_moreInfos.Text = "Show more info";
			this.contextMenu_moreInfos.Click += new System.EventHandler(this.contextMenu_moreInfos_Click);
			// 
			// contextMenu_join
			// 
			this.contextMenu_join.Index = 1;
			this.contextMenu_join.Text = "Join this server";
			this.contextMenu_join.Click += new System.EventHandler(this.contextMenu_join_Click);
			// 
			// MainForm
			// 
			this.AcceptButton = this.bt_launch;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(470, 459);
			this.Controls.Add(this.lv_serverList);
			this.Controls.Add(this.pb_64bits);
			this.Controls.Add(this.pb_loadhigh);
			this.Controls.Add(this.pb_linux);
			this.Controls.Add(this.pb_loadmedium);
			this.Controls.Add(this.pb_windows);
			this.Controls.Add(this.pb_loadlow);
			this.Controls.Add(this.pb_space);
			this.Controls.Add(this.pb_dedicated);
			this.Controls.Add(this.pb_punkbuster);
			this.Controls.Add(this.pb_voiced);
			this.Controls.Add(this.pb_ranked);
			this.Controls.Add(this.pb_gametype);
			this.Controls.Add(this.bt_config);
			this.Controls.Add(this.sb_serverInfos1);
			this.Controls.Add(this.lb_logged);
			this.Controls.Add(this.bt_login);
			this.Controls.Add(this.lb_serverName);
			this.Controls.Add(this.pb_banner);
			this.Controls.Add(this.sb_serverInfos2);
			this.Controls.Add(this.cb_autoJoin);
			this.Controls.Add(this.bt_launch);
			this.Controls.Add(this.bt_deleteServer);
			this.Controls.Add(this.bt_addServer);
			this.Controls.Add(this.bt_refreshServer);
			this.Controls.Add(this.pb_background);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "BF2AutoLoader";
			this.Load += new System.EventHandler(this.MainForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.sbp_ticketratio)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_spawntime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_friendlyfire)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_autobalanced)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_players)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_ping)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_mapname)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_gametype)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_password)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_timelimit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbp_roundtime)).EndInit();
			this.ResumeLayout(false);

		}
	
		/// <summary>
		/// Windows Forms needs a single-threaded COM apartment on the UI thread for dialogs and the
		/// clipboard.
		/// </summary>
		[STAThread]
		private static void Main() {
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Steps run in this order: delegate and mutex, update check, silent login, a login dialog
		/// only if that failed, then the server list.
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e) {
			m_DelegateUpdateListViewFromThread = new DelegateUpdateListViewMainFromThread(this.updateListView); // main delegate instanciation
			myMutexThreadSync = new System.Threading.Mutex();

			// false suppresses the "latest version" message at startup.
			this.checkForUpdate(false);
			
			// Login(false) honours the stored remember flag. After an OK in the dialog,
			// Login(true) ignores that flag.
			this.Login(false);
			if(!logged) {
				loginForm = new LoginForm();
				if(loginForm.ShowDialog(this) == DialogResult.OK)
					this.Login(true);
				loginForm.Dispose();
			}
			// Without a successful login this only clears the list.
			this.RetrieveServers();
		}

		private void pb_banner_Click(object sender, System.EventArgs e) {
			MessageBox.Show("Copyright © 2005 - Jean Tremblay & Marc Lavoie (Canada)" + 
				Environment.NewLine + "Version " + Application.ProductVersion,
				"About BF2AutoLoader", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Logs in again and reloads the list only when the dialog returns OK; Cancel changes
		/// nothing.
		/// </summary>
		private void bt_login_Click(object sender, System.EventArgs e) {
			this.loginForm = new LoginForm();
			if(loginForm.ShowDialog(this) == DialogResult.OK) {
				this.Login(true);
				this.RetrieveServers();
			}
			loginForm.Dispose();
		}

		/// <summary>
		/// The add, refresh and remove buttons follow the login state, since each needs userID and
		/// url.
		/// </summary>
		private void updateButtonEnableState(bool enableThem) {
			if (enableThem) {
				this.bt_addServer.Enabled = true;
				this.bt_refreshServer.Enabled = true;
				this.bt_deleteServer.Enabled = true;
			}
			else {
				this.bt_addServer.Enabled = false;
				this.bt_refreshServer.Enabled = false;
				this.bt_deleteServer.Enabled = false;
			}
		}

		/// <summary>
		/// Reads credentials, the service address and the game path from HKCU
		/// Software\BF2AutoLoader. With no key or no "remember" value, or when "remember" is false
		/// and forceLog is not set, the user is shown as logged out. The form stays disabled while
		/// the wait form is shown.
		/// </summary>
		private void Login(bool forceLog) {
			this.Enabled = false;
			this.waitForm = new WaitForm("Login in progress...");
			this.waitForm.Show();
			this.waitForm.Refresh();
			RegistryKey BF2AutoLoaderKey = Registry.CurrentUser.OpenSubKey("Software\\BF2AutoLoader");
			if(BF2AutoLoaderKey != null && BF2AutoLoaderKey.GetValue("remember") != null) {
				if (forceLog || Convert.ToBoolean(BF2AutoLoaderKey.GetValue("remember").ToString())) {
					// The stored path wins. Otherwise the machine-wide InstallDir plus "\bf2.exe"
					// is used only if that file exists, and it is written back to the user key so
					// later logins take the first branch.
					if(BF2AutoLoaderKey.GetValue("bf2Path").ToString() != null && BF2AutoLoaderKey.GetValue("bf2Path").ToString() != "") 
						this.aGameInstance.Bf2Path = new FileInfo(BF2AutoLoaderKey.GetValue("bf2Path").ToString());
					else {
						RegistryKey BF2Key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Electronic Arts\\EA Games\\Battlefield 2");
						if (BF2Key != null && BF2Key.GetValue("InstallDir") != null && File.Exists(BF2Key.GetValue("InstallDir").ToString() + "\\bf2.exe")) {
							this.aGameInstance.Bf2Path = new FileInfo(BF2Key.GetValue("InstallDir").ToString() + "\\bf2.exe");
							// also update the registry
							RegistryKey currentUserKey = Registry.CurrentUser.CreateSubKey("Software\\BF2AutoLoader");
							currentUserKey.SetValue("bf2Path", BF2Key.GetValue("InstallDir").ToString() + "\\bf2.exe");
							currentUserKey.Close();
						}
						if (BF2Key != null)
							BF2Key.Close();
					}
					// These values are read only when remember is set or forceLog is true.
					this.username = BF2AutoLoaderKey.GetValue("username").ToString();
					this.password = BF2AutoLoaderKey.GetValue("password").ToString();
					this.url = BF2AutoLoaderKey.GetValue("serverURL").ToString();

					CWebWrapper webWrapper = new CWebWrapper();
					ArrayList parameters = new ArrayList();
					parameters.Add(username);
					parameters.Add(password);
					
					// The reply's first element is the user ID, or "error". On error, the third
					// element is a code: 0 means unknown username, 1 means wrong password.
					ArrayList status = webWrapper.Request(url, "login", parameters);
					if(status != null) {
						if(status[0].ToString() != "error") {
							logged = true;
							userID = Convert.ToInt32(status[0]);
							this.lb_logged.Text = "Logged in as " + username;
							updateButtonEnableState(true);
						} else if (Convert.ToInt32(status[2]) == 0) { // unknown username
							if(MessageBox.Show("Username not found, would you like to sign in?", "Login error", 
								MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
								// A null reply to "signin" is treated as a rejected name or an
								// over-long username or password.
								status = webWrapper.Request(url, "signin", parameters);
								if(status == null) {
									MessageBox.Show("Username already exists or username and/or password too long", "Signin error",
										MessageBoxButtons.OK, MessageBoxIcon.Error); 
									logged = false;
									this.lb_logged.Text = "Not logged in";
									updateButtonEnableState(false);
								} else {
									logged = true;
									userID = Convert.ToInt32(status[0]);
									this.lb_logged.Text = "Logged in as " + username;
									updateButtonEnableState(true);
								}
							} else {
								logged = false;
								this.lb_logged.Text = "Not logged in";
								updateButtonEnableState(false);
							}
						} else if (Convert.ToInt32(status[2]) == 1){ // wrong password
							MessageBox.Show("Password incorrect for username " + username, "Login error",
								MessageBoxButtons.OK, MessageBoxIcon.Error); 
							logged = false;
							this.lb_logged.Text = "Not logged in";
							updateButtonEnableState(false);
						}
					} else {
						// A null reply to "login" means the service could not be reached.
						MessageBox.Show("Cannot connect to main server. Please check your Internet connexion or try later.", 
							"Failed to connect to server.", MessageBoxButtons.OK, MessageBoxIcon.Error);
						logged = false;
						this.lb_logged.Text = "Not logged in";
						updateButtonEnableState(false);
					}
				} else {
					logged = false;
					this.lb_logged.Text = "Not logged in";
					updateButtonEnableState(false);
				}
			} else {
				logged = false;
				this.lb_logged.Text = "Not logged in";
				updateButtonEnableState(false);
			}
			// Runs on every path, so the form is re-enabled and the wait form closed whatever the
			// login outcome.
			if (BF2AutoLoaderKey != null)
				BF2AutoLoaderKey.Close();
			this.waitForm.Close();
			this.Enabled = true;
			this.Focus();
		}

		private void RetrieveServers() {
			// Both lists are cleared before the logged check, so a failed login also empties the
			// view.
			this.lv_serverList.Items.Clear();
			this.serverList.Clear();
			if(logged) {
				this.Enabled = false;
				this.waitForm = new WaitForm("Retrieving servers...");
				this.waitForm.Show();
				this.waitForm.Refresh();

				CWebWrapper webWrapper = new CWebWrapper();
				ArrayList parameters = new ArrayList();
				parameters.Add(userID.ToString());

				// Each entry is "ip:port". A reply of one blank entry means the user has no saved
				// servers.
				ArrayList ips = webWrapper.Request(url, "getServerListWithPort", parameters);
				
				if(ips != null) {
					if(ips.Count == 1 && ips[0].ToString().Trim() == "") {
						MessageBox.Show("You dont have any server on your list.\nTo add one, just click \"Master Server List\" button.",
							"Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
					else {
						foreach(string ip in ips) {
							string[] splitStr = ip.Split(':');
							serverList.Add(new CServer(splitStr[0], Convert.ToInt32(splitStr[1])));
						}

						// Each row first shows only the address with "?" placeholders. Its worker
						// receives index i, which updateListView later checks against the current
						// rows.
						for (int i =0; i < serverList.Count;i++) {
							CServer server2Check = (CServer) this.serverList[i];

							// temporary setting to values
							string[] temporaryServerValues = {	server2Check.Ip,
								"?",
								"?",
								"?"
							};

							// add server to listview
							this.lv_serverList.Items.Add(new ListViewItem(temporaryServerValues));

							// create a thread to retrieve real server info
							CThreadStarter threadStarter = new CThreadStarter(server2Check.Ip, 
								server2Check.UdpPort, i, this);

							// Workers are not joined: the form is re-enabled while they still run,
							// and their results arrive through updateListView.
							Thread myUpdateListThread = new Thread(new ThreadStart(threadStarter.startUpdater)); // thread instanciation
							myUpdateListThread.Start();
						}
					}
				}
				this.waitForm.Close();
				this.Enabled = true;
				this.Focus();
				// The list was rebuilt, so any previous selection index is meaningless.
				this.currentServer = null;
			}
		}

		private void RefreshServerInfos() {
			// With no selection, nothing changes and currentServer keeps its earlier value.
			if(this.lv_serverList.SelectedItems.Count == 0) return;

			// The row index doubles as the serverList index because the two collections stay
			// aligned.
			currentServer = (CServer) serverList[this.lv_serverList.SelectedItems[0].Index];
			// refresh is called on the UI thread before any field below is read.
			currentServer.refresh();
			indexCurrentServer = this.lv_serverList.SelectedItems[0].Index;

			// While auto-join is checked, Launch stays disabled so the timer is the only way to
			// join.
			if (!this.cb_autoJoin.Checked) {
				this.bt_launch.Enabled = true;
			}

			if(currentServer.Hostname != null) {
				// Hostnames longer than 45 characters are cut: a 60-character name shows its first
				// 45 characters plus "...".
				if(currentServer.Hostname.Length > 45) 
					this.lb_serverName.Text = currentServer.Hostname.Substring(0,45) + "...";
				else
					this.lb_serverName.Text = currentServer.Hostname;
			}

			this.sbp_mapname.Text = currentServer.Mapname;

			// Only "gpm_cq" gets a readable name; any other game type is shown raw.
			switch(currentServer.GameType) {
				case "gpm_cq":
					this.sbp_gametype.Text = "Conquest";
					break;
				default:
					this.sbp_gametype.Text = currentServer.GameType;
					break;
			}
			// The bool becomes 1 or 0, so true reads "Password ON".
			this.sbp_password.Text = "Password " + this.Int2ONOFF(Convert.ToInt32(currentServer.Password));
			// Timelimit is shown in minutes: 1800 gives "TimeLimit 30 m".
			if(currentServer.Timelimit == 0) this.sbp_timelimit.Text = "No TimeLimit";
			else this.sbp_timelimit.Text = "TimeLimit " + (currentServer.Timelimit/60) + " m";
			this.sbp_roundtime.Text = "Nb of rounds " + currentServer.Roundtime.ToString(CultureInfo.CurrentCulture);

			this.sbp_ticketratio.Text = "Ticket " + currentServer.Bf2_ticketratio.ToString(CultureInfo.CurrentCulture) + "%";
			this.sbp_spawntime.Text = "Spawn " + currentServer.Bf2_spawntime.ToString(CultureInfo.CurrentCulture) + " s";
			this.sbp_friendlyfire.Text = "FriendlyFire " + this.Int2ONOFF(Convert.ToInt32(currentServer.Bf2_friendlyfire));
			this.sbp_autobalanced.Text = "AutoBalance " + this.Int2ONOFF(Convert.ToInt32(currentServer.Bf2_autobalanced));

			string numPlayers = currentServer.Numplayers.ToString(CultureInfo.CurrentCulture);
			string maxPlayers = currentServer.Maxplayers.ToString(CultureInfo.CurrentCulture);
			this.sbp_players.Text = numPlayers + "/" + maxPlayers + " players";
			this.sbp_ping.Text = currentServer.PingUDP.ToString(CultureInfo.CurrentCulture) + " ms";

			// Resets every icon first, so nothing is left over from the previously selected
			// server.
			this.HideIcons();

			// Only these three values show an OS icon; any other value leaves the OS slot empty.
			switch (currentServer.Bf2_os) {
				case "win32":
					this.pb_windows.Visible = true;
					break;
				case "linux":
					this.pb_linux.Visible = true;
					break;
				case "64":
					this.pb_64bits.Visible = true;
					break;
			} 
			// These dark boxes lie above pb_background. Hiding one lets that part of the
			// background image show, so a true flag reveals its marker.
			if (currentServer.Gamevariant == "bf2")     this.pb_gametype.Visible = false;
			if (currentServer.Bf2_ranked)          this.pb_ranked.Visible = false;
			if (currentServer.Bf2_voip)            this.pb_voiced.Visible = false;
			if (currentServer.Bf2_anticheat)       this.pb_punkbuster.Visible = false;
			if (currentServer.Bf2_dedicated)       this.pb_dedicated.Visible = false;

			// "automatically refresh item" when refreshing a single item
			if (currentServer.Hostname != null)
			{
				// A null hostname keeps the address placeholder in the name column.
				this.lv_serverList.Items[this.indexCurrentServer].SubItems[INDEX_SERVERNAME].Text = currentServer.Hostname;
			}
			this.lv_serverList.Items[this.indexCurrentServer].SubItems[INDEX_PING].Text		  = currentServer.PingUDP.ToString(CultureInfo.CurrentCulture);
			this.lv_serverList.Items[this.indexCurrentServer].SubItems[INDEX_PLAYERS].Text	  = currentServer.Numplayers.ToString(CultureInfo.CurrentCulture) + "/" + currentServer.Maxplayers.ToString(CultureInfo.CurrentCulture);
			this.lv_serverList.Items[this.indexCurrentServer].SubItems[INDEX_MAP].Text		  = currentServer.Mapname;
		}

		/// <summary>
		/// Only 0 gives "OFF"; every other value, negative included, gives "ON".
		/// </summary>
		private string Int2ONOFF(int intValue) {
			if(intValue == 0) return "OFF";
			return "ON";
		}

		private void HideIcons() {
			this.pb_loadlow.Visible = false;
			this.pb_loadmedium.Visible = false;
			this.pb_loadhigh.Visible = false;
			this.pb_windows.Visible = false;
			this.pb_linux.Visible = false;
			this.pb_64bits.Visible = false;
			this.pb_gametype.Visible = true;
			this.pb_ranked.Visible = true;
			this.pb_voiced.Visible = true;
			this.pb_punkbuster.Visible = true;
			this.pb_dedicated.Visible = true;
		}

		/// <summary>
		/// After a reload no row is selected, so auto-join and Launch stay off until a row is
		/// clicked.
		/// </summary>
		private void bt_refreshServer_Click(object sender, System.EventArgs e) {
			this.cb_autoJoin.Checked = false;
			this.cb_autoJoin.Enabled = false;
			this.bt_launch.Enabled = false;
			this.RetrieveServers();
		}
		
		private void cb_autoJoin_CheckedChanged(object sender, System.EventArgs e) {
			if(cb_autoJoin.Checked) {
				// Clearing the password when auto-join starts makes a passworded server ask for it
				// again in each session; unchecking keeps it for the launch that unchecks.
				this.aGameInstance.ServerPassword = null;
				// Checks once right away, then on every timer tick (2000 ms) while the box stays
				// checked; a check that launches at once unchecks it.
				this.AutoJoinCheck();
				if(cb_autoJoin.Checked) {
					tmr_autoJoin.Enabled = true;
					this.bt_launch.Enabled = false;
				}
			} else {
				// This branch also runs when AutoJoinCheck unchecks the box just before launching,
				// so the timer stops before the game starts.
				this.tmr_autoJoin.Enabled = false;
				this.bt_launch.Enabled = true;
			}
		}

		private void tmr_autoJoin_Tick(object sender, System.EventArgs e) {
			this.AutoJoinCheck();
		}

		/// <summary>
		/// Refreshes the selected server and launches once it has a free slot. If no row is
		/// selected, it works on whatever currentServer already holds.
		/// </summary>
		private void AutoJoinCheck() {
			this.RefreshServerInfos();
			if(currentServer == null) return;
			// ServerPassword is cleared when auto-join starts, so the password is asked for at
			// most once per auto-join session.
			if(currentServer.Password && aGameInstance.ServerPassword == null) {
				aGameInstance.requestServerPassword();
			}
			// Unchecking before LaunchGame stops the timer through CheckedChanged, so a later tick
			// cannot launch a second time.
			if(!currentServer.isFull() && this.cb_autoJoin.Checked) {
				this.cb_autoJoin.Checked = false;
				this.tmr_autoJoin.Enabled = false;
				this.aGameInstance.LaunchGame(currentServer);
			}
		}
		private void bt_launch_Click(object sender, System.EventArgs e) {
			this.LaunchGameWithASelectedServer();
		}

		/// <summary>
		/// Unchecking auto-join first stops the timer and, through CheckedChanged, re-enables
		/// Launch. Unlike AutoJoinCheck, a passworded server prompts on every launch.
		/// </summary>
		private void LaunchGameWithASelectedServer() {
			this.cb_autoJoin.Checked = false;
			this.tmr_autoJoin.Enabled = false;
			if(currentServer == null) return;
			if(currentServer.Password) {
				aGameInstance.requestServerPassword();
			}
			// A full server is not launched; the message points the user to auto-join instead.
			if(currentServer.isFull()) {
				MessageBox.Show("The server you selected is full." + Environment.NewLine + "Please " + 
					"press 'Auto-Join' and you will be connected as soon as a slot is free.",
					"Server is full", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			} else
				aGameInstance.LaunchGame(currentServer);
		}

		private void bt_addServer_Click(object sender, System.EventArgs e) {
			string serverIps = "";
			this.addServerForm = new AddServerForm(this.aGameInstance);
			if(addServerForm.ShowDialog(this) == DialogResult.OK) {
				this.waitForm = new WaitForm("Adding server to list...");
				this.waitForm.Show();
				this.waitForm.Refresh();
				CWebWrapper webWrapper = new CWebWrapper();
				ArrayList parameters = new ArrayList();
				parameters.Add(userID);
				// Entries are joined with '|': "a:1" and "b:2" become "a:1|b:2|", and the trailing
				// '|' is then removed.
				foreach(string s in this.addServerForm.ServerIPs)
					serverIps = serverIps + s + "|";
				// With nothing chosen in the dialog, no request is sent.
				if (serverIps != "") {
					serverIps = serverIps.Remove(serverIps.Length - 1, 1); // remove last |
					parameters.Add(serverIps);
					addServerForm.Close();
					
					ArrayList status = webWrapper.Request(url, "addServerWithPort", parameters);
					if(status != null) {
						this.waitForm.Close();
						// The list is reloaded only when the service answered; otherwise the view
						// is left as it was.
						this.RetrieveServers();
						
					}
				}
				this.waitForm.Close();
			}
			addServerForm.Dispose();
		}

		/// <summary>
		/// Stops auto-join, then clears currentServer whether or not the removal happened, so
		/// Launch and delete need a new selection.
		/// </summary>
		private void bt_deleteServer_Click(object sender, System.EventArgs e) {
			this.cb_autoJoin.Checked = false;
			this.DeleteServer();
			this.currentServer = null;
		}

		private void DeleteServer() {
			if(currentServer == null) {
				MessageBox.Show("No server selected", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			} else {
				string serverName = currentServer.Hostname;
				// A blank or missing hostname falls back to the address in the confirmation text.
				if (serverName == null || serverName.Trim() == "") serverName = currentServer.Ip;
				if(MessageBox.Show("Remove server \"" + serverName + "\" ?", "Confirm remove",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
					this.waitForm = new WaitForm("Deleting server...");
					this.waitForm.Show();
					this.waitForm.Refresh();
					CWebWrapper webWrapper = new CWebWrapper();
					ArrayList parameters = new ArrayList();
					parameters.Add(userID);
					parameters.Add(currentServer.Ip);
					parameters.Add(currentServer.UdpPort);
					
					ArrayList status = webWrapper.Request(url, "deleteServerWithPort", parameters);
					this.waitForm.Close();
					// Both lists lose the same index only when the service answered, which keeps
					// them aligned. Later rows shift up, and updateListView finds them again by
					// address.
					if(status != null) {
						serverList.RemoveAt(indexCurrentServer);
						this.lv_serverList.Items.RemoveAt(indexCurrentServer);
					}
				}
			}
		}

		private void bt_config_Click(object sender, System.EventArgs e) {
			this.aGameInstance.ConfigGame();
		}

		private void menuItem_update_Click(object sender, System.EventArgs e) {
			checkForUpdate(true);
		}

		/// <summary>
		/// The flag decides whether a "latest version" message appears: startup passes false, the
		/// menu passes true.
		/// </summary>
		private void checkForUpdate(bool _signalIfNotUpdate) {
			CUpdater updater = new CUpdater(Application.ProductVersion);

			if(updater.isUpdateNeeded()) {
				WebDownloadForm webDownloadForm = new WebDownloadForm(updater, this);
				webDownloadForm.StartDownload();
			} else {
				if (_signalIfNotUpdate) {
					MessageBox.Show("You have the latest version of BF2AutoLoader.");
				}
			}
		}

		private void menuItem_exit_Click(object sender, System.EventArgs e) {
			// Ends the process at once, worker threads included, without the form's normal close.
			System.Environment.Exit(0);
		}

		private void menuItem_about_Click(object sender, System.EventArgs e) {
			MessageBox.Show("Copyright © 2005 - Jean Tremblay & Marc Lavoie (Canada)" + 
				Environment.NewLine + "Version " + Application.ProductVersion,
				"About BF2AutoLoader", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void menuItem_config_Click(object sender, System.EventArgs e) {
			this.aGameInstance.ConfigGame();
		}

		private void menuItem_report_Click(object sender, System.EventArgs e) {
			Process.Start("http://bf2autoloader.example/phpBB2/index.php");
		}

		private void menuItem_faq_Click(object sender, System.EventArgs e) {
			Process.Start("http://bf2autoloader.example/faq.php");
		}

		/// <summary>
		/// Any click stops a running auto-join before loading the clicked server's details.
		/// </summary>
		private void lv_serverList_Click(object sender, System.EventArgs e) {
			this.cb_autoJoin.Enabled = true;
			this.bt_launch.Enabled = true;
			this.cb_autoJoin.Checked = false;
			this.tmr_autoJoin.Enabled = false;
			this.RefreshServerInfos();
		}

		/// <summary>
		/// Keyboard moves, such as arrow keys, change the selection too, so they get the same reset
		/// and refresh.
		/// </summary>
		private void lv_serverList_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			this.cb_autoJoin.Checked = false;
			this.tmr_autoJoin.Enabled = false;
			this.RefreshServerInfos();
		}

		// GFM - Global Form Modification
		private void updateListView(System.Collections.ArrayList server2Add) { 

			// Every return path below releases the mutex before leaving.
			myMutexThreadSync.WaitOne();

			// The payload is [0] the row index given to CThreadStarter in RetrieveServers and [1]
			// the refreshed CServer. A delete or a reload can move the rows while a worker is still
			// querying, so the row is looked up again by the server's address, and a server no
			// longer listed is dropped.
			int vi_position = Convert.ToInt32(server2Add[0]);
			CServer vo_server = (CServer)server2Add[1];
			// For example, a worker started at index 3 whose server is now at index 2 after a
			// delete is matched again by Ip and UdpPort; if no row matches, the result is dropped.
			if (vi_position >= serverList.Count || ((CServer)serverList[vi_position]).Ip != vo_server.Ip || ((CServer)serverList[vi_position]).UdpPort != vo_server.UdpPort) {
				vi_position = -1;
				for (int i = 0; i < serverList.Count; i++)
					if (((CServer)serverList[i]).Ip == vo_server.Ip && ((CServer)serverList[i]).UdpPort == vo_server.UdpPort)
						vi_position = i;
				if (vi_position < 0) {
					myMutexThreadSync.ReleaseMutex();
					return;
				}
			}

			// The worker's CServer replaces the stored one, so a later selection reads these
			// refreshed values.
			this.serverList[vi_position] = vo_server; // update global array

			// Order must match the columns: name, ping, map, players, as in INDEX_SERVERNAME
			// through INDEX_PLAYERS.
			string [] llo_temp = {
									vo_server.Hostname,
									vo_server.PingUDP.ToString(CultureInfo.CurrentCulture),
									vo_server.Mapname,
									vo_server.Numplayers + "/" + vo_server.Maxplayers
								};
					
			// update visual list
			this.lv_serverList.Items[vi_position] = new ListViewItem(llo_temp);

			myMutexThreadSync.ReleaseMutex();
		}

		private void lv_serverList_DoubleClick(object sender, System.EventArgs e) {
			this.LaunchGameWithASelectedServer();
		}

		private void contextMenu_moreInfos_Click(object sender, System.EventArgs e) {
			// Shows the server last loaded by RefreshServerInfos, which may differ from the row
			// under the cursor.
			ServerInfos newServerInfo = new ServerInfos(currentServer);
			newServerInfo.Show();
		}

		private void lv_serverList_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The menu opens only on a right-button release while a row is selected.
			if (e.Button == System.Windows.Forms.MouseButtons.Right && lv_serverList.SelectedItems.Count != 0)
			{
				cm_favoriteList.Show(lv_serverList, new Point(e.X,e.Y));
			}
		}

		private void contextMenu_join_Click(object sender, System.EventArgs e) {
			this.LaunchGameWithASelectedServer();
		}
	}
}
