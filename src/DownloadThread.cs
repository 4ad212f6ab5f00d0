using System;
using System.IO;
using System.Net;

namespace WebDownload
{
	public delegate void DownloadCompleteHandler(byte[] dataDownloaded);
	public delegate void DownloadProgressHandler(int bytesSoFar, int totalBytes);

	/// <summary>
	/// Fetches DownloadUrl over HTTP, reporting progress as the bytes arrive, then hands the
	/// whole body to CompleteCallback. Download() is meant to run on its own thread.
	/// </summary>
	public class DownloadThread
	{
		public event DownloadCompleteHandler CompleteCallback;
		public event DownloadProgressHandler ProgressCallback;
		private string downloadUrl = "";

		public void Download()
		{
			HttpWebResponse response = (HttpWebResponse)WebRequest.Create(downloadUrl).GetResponse();
			int totalBytes = (int)response.ContentLength;
			MemoryStream received = new MemoryStream();
			Stream stream = response.GetResponseStream();
			byte[] buffer = new byte[4096];
			int read;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
				received.Write(buffer, 0, read);
				if (ProgressCallback != null)
					ProgressCallback((int)received.Length, totalBytes > 0 ? totalBytes : (int)received.Length);
			}
			stream.Close();
			response.Close();
			if (CompleteCallback != null)
				CompleteCallback(received.ToArray());
		}

		public string DownloadUrl
		{
			get { return downloadUrl; }
			set { downloadUrl = value; }
		}
	}
}
