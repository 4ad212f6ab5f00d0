/*
 * A fixed dialog that sends the trimmed id typed by the user, together with the user id given at
 * construction, to the web service url as an addBuddy request.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BF2AutoLoader
{
	/// <summary>
	/// Asks for a buddy's AL# id and adds it through the web service action addBuddy.
	/// </summary>
	public class AddBuddyForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lb_alid;
		public System.Windows.Forms.TextBox tb_alid;
		private System.Windows.Forms.Button bt_add;
		private System.Windows.Forms.Button bt_cancel;
		private int userID;
		private string url;

		private System.ComponentModel.Container components = null;

		public AddBuddyForm(int _userID, string _url)
		{
			InitializeComponent();
			userID = _userID;
			url = _url;
		}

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

		private void InitializeComponent()
		{
			this.lb_alid = new System.Windows.Forms.Label();
			this.tb_alid = new System.Windows.Forms.TextBox();
			this.bt_add = new System.Windows.Forms.Button();
			this.bt_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lb_alid
			// 
			this.lb_alid.Location = new System.Drawing.Point(8, 11);
			this.lb_alid.Name = "lb_alid";
			this.lb_alid.Size = new System.Drawing.Size(88, 16);
			this.lb_alid.TabIndex = 0;
			this.lb_alid.Text = "Buddy's AL# :";
			// 
			// tb_alid
			// 
			this.tb_alid.Location = new System.Drawing.Point(100, 8);
			this.tb_alid.Name = "tb_alid";
			this.tb_alid.Size = new System.Drawing.Size(120, 20);
			this.tb_alid.TabIndex = 1;
			this.tb_alid.Text = "";
			// 
			// bt_add
			// 
			this.bt_add.Location = new System.Drawing.Point(64, 36);
			this.bt_add.Name = "bt_add";
			this.bt_add.Size = new System.Drawing.Size(75, 23);
			this.bt_add.TabIndex = 2;
			this.bt_add.Text = "&Add";
			this.bt_add.Click += new System.EventHandler(this.bt_add_Click);
			// 
			// bt_cancel
			// 
			this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_cancel.Location = new System.Drawing.Point(145, 36);
			this.bt_cancel.Name = "bt_cancel";
			this.bt_cancel.Size = new System.Drawing.Size(75, 23);
			this.bt_cancel.TabIndex = 3;
			this.bt_cancel.Text = "&Cancel";
			// 
			// AddBuddyForm
			// 
			this.AcceptButton = this.bt_add;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.bt_cancel;
			this.ClientSize = new System.Drawing.Size(228, 67);
			this.Controls.Add(this.lb_alid);
			this.Controls.Add(this.tb_alid);
			this.Controls.Add(this.bt_add);
			this.Controls.Add(this.bt_cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddBuddyForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add a buddy";
			this.ResumeLayout(false);

		}

		private void bt_add_Click(object sender, System.EventArgs e)
		{
			CWebWrapper myWeb = new CWebWrapper();
			ArrayList myParam = new ArrayList();
			// The user id goes first and the buddy's id second, and the list is passed in that
			// order to CWebWrapper.Request.
			myParam.Add(userID);
			myParam.Add(tb_alid.Text.Trim());
			// Only a non-null reply sets OK and closes the dialog; otherwise DialogResult stays
			// None and the dialog remains open for another try.
			if (myWeb.Request(url, "addBuddy", myParam) != null)
				this.DialogResult = DialogResult.OK;
		}
	}
}
