/*
 * A settings dialog prefilled from the HKCU Software\BF2AutoLoader key; after OK the caller reads
 * the choices back through the read-only properties, because the form itself writes nothing to the
 * registry. Browse hands the file picking to CGame.selectBf2Exe, and OK and Cancel only set
 * DialogResult.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BF2AutoLoader
{
	/// <summary>
	/// Game configuration: where bf2.exe is, the intro movies, closing on launch and the
	/// additional arguments. Prefilled from the values CGame.ConfigGame stores.
	/// </summary>
	public class ConfigForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lb_bf2Path;
		private System.Windows.Forms.TextBox tb_bf2Path;
		private System.Windows.Forms.Button bt_browse;
		private System.Windows.Forms.CheckBox cb_disableIntro;
		private System.Windows.Forms.CheckBox cb_closeProgWhenStart;
		private System.Windows.Forms.Label lb_additionalArguments;
		private System.Windows.Forms.TextBox tb_additionalArguments;
		private System.Windows.Forms.Button bt_ok;
		private System.Windows.Forms.Button bt_cancel;

		private System.ComponentModel.Container components = null;

		public ConfigForm()
		{
			InitializeComponent();
			// OpenSubKey returns null when the key is missing, which leaves every field at its
			// empty default.
			RegistryKey prog = Registry.CurrentUser.OpenSubKey("Software\\BF2AutoLoader");
			if (prog != null) {
				tb_bf2Path.Text = Convert.ToString(prog.GetValue("bf2Path", ""));
				// Booleans are stored as strings, so the check compares with "True"; a missing
				// value reads as "" and leaves the box unchecked.
				cb_disableIntro.Checked = Convert.ToString(prog.GetValue("disableIntro", "")) == true.ToString();
				cb_closeProgWhenStart.Checked = Convert.ToString(prog.GetValue("closeProgWhenStart", "")) == true.ToString();
				tb_additionalArguments.Text = Convert.ToString(prog.GetValue("additionalArguments", ""));
				prog.Close();
			}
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
			this.lb_bf2Path = new System.Windows.Forms.Label();
			this.tb_bf2Path = new System.Windows.Forms.TextBox();
			this.bt_browse = new System.Windows.Forms.Button();
			this.cb_disableIntro = new System.Windows.Forms.CheckBox();
			this.cb_closeProgWhenStart = new System.Windows.Forms.CheckBox();
			this.lb_additionalArguments = new System.Windows.Forms.Label();
			this.tb_additionalArguments = new System.Windows.Forms.TextBox();
			this.bt_ok = new System.Windows.Forms.Button();
			this.bt_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lb_bf2Path
			// 
			this.lb_bf2Path.Location = new System.Drawing.Point(8, 8);
			this.lb_bf2Path.Name = "lb_bf2Path";
			this.lb_bf2Path.Size = new System.Drawing.Size(200, 16);
			this.lb_bf2Path.TabIndex = 0;
			this.lb_bf2Path.Text = "bf2.exe location :";
			// 
			// tb_bf2Path
			// 
			this.tb_bf2Path.Location = new System.Drawing.Point(8, 26);
			this.tb_bf2Path.Name = "tb_bf2Path";
			this.tb_bf2Path.Size = new System.Drawing.Size(280, 20);
			this.tb_bf2Path.TabIndex = 1;
			this.tb_bf2Path.Text = "";
			// 
			// bt_browse
			// 
			this.bt_browse.Location = new System.Drawing.Point(296, 24);
			this.bt_browse.Name = "bt_browse";
			this.bt_browse.Size = new System.Drawing.Size(72, 23);
			this.bt_browse.TabIndex = 2;
			this.bt_browse.Text = "&Browse...";
			this.bt_browse.Click += new System.EventHandler(this.bt_browse_Click);
			// 
			// cb_disableIntro
			// 
			this.cb_disableIntro.Location = new System.Drawing.Point(8, 56);
			this.cb_disableIntro.Name = "cb_disableIntro";
			this.cb_disableIntro.Size = new System.Drawing.Size(360, 20);
			this.cb_disableIntro.TabIndex = 3;
			this.cb_disableIntro.Text = "&Disable intro movies";
			// 
			// cb_closeProgWhenStart
			// 
			this.cb_closeProgWhenStart.Location = new System.Drawing.Point(8, 80);
			this.cb_closeProgWhenStart.Name = "cb_closeProgWhenStart";
			this.cb_closeProgWhenStart.Size = new System.Drawing.Size(360, 20);
			this.cb_closeProgWhenStart.TabIndex = 4;
			this.cb_closeProgWhenStart.Text = "C&lose BF2AutoLoader when the game starts";
			// 
			// lb_additionalArguments
			// 
			this.lb_additionalArguments.Location = new System.Drawing.Point(8, 108);
			this.lb_additionalArguments.Name = "lb_additionalArguments";
			this.lb_additionalArguments.Size = new System.Drawing.Size(200, 16);
			this.lb_additionalArguments.TabIndex = 5;
			this.lb_additionalArguments.Text = "Additional arguments :";
			// 
			// tb_additionalArguments
			// 
			this.tb_additionalArguments.Location = new System.Drawing.Point(8, 126);
			this.tb_additionalArguments.Name = "tb_additionalArguments";
			this.tb_additionalArguments.Size = new System.Drawing.Size(360, 20);
			this.tb_additionalArguments.TabIndex = 6;
			this.tb_additionalArguments.Text = "";
			// 
			// bt_ok
			// 
			this.bt_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bt_ok.Location = new System.Drawing.Point(212, 156);
			this.bt_ok.Name = "bt_ok";
			this.bt_ok.Size = new System.Drawing.Size(75, 23);
			this.bt_ok.TabIndex = 7;
			this.bt_ok.Text = "&OK";
			// 
			// bt_cancel
			// 
			this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_cancel.Location = new System.Drawing.Point(293, 156);
			this.bt_cancel.Name = "bt_cancel";
			this.bt_cancel.Size = new System.Drawing.Size(75, 23);
			this.bt_cancel.TabIndex = 8;
			this.bt_cancel.Text = "&Cancel";
			// 
			// ConfigForm
			// 
			this.AcceptButton = this.bt_ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.bt_cancel;
			this.ClientSize = new System.Drawing.Size(376, 187);
			this.Controls.Add(this.lb_bf2Path);
			this.Controls.Add(this.tb_bf2Path);
			this.Controls.Add(this.bt_browse);
			this.Controls.Add(this.cb_disableIntro);
			this.Controls.Add(this.cb_closeProgWhenStart);
			this.Controls.Add(this.lb_additionalArguments);
			this.Controls.Add(this.tb_additionalArguments);
			this.Controls.Add(this.bt_ok);
			this.Controls.Add(this.bt_cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Configuration";
			this.ResumeLayout(false);

		}

		private void bt_browse_Click(object sender, System.EventArgs e)
		{
			FileInfo selected = CGame.selectBf2Exe();
			// A null result, meaning nothing was chosen, keeps the current path.
			if (selected != null)
				tb_bf2Path.Text = selected.FullName;
		}

		public FileInfo BF2Path
		{
			// Blank or whitespace-only text yields null rather than a FileInfo for an empty path,
			// which new FileInfo would reject.
			get { return tb_bf2Path.Text.Trim() == "" ? null : new FileInfo(tb_bf2Path.Text.Trim()); }
		}

		public bool DisableIntro
		{
			get { return cb_disableIntro.Checked; }
		}

		public bool CloseProgWhenStart
		{
			get { return cb_closeProgWhenStart.Checked; }
		}

		public string AdditionalArguments
		{
			get { return tb_additionalArguments.Text; }
		}
	}
}
