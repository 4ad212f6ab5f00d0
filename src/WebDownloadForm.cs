/*
 * Shows update-download progress for a CUpdater. After construction, StartDownload displays the
 * form and runs a DownloadThread on a new thread, using the URL the updater supplies. Progress
 * reports are redirected to the form's thread before the bar and percentage label change. On
 * completion, the downloaded bytes are written to maj.zip in the updater's directory, and the
 * updater is started.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using WebDownload;
using System.IO;
namespace BF2AutoLoader
{
	/// <summary>
	/// Description résumée de WebDownloadForm.
	/// </summary>
	public class WebDownloadForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label lb_pourcent;
		private System.Windows.Forms.Label lb_downloadProgress;
		private System.Windows.Forms.Label lb_version;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Used only to centre this form in the constructor.
		/// </summary>
		private MainForm parent;

		/// <summary>
		/// Supplies the version strings, download URL and target directory, and runs the update
		/// once the file is saved.
		/// </summary>
		private CUpdater myUpdater;

		private System.ComponentModel.Container components = null;
		
		public WebDownloadForm(CUpdater _myUpdater,MainForm _parent)
		{
			myUpdater = _myUpdater;
			parent = _parent;
			InitializeComponent();
			lb_version.Text = "Version " + _myUpdater.LocalVersion + " à " + _myUpdater.RemoteVersion;
			
			//centering form
			int x=parent.Location.X+(parent.Width/2-this.Width/2);
			// Centres this form over the parent; for example, with the parent at X=100 and width
			// 800 and this form 520 wide, x = 100 + (400 - 260) = 240.
			int y=parent.Location.Y+(parent.Height/2-this.Height/2);
			this.Location = new Point(x,y);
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(WebDownloadForm));
			this.lb_downloadProgress = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.lb_pourcent = new System.Windows.Forms.Label();
			this.lb_version = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lb_downloadProgress
			// 
			this.lb_downloadProgress.Location = new System.Drawing.Point(8, 8);
			this.lb_downloadProgress.Name = "lb_downloadProgress";
			this.lb_downloadProgress.Size = new System.Drawing.Size(92, 16);
			this.lb_downloadProgress.TabIndex = 1;
			this.lb_downloadProgress.Text = "Progress :";
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(96, 5);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(376, 23);
			this.progressBar.TabIndex = 0;
			// 
			// lb_pourcent
			// 
			this.lb_pourcent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lb_pourcent.Location = new System.Drawing.Point(476, 10);
			this.lb_pourcent.Name = "lb_pourcent";
			this.lb_pourcent.Size = new System.Drawing.Size(40, 12);
			this.lb_pourcent.TabIndex = 2;
			this.lb_pourcent.Text = "0%";
			// 
			// lb_version
			// 
			this.lb_version.Location = new System.Drawing.Point(12, 36);
			this.lb_version.Name = "lb_version";
			this.lb_version.Size = new System.Drawing.Size(336, 16);
			this.lb_version.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(376, 36);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "BF2AutoLoader Updater";
			// 
			// WebDownloadForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(510, 59);
			this.ControlBox = false;
			this.Controls.Add(this.lb_version);
			this.Controls.Add(this.lb_pourcent);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.lb_downloadProgress);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "WebDownloadForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Updater";
			this.TopMost = true;
			this.ResumeLayout(false);

		}
		#endregion

		public void StartDownload()
		{
			// Non-modal, so this call returns and the download starts while the form stays
			// visible.
			this.Show();
			
			//Nouvelle Instance
			DownloadThread WD = new DownloadThread();

			//url dowloader
			WD.DownloadUrl = myUpdater.retreiveUpdateWebAdress();

			//Callback du fonction download du CompleteCallback Delegate
			WD.CompleteCallback += new DownloadCompleteHandler(DownloadCompleteCallback);

			//Callback du fonction download du ProgressCallback Delegate
			WD.ProgressCallback += new DownloadProgressHandler(DownloadProgressCallback);

			//Thread
			Thread WDThread = new Thread(new ThreadStart(WD.Download));
			// The download runs on this new thread, so StartDownload returns immediately.
			WDThread.Start();
		}

		private void DownloadProgressCallback( int bytesSoFar, int totalBytes )
		{
			// Raised on the download thread; the controls are changed on the form's own thread.
			if (this.InvokeRequired) {
				// Queues the same call with the same arguments on the form's thread without
				// blocking the download thread; the return keeps the worker thread away from the
				// controls.
				this.BeginInvoke(new DownloadProgressHandler(DownloadProgressCallback), new object[] { bytesSoFar, totalBytes });
				return;
			}
			progressBar.Minimum = 0;
			// Maximum is set before Value because ProgressBar rejects a Value outside
			// Minimum..Maximum.
			progressBar.Maximum = totalBytes;
			progressBar.Value = bytesSoFar;
			// The long cast keeps bytesSoFar*100 from overflowing int on large files; 5,000,000 of
			// 20,000,000 bytes gives 25%.
			lb_pourcent.Text = ((long)bytesSoFar * 100 / totalBytes) + "%";
		}

		private void DownloadCompleteCallback( byte[] dataDownloaded )
		{
			// File.Create overwrites any existing maj.zip.
			FileStream writer = File.Create(myUpdater.UpdateDirectory+"\\maj.zip");
			writer.Write(dataDownloaded,0,dataDownloaded.Length);
			writer.Close();

			// Runs only after the stream is closed, so the zip file is complete on disk.
			myUpdater.startUpdater();
		}
		#endregion
	}
}
