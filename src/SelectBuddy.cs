/*
 * Shows a small dialog that lists the given nicks in a drop-down, preselects the first one and
 * labels the confirm button with the caller's text. Both buttons set a DialogResult, so when shown
 * with ShowDialog either one closes the form, and the caller then reads IndexToAdd.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BF2AutoLoader
{
	/// <summary>
	/// Fenêtre pour ajouter un contact
	/// </summary>
	public class SelectBuddy : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ComboBox cb_buddy;
		private System.Windows.Forms.Button bt_add;
		private System.Windows.Forms.Button bt_cancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructeur de la fenêtre SelectBuddy
		/// </summary>
		/// <param name="_buddyList">Team mates' BF2 in-game nick list</param>
		public SelectBuddy(ArrayList _buddyList, string _textToFirstButton)
		{
			InitializeComponent();
			foreach(string _buddy in _buddyList)
				this.cb_buddy.Items.Add(_buddy);
			// The list needs at least one nick here, because index 0 must exist.
			this.cb_buddy.SelectedIndex = 0;
			this.bt_add.Text = _textToFirstButton;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null)
					components.Dispose();
			base.Dispose( disposing );
		}

		#region générateur de code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cb_buddy = new System.Windows.Forms.ComboBox();
			this.bt_add = new System.Windows.Forms.Button();
			this.bt_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// cb_buddy
			// 
			this.cb_buddy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_buddy.Location = new System.Drawing.Point(8, 8);
			this.cb_buddy.Name = "cb_buddy";
			this.cb_buddy.Size = new System.Drawing.Size(244, 21);
			this.cb_buddy.TabIndex = 0;
			// 
			// bt_add
			// 
			this.bt_add.DialogResult = DialogResult.OK;
			this.bt_add.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_add.Location = new System.Drawing.Point(260, 8);
			this.bt_add.Name = "bt_add";
			this.bt_add.Size = new System.Drawing.Size(60, 20);
			this.bt_add.TabIndex = 1;
			// 
			// bt_cancel
			// 
			this.bt_cancel.DialogResult = DialogResult.Cancel;
			this.bt_cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_cancel.Location = new System.Drawing.Point(328, 8);
			this.bt_cancel.Name = "bt_cancel";
			this.bt_cancel.Size = new System.Drawing.Size(60, 20);
			this.bt_cancel.TabIndex = 1;
			this.bt_cancel.Text = "Cancel";
			// 
			// SelectBuddy
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(394, 35);
			this.ControlBox = false;
			this.Controls.Add(this.bt_add);
			this.Controls.Add(this.cb_buddy);
			this.Controls.Add(this.bt_cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "SelectBuddy";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Select a buddy";
			this.ResumeLayout(false);
		}
		#endregion
		#region accesseur

		public int IndexToAdd
		{
			// Items were added in list order, so this index points back into the caller's
			// _buddyList.
			get { return this.cb_buddy.SelectedIndex; }
		}
		#endregion
	}
}
