/*
 * Prompts for a server password in a small dialog with no control box. The OK button, also the
 * AcceptButton so Enter triggers it, sets DialogResult to OK, which closes the form when it is
 * shown with ShowDialog. The caller then reads the Password property.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BF2AutoLoader
{
	/// <summary>
	/// Description résumée de ServerPasswordForm.
	/// </summary>
	public class ServerPasswordForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox tb_password;
		private System.Windows.Forms.Label lb_password;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button bt_done;

		public ServerPasswordForm()
		{
			InitializeComponent();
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
			this.tb_password = new System.Windows.Forms.TextBox();
			this.lb_password = new System.Windows.Forms.Label();
			this.bt_done = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// tb_password
			// 
			this.tb_password.Location = new System.Drawing.Point(8, 20);
			this.tb_password.Name = "tb_password";
			this.tb_password.PasswordChar = '*';
			this.tb_password.Size = new System.Drawing.Size(168, 20);
			this.tb_password.TabIndex = 2;
			this.tb_password.Text = "";
			// 
			// lb_password
			// 
			this.lb_password.Location = new System.Drawing.Point(8, 4);
			this.lb_password.Name = "lb_password";
			this.lb_password.Size = new System.Drawing.Size(168, 23);
			this.lb_password.TabIndex = 2;
			this.lb_password.Text = "Server password :";
			// 
			// bt_done
			// 
			this.bt_done.Location = new System.Drawing.Point(184, 19);
			this.bt_done.Name = "bt_done";
			this.bt_done.Size = new System.Drawing.Size(36, 23);
			this.bt_done.TabIndex = 4;
			this.bt_done.Text = "&OK";
			this.bt_done.Click += new System.EventHandler(this.bt_done_Click);
			// 
			// ServerPasswordForm
			// 
			this.AcceptButton = this.bt_done;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(226, 47);
			this.ControlBox = false;
			this.Controls.Add(this.tb_password);
			this.Controls.Add(this.bt_done);
			this.Controls.Add(this.lb_password);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ServerPasswordForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Please enter server password";
			this.ResumeLayout(false);

		}
		#endregion

		private void bt_done_Click(object sender, System.EventArgs e)
		{
			// On a form shown modally, assigning DialogResult closes it and returns this value
			// from ShowDialog.
			this.DialogResult = DialogResult.OK;
		}

		private void bt_cancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Returns the text exactly as typed; it is an empty string if nothing was entered.
		/// </summary>
		public string Password
		{
			get { return tb_password.Text; }
		}
		#endregion
	}
}
