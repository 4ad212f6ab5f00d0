/*
 * Downloads a game server list from a master server over TCP, queries each server in the
 * background, and lets the user pick favourites from the results. On load,
 * retreiveMasterServerList fills serverList with address and port entries. A 250 ms timer then
 * starts one thread per server, nine per tick, and answers come back through updateListView, which
 * stores the answered server and shows it if it passes the filter controls. Selected rows are
 * copied into the lower list, and Done turns that list into "ip:port" strings exposed by
 * ServerIPs. Both lists use the same eight-slot row layout, and the context menu and refresh act
 * on whichever list last got a mouse-up.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace BF2AutoLoader
{
	public class AddServerForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Subitem positions in every server row. Slots 0 to 5 match the six columns of both lists.
		/// Slots 6 and 7 hold the UDP query port and the host port, which have no column, so they
		/// are stored with the row but not displayed.
		/// </summary>
		private const int INDEX_VERSION=0;
		private const int INDEX_IP=1;
		private const int INDEX_PING=2;
		private const int INDEX_SERVERNAME=3;
		private const int INDEX_MAP=4;
		private const int INDEX_PLAYERS=5;
		private const int INDEX_UDPPORT=6;
		private const int INDEX_TCPPORT=7;

		/// <summary>
		/// Bound to updateListView in Load, so code holding this form can hand an answered server
		/// back to it.
		/// </summary>
		public DelegateUpdateListViewFromThread m_DelegateUpdateListViewFromThread;
		/// <summary>
		/// Held by updateListView while it writes into serverList and the list view.
		/// </summary>
		private System.Threading.Mutex myMutexThreadSync;
		private System.Collections.ArrayList serverIPs;
		private System.Windows.Forms.ListView lv_serverList;
		private System.Windows.Forms.ListView lv_serverIPtoAdd;
		/// <summary>
		/// Every server from the master list, in arrival order. The position of each entry is the
		/// index given to its updater thread and later used by updateListView to store the answer.
		/// </summary>
		private System.Collections.ArrayList serverList;
		/// <summary>
		/// Next serverList position the timer will hand to an updater thread.
		/// </summary>
		private int indexServersToBeUpdated;
		private System.Windows.Forms.Button bt_addServer;
		private System.Windows.Forms.ColumnHeader ch_serverIP;
		private System.Windows.Forms.ColumnHeader ch_ping;
		private System.Windows.Forms.ColumnHeader ch_serverName;
		private System.Windows.Forms.ColumnHeader ch_currentMap;
		private System.Windows.Forms.ColumnHeader ch_nbPlayers;
		private System.Windows.Forms.ColumnHeader ch_version;
		private System.Windows.Forms.Button bt_cancel;
		private System.Windows.Forms.Button bt_done;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.Button bt_remove;
		private System.Windows.Forms.Label lb_serverIPtoAdd;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox cb_filter_serverFull;
		
		private System.Windows.Forms.Timer tm_updateSomeServers;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox tb_serverName;
		private System.Windows.Forms.CheckBox cb_hideEmpty;
		private System.Windows.Forms.CheckBox cb_punkbuster;
		private System.Windows.Forms.TextBox tb_mapName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tb_serverVersion;
		private System.Windows.Forms.MenuItem menuItem_Launch;
		private System.Windows.Forms.MenuItem menuItem_Add2Fav;
		private System.Windows.Forms.MenuItem menuItem_Refresh;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox tb_serverIP;
		/// <summary>
		/// The list that last received a mouse-up. RefreshServer and menuItem_Launch_Click act on
		/// its selection.
		/// </summary>
		private System.Windows.Forms.ListView lvCurrentlyFocused;
		private System.Windows.Forms.ContextMenu cm_rightClick;
		private System.Windows.Forms.CheckBox cb_ranked;
		private XmlSerializer xmlSerializer;
		private System.Windows.Forms.MenuItem menuItem_moreInfos;
		private System.Windows.Forms.Label lb_nbrServers;
		private System.Windows.Forms.Label label6;
		private CGame aGameInstance;
		
		/// <summary>
		/// The CGame instance is kept only for launching a server and asking for its password from
		/// the context menu.
		/// </summary>
		public AddServerForm(CGame _aGameInstance)
		{
			InitializeComponent();
			aGameInstance = _aGameInstance;
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Layout setup. The timer is created disabled and is enabled only at the end of Load.
		/// ControlBox is false, so the dialog has no title-bar close button and ends through Done
		/// or Cancel; Cancel's DialogResult closes it on its own.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.bt_addServer = new System.Windows.Forms.Button();
			this.lv_serverList = new System.Windows.Forms.ListView();
			this.ch_version = new System.Windows.Forms.ColumnHeader();
			this.ch_serverIP = new System.Windows.Forms.ColumnHeader();
			this.ch_ping = new System.Windows.Forms.ColumnHeader();
			this.ch_serverName = new System.Windows.Forms.ColumnHeader();
			this.ch_currentMap = new System.Windows.Forms.ColumnHeader();
			this.ch_nbPlayers = new System.Windows.Forms.ColumnHeader();
			this.bt_cancel = new System.Windows.Forms.Button();
			this.bt_done = new System.Windows.Forms.Button();
			this.lv_serverIPtoAdd = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.bt_remove = new System.Windows.Forms.Button();
			this.lb_serverIPtoAdd = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cb_punkbuster = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.tb_serverName = new System.Windows.Forms.TextBox();
			this.cb_filter_serverFull = new System.Windows.Forms.CheckBox();
			this.cb_hideEmpty = new System.Windows.Forms.CheckBox();
			this.tb_mapName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.tb_serverVersion = new System.Windows.Forms.TextBox();
			this.tb_serverIP = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.cb_ranked = new System.Windows.Forms.CheckBox();
			this.tm_updateSomeServers = new System.Windows.Forms.Timer(this.components);
			this.cm_rightClick = new System.Windows.Forms.ContextMenu();
			this.menuItem_moreInfos = new System.Windows.Forms.MenuItem();
			this.menuItem_Launch = new System.Windows.Forms.MenuItem();
			this.menuItem_Add2Fav = new System.Windows.Forms.MenuItem();
			this.menuItem_Refresh = new System.Windows.Forms.MenuItem();
			this.lb_nbrServers = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// bt_addServer
			// 
			this.bt_addServer.Location = new System.Drawing.Point(540, 428);
			this.bt_addServer.Name = "bt_addServer";
			this.bt_addServer.Size = new System.Drawing.Size(120, 23);
			this.bt_addServer.TabIndex = 11;
			this.bt_addServer.Text = "A&dd selected servers";
			this.bt_addServer.Click += new System.EventHandler(this.bt_addServer_Click);
			// 
			// lv_serverList
			// 
			this.lv_serverList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.ch_version,
																							 this.ch_serverIP,
																							 this.ch_ping,
																							 this.ch_serverName,
																							 this.ch_currentMap,
																							 this.ch_nbPlayers});
			this.lv_serverList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lv_serverList.FullRowSelect = true;
			this.lv_serverList.HideSelection = false;
			this.lv_serverList.Location = new System.Drawing.Point(8, 80);
			this.lv_serverList.Name = "lv_serverList";
			this.lv_serverList.Size = new System.Drawing.Size(652, 340);
			this.lv_serverList.TabIndex = 13;
			this.lv_serverList.View = System.Windows.Forms.View.Details;
			this.lv_serverList.DoubleClick += new System.EventHandler(this.lv_serverList_DoubleClick);
			this.lv_serverList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lv_serverList_MouseUp);
			this.lv_serverList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lv_serverList_ColumnClick);
			// 
			// ch_version
			// 
			this.ch_version.Text = "Version";
			this.ch_version.Width = 65;
			// 
			// ch_serverIP
			// 
			this.ch_serverIP.Text = "Server IP";
			this.ch_serverIP.Width = 105;
			// 
			// ch_ping
			// 
			this.ch_ping.Text = "Ping";
			this.ch_ping.Width = 43;
			// 
			// ch_serverName
			// 
			this.ch_serverName.Text = "Server Name";
			this.ch_serverName.Width = 243;
			// 
			// ch_currentMap
			// 
			this.ch_currentMap.Text = "Current Map";
			this.ch_currentMap.Width = 125;
			// 
			// ch_nbPlayers
			// 
			this.ch_nbPlayers.Text = "Players";
			this.ch_nbPlayers.Width = 51;
			// 
			// bt_cancel
			// 
			this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_cancel.Location = new System.Drawing.Point(584, 636);
			this.bt_cancel.Name = "bt_cancel";
			this.bt_cancel.TabIndex = 16;
			this.bt_cancel.Text = "&Cancel";
			// 
			// bt_done
			// 
			this.bt_done.Location = new System.Drawing.Point(496, 636);
			this.bt_done.Name = "bt_done";
			this.bt_done.TabIndex = 15;
			this.bt_done.Text = "D&one";
			this.bt_done.Click += new System.EventHandler(this.bt_done_Click);
			// 
			// lv_serverIPtoAdd
			// 
			this.lv_serverIPtoAdd.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							   this.columnHeader1,
																							   this.columnHeader2,
																							   this.columnHeader3,
																							   this.columnHeader4,
																							   this.columnHeader5,
																							   this.columnHeader6});
			this.lv_serverIPtoAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lv_serverIPtoAdd.FullRowSelect = true;
			this.lv_serverIPtoAdd.HideSelection = false;
			this.lv_serverIPtoAdd.Location = new System.Drawing.Point(8, 492);
			this.lv_serverIPtoAdd.Name = "lv_serverIPtoAdd";
			this.lv_serverIPtoAdd.Size = new System.Drawing.Size(652, 136);
			this.lv_serverIPtoAdd.TabIndex = 17;
			this.lv_serverIPtoAdd.View = System.Windows.Forms.View.Details;
			this.lv_serverIPtoAdd.DoubleClick += new System.EventHandler(this.lv_serverIPtoAdd_DoubleClick);
			this.lv_serverIPtoAdd.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lv_serverIPtoAdd_MouseUp);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Version";
			this.columnHeader1.Width = 65;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Server IP";
			this.columnHeader2.Width = 105;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Ping";
			this.columnHeader3.Width = 43;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Server Name";
			this.columnHeader4.Width = 243;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Current Map";
			this.columnHeader5.Width = 125;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Players";
			this.columnHeader6.Width = 51;
			// 
			// bt_remove
			// 
			this.bt_remove.Location = new System.Drawing.Point(8, 636);
			this.bt_remove.Name = "bt_remove";
			this.bt_remove.Size = new System.Drawing.Size(140, 23);
			this.bt_remove.TabIndex = 18;
			this.bt_remove.Text = "Re&move selected servers";
			this.bt_remove.Click += new System.EventHandler(this.bt_remove_Click);
			// 
			// lb_serverIPtoAdd
			// 
			this.lb_serverIPtoAdd.Location = new System.Drawing.Point(8, 476);
			this.lb_serverIPtoAdd.Name = "lb_serverIPtoAdd";
			this.lb_serverIPtoAdd.Size = new System.Drawing.Size(208, 23);
			this.lb_serverIPtoAdd.TabIndex = 19;
			this.lb_serverIPtoAdd.Text = "Server to be added to your favorite list:";
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(8, 464);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(652, 4);
			this.groupBox1.TabIndex = 20;
			this.groupBox1.TabStop = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.cb_punkbuster);
			this.groupBox2.Controls.Add(this.button1);
			this.groupBox2.Controls.Add(this.tb_serverName);
			this.groupBox2.Controls.Add(this.cb_filter_serverFull);
			this.groupBox2.Controls.Add(this.cb_hideEmpty);
			this.groupBox2.Controls.Add(this.tb_mapName);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.tb_serverVersion);
			this.groupBox2.Controls.Add(this.tb_serverIP);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.cb_ranked);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Location = new System.Drawing.Point(8, 8);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(652, 68);
			this.groupBox2.TabIndex = 21;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Filters";
			// 
			// cb_punkbuster
			// 
			this.cb_punkbuster.Location = new System.Drawing.Point(96, 42);
			this.cb_punkbuster.Name = "cb_punkbuster";
			this.cb_punkbuster.Size = new System.Drawing.Size(132, 16);
			this.cb_punkbuster.TabIndex = 4;
			this.cb_punkbuster.Text = "&PunkBuster enabled";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(568, 16);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(76, 44);
			this.button1.TabIndex = 3;
			this.button1.Text = "&Apply filters";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(228, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(76, 20);
			this.label1.TabIndex = 2;
			this.label1.Text = "Server name:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tb_serverName
			// 
			this.tb_serverName.Location = new System.Drawing.Point(308, 40);
			this.tb_serverName.Name = "tb_serverName";
			this.tb_serverName.Size = new System.Drawing.Size(76, 20);
			this.tb_serverName.TabIndex = 1;
			this.tb_serverName.Text = "";
			// 
			// cb_filter_serverFull
			// 
			this.cb_filter_serverFull.Location = new System.Drawing.Point(8, 20);
			this.cb_filter_serverFull.Name = "cb_filter_serverFull";
			this.cb_filter_serverFull.Size = new System.Drawing.Size(68, 16);
			this.cb_filter_serverFull.TabIndex = 0;
			this.cb_filter_serverFull.Text = "Hide &full";
			// 
			// cb_hideEmpty
			// 
			this.cb_hideEmpty.Location = new System.Drawing.Point(8, 42);
			this.cb_hideEmpty.Name = "cb_hideEmpty";
			this.cb_hideEmpty.Size = new System.Drawing.Size(80, 16);
			this.cb_hideEmpty.TabIndex = 0;
			this.cb_hideEmpty.Text = "Hide &empty";
			// 
			// tb_mapName
			// 
			this.tb_mapName.Location = new System.Drawing.Point(308, 18);
			this.tb_mapName.Name = "tb_mapName";
			this.tb_mapName.Size = new System.Drawing.Size(76, 20);
			this.tb_mapName.TabIndex = 1;
			this.tb_mapName.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(228, 18);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(76, 20);
			this.label2.TabIndex = 2;
			this.label2.Text = "Map name:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(400, 40);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 20);
			this.label4.TabIndex = 2;
			this.label4.Text = "Server version:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tb_serverVersion
			// 
			this.tb_serverVersion.Location = new System.Drawing.Point(484, 40);
			this.tb_serverVersion.Name = "tb_serverVersion";
			this.tb_serverVersion.Size = new System.Drawing.Size(72, 20);
			this.tb_serverVersion.TabIndex = 1;
			this.tb_serverVersion.Text = "";
			// 
			// tb_serverIP
			// 
			this.tb_serverIP.Location = new System.Drawing.Point(484, 18);
			this.tb_serverIP.Name = "tb_serverIP";
			this.tb_serverIP.Size = new System.Drawing.Size(72, 20);
			this.tb_serverIP.TabIndex = 1;
			this.tb_serverIP.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(400, 18);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 20);
			this.label5.TabIndex = 2;
			this.label5.Text = "Server IP:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cb_ranked
			// 
			this.cb_ranked.Location = new System.Drawing.Point(96, 20);
			this.cb_ranked.Name = "cb_ranked";
			this.cb_ranked.Size = new System.Drawing.Size(132, 16);
			this.cb_ranked.TabIndex = 4;
			this.cb_ranked.Text = "&Ranked";
			// 
			// tm_updateSomeServers
			// 
			this.tm_updateSomeServers.Interval = 250;
			this.tm_updateSomeServers.Tick += new System.EventHandler(this.tm_updateSomeServers_Tick);
			// 
			// cm_rightClick
			// 
			this.cm_rightClick.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItem_moreInfos,
																						  this.menuItem_Launch,
																						  this.menuItem_Add2Fav,
																						  this.menuItem_Refresh});
			// 
			// menuItem_moreInfos
			// 
			this.menuItem_moreInfos.Index = 0;
			this.menuItem_moreInfos.Text = "Show more info";
			this.menuItem_moreInfos.Click += new System.EventHandler(this.menuItem_moreInfos_Click);
			// 
			// menuItem_Launch
			// 
			this.menuItem_Launch.Index = 1;
			this.menuItem_Launch.Text = "Launch game";
			this.menuItem_Launch.Click += new System.EventHandler(this.menuItem_Launch_Click);
			// 
			// menuItem_Add2Fav
			// 
			this.menuItem_Add2Fav.Index = 2;
			this.menuItem_Add2Fav.Text = "Add to your favorite list";
			this.menuItem_Add2Fav.Click += new System.EventHandler(this.menuItem_Add2Fav_Click);
			// 
			// menuItem_Refresh
			// 
			this.menuItem_Refresh.Index = 3;
			this.menuItem_Refresh.Text = "Refresh";
			this.menuItem_Refresh.Click += new System.EventHandler(this.menuItem_Refresh_Click);
			// 
			// lb_nbrServers
			// 
			this.lb_nbrServers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lb_nbrServers.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lb_nbrServers.Location = new System.Drawing.Point(4, 420);
			this.lb_nbrServers.Name = "lb_nbrServers";
			this.lb_nbrServers.Size = new System.Drawing.Size(32, 16);
			this.lb_nbrServers.TabIndex = 24;
			this.lb_nbrServers.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label6.Location = new System.Drawing.Point(36, 420);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(44, 16);
			this.label6.TabIndex = 25;
			this.label6.Text = "servers";
			this.label6.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// AddServerForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(666, 667);
			this.ControlBox = false;
			this.Controls.Add(this.label6);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.lv_serverIPtoAdd);
			this.Controls.Add(this.lb_serverIPtoAdd);
			this.Controls.Add(this.bt_remove);
			this.Controls.Add(this.bt_cancel);
			this.Controls.Add(this.bt_done);
			this.Controls.Add(this.lv_serverList);
			this.Controls.Add(this.bt_addServer);
			this.Controls.Add(this.lb_nbrServers);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "AddServerForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Master Server List";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.AddServerForm_Closing);
			this.Load += new System.EventHandler(this.AddServerForm_Load);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		
		/// <summary>
		/// Order matters here: serverList, the delegate and the mutex must exist before the timer
		/// is enabled, because the timer and the updater threads use them. If the master request
		/// fails, a message is shown but the timer still starts over whatever entries were parsed
		/// before the failure, possibly none.
		/// </summary>
		private void AddServerForm_Load(object sender, System.EventArgs e)
		{
			Type[] objToSerialize = new Type[3];
			objToSerialize[0] = typeof(ArrayList);
			objToSerialize[1] = typeof(System.DateTime);
			objToSerialize[2] = typeof(CServer);
			xmlSerializer = new XmlSerializer(typeof(CServerList), objToSerialize);
			
			indexServersToBeUpdated = 0;
			serverList = new ArrayList();
			// initialize the delegate object used to update list view from udp thread
			m_DelegateUpdateListViewFromThread = new DelegateUpdateListViewFromThread(this.updateListView);
			// will be used to synchronize threads when adding / removing data from 
			// server list
			myMutexThreadSync = new System.Threading.Mutex();
			// open a temporary window
			WaitForm aWaitForm = new WaitForm("Requesting Master Server List...");
			aWaitForm.Show();
			aWaitForm.Refresh();
			// retreive all the servers listed by the master server
			try {
				retreiveMasterServerList();
			} catch (Exception) {
				MessageBox.Show("Cannot retrieve the master server list. Please check your Internet connexion or try later.",
					"Failed to connect to master server.", MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				// close the temporary window
				aWaitForm.Close();
			}
			// start the lookup of the servers to be updated
			tm_updateSomeServers.Enabled = true;
		}

		private void bt_addServer_Click(object sender, System.EventArgs e)
		{
			AddServer();
		}
		
		/// <summary>
		/// Copies each selected row of the master list into the favourites list, skipping rows
		/// whose IP and UDP port are already there. Clones are added because a ListViewItem can
		/// belong to only one ListView at a time.
		/// </summary>
		private void AddServer()
		{
			bool isSeverAlreadyFavorite;
			foreach (ListViewItem aItem in lv_serverList.SelectedItems)
			{
				isSeverAlreadyFavorite = false;
				foreach (ListViewItem bItem in lv_serverIPtoAdd.Items)
				{
					// A server counts as already listed only when both its address and its query
					// port match.
					if ((aItem.SubItems[INDEX_IP].Text == bItem.SubItems[INDEX_IP].Text) &&
						(aItem.SubItems[INDEX_UDPPORT].Text == bItem.SubItems[INDEX_UDPPORT].Text))
					{
						isSeverAlreadyFavorite = true;
					}
				}
				
				if (!isSeverAlreadyFavorite)
				{
					lv_serverIPtoAdd.Items.Add((ListViewItem)aItem.Clone());
				}
			}
		}

		private void bt_cancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void bt_done_Click(object sender, System.EventArgs e)
		{
			// Rebuilt on each Done, so ServerIPs holds exactly the rows present at that moment, in
			// list order.
			serverIPs = new System.Collections.ArrayList();
			foreach (ListViewItem aItem in lv_serverIPtoAdd.Items)
			{
				serverIPs.Add(
					aItem.SubItems[INDEX_IP].Text+":"+
					aItem.SubItems[INDEX_UDPPORT].Text);
			}
			this.DialogResult = DialogResult.OK;
		}

		private void bt_remove_Click(object sender, System.EventArgs e)
		{
			foreach (ListViewItem aItem in lv_serverIPtoAdd.SelectedItems)
			{
				lv_serverIPtoAdd.Items.Remove(aItem);
			}
		}

		private void lv_serverList_DoubleClick(object sender, System.EventArgs e)
		{
			AddServer();
		}

		private void lv_serverIPtoAdd_DoubleClick(object sender, System.EventArgs e)
		{
			RefreshServer();
		}

		/// <summary>
		/// Native routine from gsmsalg.dll. It takes the challenge text read from the master
		/// server, a key and an enctype, and returns the string sent back after \validate\.
		/// </summary>
		[DllImport("gsmsalg.dll")]
		private static extern string _gsseckey(string secure, string key, int enctype);
		
		private void retreiveMasterServerList()
		{
			TcpClient tcpConnessione;
			NetworkStream tcpStreamLettura;
			string risposta;
			string ripetiRisposta;
			System.Byte[] byteRisposta;
			string comando;
			System.Byte[] byteComando;

			Microsoft.Win32.RegistryKey prog = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\BF2AutoLoader");
			object masterServer = prog == null ? null : prog.GetValue("masterServer");
			// A masterServer string value under HKCU\Software\BF2AutoLoader overrides the built-in
			// default host. The port is always 28900.
			tcpConnessione = new TcpClient(masterServer != null ? masterServer.ToString() : "master.gamespy.com", 28900);
			try {
				tcpStreamLettura = tcpConnessione.GetStream();
				// A single Read takes the greeting, at most ReceiveBufferSize bytes.
				byteRisposta = new byte[tcpConnessione.ReceiveBufferSize];
				tcpStreamLettura.Read(byteRisposta, 0, tcpConnessione.ReceiveBufferSize);
				ripetiRisposta = System.Text.Encoding.Default.GetString(byteRisposta);
				ripetiRisposta = ripetiRisposta.Trim();
				// Everything after the first 15 characters of the trimmed greeting is used as the
				// challenge.
				ripetiRisposta = ripetiRisposta.Remove(0, 15);
				ripetiRisposta = ripetiRisposta.Trim();
				string SecureKey = _gsseckey(ripetiRisposta, "YOUR_GAME_SECRET_KEY", 0);

				// The validate reply and the list request are written one after the other, with no
				// read in between.
				risposta = "\\gamename\\battlefield2\\location\\0\\validate\\"+SecureKey+"\\final\\";
				byteRisposta = Encoding.ASCII.GetBytes(risposta);
				tcpStreamLettura.Write(byteRisposta, 0, byteRisposta.Length);
			
				comando = "\\list\\\\gamename\\battlefield2\\final\\";
				byteComando = Encoding.ASCII.GetBytes(comando);
				tcpStreamLettura.Write(byteComando, 0, byteComando.Length);
			
				// The fixed buffer caps the list at 1,000,000 bytes. When it fills, Read is asked
				// for zero bytes, returns 0, and the loop ends.
				byteRisposta = new byte[1000000];
				// A long list comes in several segments: reading goes on until the list's \final\ or
				// the end of the connection.
				int letti = 0, lettiOra;
				while ((lettiOra = tcpStreamLettura.Read(byteRisposta, letti, byteRisposta.Length - letti)) > 0) {
					letti += lettiOra;
					if (letti >= 7 && Encoding.ASCII.GetString(byteRisposta, letti - 7, 7) == "\\final\\")
						break;
				}
				risposta = Encoding.ASCII.GetString(byteRisposta);
				// Tokens are split on backslashes, and only those with exactly one colon become
				// servers. For example, "host:29900" becomes CServer("host", 29900). The unread
				// zero tail of the buffer has no colon, so it is dropped. A non-numeric port
				// throws, and Load catches the exception.
				string[] addresses = risposta.Split('\\');
				foreach (string s in addresses)
				{
					if ((s != "") && (s != "ip") && (s != "final"))
					{
						string[] ip_port = s.Split(':');
						if (ip_port.Length == 2)
						{
							CServer oneMoreServer = new CServer(
								ip_port[0], 
								Convert.ToInt32(ip_port[1]));
							serverList.Add(oneMoreServer);
						}
					}
				}
			} finally {
				tcpConnessione.Close();
			}
		}

		/// <summary>
		/// Expects a two-element list: the serverList index as element 0 and the answered CServer
		/// as element 1. The stored entry is replaced even when the filters hide it, so a later
		/// Apply filters can still show it.
		/// </summary>
		private void updateListView(ArrayList server2Add)
		{
			myMutexThreadSync.WaitOne();
			int index = Convert.ToInt32(server2Add[0]);
			CServer aServer = (CServer)server2Add[1];
			serverList[index] = aServer;
			// check filters on list view
			if (checkFiltersOnAServer(aServer))
			{
				addAServerToListView(aServer, lv_serverList, -1);
				this.lb_nbrServers.Text = lv_serverList.Items.Count.ToString();
			}
			myMutexThreadSync.ReleaseMutex();
		}

		/// <summary>
		/// Null until Done has been clicked. After that, each entry is "ip:udpport".
		/// </summary>
		public ArrayList ServerIPs
		{
			get { return serverIPs; }
		}

		/// <summary>
		/// Builds the eight-slot row. Players reads as "Numplayers/Maxplayers", for example
		/// "12/64". An _index of -1 appends the row; any other value replaces the row at that
		/// position.
		/// </summary>
		private void addAServerToListView(
			CServer _aServer, 
			ListView lvToUpdate, int _index)
		{
			string[] aWritableServer = new string[8];
			aWritableServer[INDEX_VERSION]= _aServer.Gamever;
			aWritableServer[INDEX_IP]= _aServer.Ip;
			aWritableServer[INDEX_PING]= _aServer.PingUDP.ToString();
			aWritableServer[INDEX_SERVERNAME]= _aServer.Hostname;
			aWritableServer[INDEX_MAP]= _aServer.Mapname;
			aWritableServer[INDEX_PLAYERS]= 
				_aServer.Numplayers.ToString() + "/" + 
				_aServer.Maxplayers.ToString();
			aWritableServer[INDEX_UDPPORT]= _aServer.UdpPort.ToString();
			aWritableServer[INDEX_TCPPORT]= _aServer.Hostport.ToString();

			if (_index == -1)
			{
				lvToUpdate.Items.Add(
					new ListViewItem(aWritableServer)
					);
			}
			else
			{
				lvToUpdate.Items[_index] = 
					new ListViewItem(aWritableServer);
			}
		}

		/// <summary>
		/// Each tick starts updater threads for nine consecutive serverList entries. With 30
		/// servers and indexServersToBeUpdated at 18, one tick starts 18 to 26 and leaves 27. The
		/// next tick starts 27 to 29, reaches 30, disables the timer and leaves 30.
		/// </summary>
		private void tm_updateSomeServers_Tick(
			object sender, 
			System.EventArgs e)
		{
			try
			{
				int i;
				for (i=indexServersToBeUpdated; i<indexServersToBeUpdated+9; i++)
				{
					// just in case somebody click on addserver while this updater is going on
					if (i >= serverList.Count)
					{
						tm_updateSomeServers.Enabled = false;
						break;
					}
					string ip = ((CServer)serverList[i]).Ip;
					int port = ((CServer)serverList[i]).UdpPort;
					CThreadStarter aThreadStarter = 
						new CThreadStarter(ip, port, i, this);
					new System.Threading.Thread(
						new System.Threading.ThreadStart(
							aThreadStarter.startUpdater)).Start();
				}
				// After a break this holds the first index not started, so no server is handed out
				// twice.
				indexServersToBeUpdated = i;
				this.lb_nbrServers.Text = lv_serverList.Items.Count.ToString();
			}
			catch
			{
				// Any failure stops the whole background lookup.
				tm_updateSomeServers.Enabled = false;
			}
		}

		/// <summary>
		/// Stops handing out servers once the dialog closes. Threads already started are not
		/// touched here.
		/// </summary>
		private void AddServerForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			tm_updateSomeServers.Enabled = false;
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			applyFiltersToListView();
		}

		/// <summary>
		/// Rebuilds the visible master list from serverList, so every filter change is applied to
		/// all servers fetched so far. Next(0,10) returns 0 to 9, so each added row has a
		/// one-in-ten chance of forcing a repaint.
		/// </summary>
		private void applyFiltersToListView()
		{
			lv_serverList.Items.Clear();
			WaitForm aWaitForm = 
				new WaitForm("Applying filters, please wait...");
			aWaitForm.Show();
			aWaitForm.Refresh();
			
			Random aRefreshScoper;
			foreach (CServer aServer in serverList)
			{
				if (checkFiltersOnAServer(aServer))
				{
					aRefreshScoper = new Random();
					if (aRefreshScoper.Next(0,10) == 5)
					{
						lv_serverList.Refresh();
					}
					addAServerToListView(aServer, lv_serverList, -1);
				}
			}
			aWaitForm.Close();
			this.lb_nbrServers.Text = lv_serverList.Items.Count.ToString();
		}
		
		
		/// <summary>
		/// A server with no Hostname never passes. An empty text box disables its filter, and a
		/// null field passes its text filter. Text matching is case-insensitive substring search,
		/// so "dust" matches a map named "Dusty".
		/// </summary>
		private bool checkFiltersOnAServer(CServer _aServer)
		{
			if (_aServer.Hostname == null)
				return false;
			
			if (cb_filter_serverFull.Checked && _aServer.isFull())
				return false;
			if (cb_hideEmpty.Checked && _aServer.Numplayers == 0)
				return false;
			if (cb_punkbuster.Checked && !_aServer.Bf2_anticheat)
				return false;
			if (cb_ranked.Checked && !_aServer.Bf2_ranked)
				return false;
			if ((tb_serverName.Text != "") && (_aServer.Hostname != null) && (_aServer.Hostname.ToLower().IndexOf(tb_serverName.Text.ToLower()) < 0))
				return false;
			if ((tb_mapName.Text != "") && (_aServer.Mapname != null) && (_aServer.Mapname.ToLower().IndexOf(tb_mapName.Text.ToLower()) < 0))
				return false;
			if ((tb_serverVersion.Text != "") && (_aServer.Gamever != null) && (_aServer.Gamever.ToLower().IndexOf(tb_serverVersion.Text.ToLower()) < 0))
				return false;
			if ((tb_serverIP.Text != "") && (_aServer.Ip != null) && (_aServer.Ip.ToLower().IndexOf(tb_serverIP.Text.ToLower()) < 0))
				return false;

			return true;
		}

		/// <summary>
		/// The context menu opens only for a right-click while master-list rows are selected.
		/// </summary>
		private void lv_serverList_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lvCurrentlyFocused = lv_serverList;
			if (e.Button == MouseButtons.Right && lv_serverList.SelectedItems.Count!=0)
			{
				cm_rightClick.Show(
					(Control) sender, 
					new System.Drawing.Point(e.X, e.Y));
			}
		}

		/// <summary>
		/// Uses the first selected row of the last clicked list and queries that server again
		/// before launching. A password prompt through CGame comes before LaunchGame.
		/// </summary>
		private void menuItem_Launch_Click(object sender, System.EventArgs e)
		{
			string ip = lvCurrentlyFocused.SelectedItems[0].SubItems[INDEX_IP].Text;
			int port = Convert.ToInt32(lvCurrentlyFocused.SelectedItems[0].SubItems[INDEX_UDPPORT].Text);
			CServer explicitServer = new CServer(ip, port);
			if (explicitServer.refresh() != false)
			{
				if (explicitServer.Password)
				{
					aGameInstance.requestServerPassword();
				}
				aGameInstance.LaunchGame(explicitServer);
			}
			else
			{
				MessageBox.Show(
					"No response from selected server",
					"Error", MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}
		
		private void menuItem_Add2Fav_Click(object sender, System.EventArgs e)
		{
			AddServer();
		}

		private void menuItem_Refresh_Click(object sender, System.EventArgs e)
		{
			RefreshServer();
		}
		
		/// <summary>
		/// Queries every selected row of the last clicked list again and rewrites the row in place
		/// at its current index. A server that does not answer keeps its old row.
		/// </summary>
		private void RefreshServer()
		{
			WaitForm aWaitForm = 
				new WaitForm("Refreshing servers, please wait...");
			aWaitForm.Show();
			aWaitForm.Refresh();
			foreach (ListViewItem item in lvCurrentlyFocused.SelectedItems)
			{
				string ip = item.SubItems[INDEX_IP].Text;
				int port = Convert.ToInt32(item.SubItems[INDEX_UDPPORT].Text);
				CServer aServer = new CServer(ip, port);
				if (aServer.refresh())
				{
					addAServerToListView(aServer, lvCurrentlyFocused, item.Index);
				}
			}
			aWaitForm.Close();
		}

		private void lv_serverIPtoAdd_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lvCurrentlyFocused = lv_serverIPtoAdd;
		}

		private void menuItem_moreInfos_Click(object sender, System.EventArgs e)
		{
			// Always reads the master list's selection, which is the only list that opens this
			// menu.
			string ip = lv_serverList.SelectedItems[0].SubItems[INDEX_IP].Text;
			int port = int.Parse(lv_serverList.SelectedItems[0].SubItems[INDEX_UDPPORT].Text);
			ServerInfos aServerInfos = new ServerInfos(new CServer(ip, port));
			aServerInfos.Show();
		}

		private void lv_serverList_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// A new sorter is built on each header click, and its column is set before Sort is
			// called.
			ColumnSorter aColumnSorter = new ColumnSorter();
			lv_serverList.ListViewItemSorter = aColumnSorter;
			aColumnSorter.CurrentColumn = e.Column;
			lv_serverList.Sort();
		}
	}
}
