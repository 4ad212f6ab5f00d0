/*
 * Displays a small caption-less "please wait" box with caller-supplied text. It switches to the
 * wait cursor when the form loads and restores the default cursor when it closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BF2AutoLoader
{
	public class WaitForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lb_waitText;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The label exists only after InitializeComponent, so the text is set afterwards.
		/// </summary>
		public WaitForm(string WaitText)
		{
			InitializeComponent();
			lb_waitText.Text = WaitText;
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
			this.lb_waitText = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lb_waitText
			// 
			this.lb_waitText.Location = new System.Drawing.Point(8, 15);
			this.lb_waitText.Name = "lb_waitText";
			this.lb_waitText.Size = new System.Drawing.Size(184, 23);
			this.lb_waitText.TabIndex = 0;
			this.lb_waitText.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// WaitForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(196, 53);
			this.ControlBox = false;
			this.Controls.Add(this.lb_waitText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "WaitForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Please wait";
			this.Load += new System.EventHandler(this.WaitForm_Load);
			this.Closed += new System.EventHandler(this.WaitForm_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		private void WaitForm_Load(object sender, System.EventArgs e)
		{	
			// Cursor.Current changes the cursor for the current thread until it is reset.
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
		}

		private void WaitForm_Closed(object sender, System.EventArgs e)
		{
			// Restores the cursor set at load, so closing the form ends the wait indication.
			System.Windows.Forms.Cursor.Current = Cursors.Default;
		}
		#endregion
	}
}
