/*
 * Shows a fixed-size dialog describing one game server: its IP and UDP port, then whatever
 * key/value pairs the server returns to a "\status\" query sent through CSocket. All work happens
 * in the constructor, so the text is complete before the dialog is shown. A null reply replaces
 * the whole text, address lines included, with a single "no information" message.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BF2AutoLoader
{
	/// <summary>
	/// Description résumée de ServerInfos.
	/// </summary>
	public class ServerInfos : System.Windows.Forms.Form
	{
		
		//controls
		private System.Windows.Forms.TextBox tb_infos;
		/// <summary>
		/// Holds TabIndex 0 so it takes first focus, but it sits at y=672, below the 647-pixel
		/// client area, so it is never visible.
		/// </summary>
		private System.Windows.Forms.Button bt_hidden;
		/// <summary>
		/// Marked DialogResult.Cancel and set as the form's CancelButton, so Escape also closes the
		/// dialog.
		/// </summary>
		private System.Windows.Forms.Button bt_close;

		private System.ComponentModel.Container components = null;

		//builds the required informations and displays them
		public ServerInfos(CServer _aServer)
		{
			InitializeComponent();
			
			// Plain assignment, not append, so any earlier text is replaced.
			tb_infos.Text = "server_ip: " + _aServer.Ip + Environment.NewLine;
			tb_infos.Text = tb_infos.Text + "udp_port: " + _aServer.UdpPort.ToString() + Environment.NewLine;

			//retrieve status info from the server
			string serverInfo = CSocket.requestServerInfos(_aServer.Ip,_aServer.UdpPort,"\\status\\");
			//parse the retrieved informations and build the frame content
			if( serverInfo != null )
			{
				// The reply alternates keys and values between backslashes, so element 0 is
				// whatever precedes the first backslash and is skipped.
				string[] commands = serverInfo.Split('\\');
				// The bound drops an unpaired trailing key: "\a\1\b\2" splits into 5 parts, bound
				// 5-(4%2)=5, giving a:1 and b:2; "\a\1\b" splits into 4, bound 4-(3%2)=3, giving
				// only a:1.
				for(int i = 1; i < (commands.Length - (commands.Length - 1) % 2); i+=2 )
					tb_infos.Text = tb_infos.Text + commands[i] + ": " + commands[i+1] + Environment.NewLine;
			}
			else
				tb_infos.Text = "No information available for this server.";
		}

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ServerInfos));
			this.tb_infos = new System.Windows.Forms.TextBox();
			this.bt_hidden = new System.Windows.Forms.Button();
			this.bt_close = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// tb_infos
			// 
			this.tb_infos.AcceptsReturn = true;
			this.tb_infos.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tb_infos.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tb_infos.Location = new System.Drawing.Point(8, 8);
			this.tb_infos.Multiline = true;
			this.tb_infos.Name = "tb_infos";
			this.tb_infos.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tb_infos.Size = new System.Drawing.Size(440, 600);
			this.tb_infos.TabIndex = 1;
			this.tb_infos.Text = "";
			// 
			// bt_hidden
			// 
			this.bt_hidden.Location = new System.Drawing.Point(148, 672);
			this.bt_hidden.Name = "bt_hidden";
			this.bt_hidden.Size = new System.Drawing.Size(192, 36);
			this.bt_hidden.TabIndex = 0;
			this.bt_hidden.Text = "first tab index hidden do not delete :)";
			// 
			// bt_close
			// 
			this.bt_close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_close.Location = new System.Drawing.Point(360, 616);
			this.bt_close.Name = "bt_close";
			this.bt_close.Size = new System.Drawing.Size(88, 24);
			this.bt_close.TabIndex = 2;
			this.bt_close.Text = "&Close";
			this.bt_close.Click += new System.EventHandler(this.bt_close_Click);
			// 
			// ServerInfos
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.bt_close;
			this.ClientSize = new System.Drawing.Size(454, 647);
			this.Controls.Add(this.bt_close);
			this.Controls.Add(this.bt_hidden);
			this.Controls.Add(this.tb_infos);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ServerInfos";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Server informations";
			this.ResumeLayout(false);

		}
		#endregion

		private void bt_close_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion
	}
}
