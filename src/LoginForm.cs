/*
 * A login dialog whose fields start from the values already under the registry key. OK writes all
 * three values back, whatever the remember box says, before closing with OK; Cancel writes
 * nothing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BF2AutoLoader
{
	/// <summary>
	/// Asks the username, the password and "remember me", and stores them in HKCU
	/// Software\BF2AutoLoader, where MainForm.Login reads them.
	/// </summary>
	public class LoginForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lb_username;
		private System.Windows.Forms.Label lb_password;
		private System.Windows.Forms.TextBox tb_username;
		private System.Windows.Forms.TextBox tb_password;
		private System.Windows.Forms.CheckBox cb_remember;
		private System.Windows.Forms.Button bt_ok;
		private System.Windows.Forms.Button bt_cancel;

		private System.ComponentModel.Container components = null;

		public LoginForm()
		{
			InitializeComponent();
			// A missing key gives null, leaving the fields empty and the box unchecked.
			RegistryKey prog = Registry.CurrentUser.OpenSubKey("Software\\BF2AutoLoader");
			if (prog != null) {
				tb_username.Text = Convert.ToString(prog.GetValue("username", ""));
				tb_password.Text = Convert.ToString(prog.GetValue("password", ""));
				// The flag is stored as the string of a bool, so only "True" checks the box.
				cb_remember.Checked = Convert.ToString(prog.GetValue("remember", "")) == true.ToString();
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
			this.lb_username = new System.Windows.Forms.Label();
			this.lb_password = new System.Windows.Forms.Label();
			this.tb_username = new System.Windows.Forms.TextBox();
			this.tb_password = new System.Windows.Forms.TextBox();
			this.cb_remember = new System.Windows.Forms.CheckBox();
			this.bt_ok = new System.Windows.Forms.Button();
			this.bt_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lb_username
			// 
			this.lb_username.Location = new System.Drawing.Point(8, 11);
			this.lb_username.Name = "lb_username";
			this.lb_username.Size = new System.Drawing.Size(72, 16);
			this.lb_username.TabIndex = 0;
			this.lb_username.Text = "Username :";
			// 
			// tb_username
			// 
			this.tb_username.Location = new System.Drawing.Point(84, 8);
			this.tb_username.Name = "tb_username";
			this.tb_username.Size = new System.Drawing.Size(160, 20);
			this.tb_username.TabIndex = 1;
			this.tb_username.Text = "";
			// 
			// lb_password
			// 
			this.lb_password.Location = new System.Drawing.Point(8, 37);
			this.lb_password.Name = "lb_password";
			this.lb_password.Size = new System.Drawing.Size(72, 16);
			this.lb_password.TabIndex = 2;
			this.lb_password.Text = "Password :";
			// 
			// tb_password
			// 
			this.tb_password.Location = new System.Drawing.Point(84, 34);
			this.tb_password.Name = "tb_password";
			this.tb_password.PasswordChar = '*';
			this.tb_password.Size = new System.Drawing.Size(160, 20);
			this.tb_password.TabIndex = 3;
			this.tb_password.Text = "";
			// 
			// cb_remember
			// 
			this.cb_remember.Location = new System.Drawing.Point(84, 60);
			this.cb_remember.Name = "cb_remember";
			this.cb_remember.Size = new System.Drawing.Size(160, 20);
			this.cb_remember.TabIndex = 4;
			this.cb_remember.Text = "&Remember me";
			// 
			// bt_ok
			// 
			this.bt_ok.Location = new System.Drawing.Point(88, 88);
			this.bt_ok.Name = "bt_ok";
			this.bt_ok.Size = new System.Drawing.Size(75, 23);
			this.bt_ok.TabIndex = 5;
			this.bt_ok.Text = "&OK";
			this.bt_ok.Click += new System.EventHandler(this.bt_ok_Click);
			// 
			// bt_cancel
			// 
			this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_cancel.Location = new System.Drawing.Point(169, 88);
			this.bt_cancel.Name = "bt_cancel";
			this.bt_cancel.Size = new System.Drawing.Size(75, 23);
			this.bt_cancel.TabIndex = 6;
			this.bt_cancel.Text = "&Cancel";
			// 
			// LoginForm
			// 
			this.AcceptButton = this.bt_ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.bt_cancel;
			this.ClientSize = new System.Drawing.Size(252, 119);
			this.Controls.Add(this.lb_username);
			this.Controls.Add(this.tb_username);
			this.Controls.Add(this.lb_password);
			this.Controls.Add(this.tb_password);
			this.Controls.Add(this.cb_remember);
			this.Controls.Add(this.bt_ok);
			this.Controls.Add(this.bt_cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Login";
			this.ResumeLayout(false);

		}

		private void bt_ok_Click(object sender, System.EventArgs e)
		{
			// CreateSubKey opens the key for writing and creates it when absent, whereas
			// OpenSubKey in the constructor opens it read-only.
			RegistryKey prog = Registry.CurrentUser.CreateSubKey("Software\\BF2AutoLoader");
			prog.SetValue("username", tb_username.Text);
			prog.SetValue("password", tb_password.Text);
			prog.SetValue("remember", cb_remember.Checked.ToString());
			prog.Flush();
			prog.Close();
			// Setting DialogResult here rather than on the button makes the dialog close only
			// after the values are written.
			this.DialogResult = DialogResult.OK;
		}
	}
}
