using System;
using System.Collections;

namespace BF2AutoLoader
{
	/// <summary>
	/// A class made especially to send parameters to threads
	/// </summary>
	public class CThreadStarter
	{
		private string ip;
		private int udpPort;
		private object form2SendResult;
		private int index;
		
		/// <summary>
		/// Store information that will be sent to the thread via the ThreadStart
		/// </summary>
		/// <param name="_ip">
		/// Ip of the remote server (used in the thread function)
		/// </param>
		/// <param name="_udpPort">
		/// Udp port of the remote server (used in the thread function)
		/// </param>
		/// <param name="_form2SendResult">
		/// Form2 to send back the result. Currently it's MainForm or AddServerForm
		/// </param>
		/// <param name="_index">
		/// Index of the server in the serverList from the (MainForm)main.serverList;
		/// </param>
		public CThreadStarter(string _ip, int _udpPort, int _index, object _form2SendResult)
		{
			this.ip = _ip;
			this.udpPort = _udpPort;
			this.form2SendResult = _form2SendResult;
			this.index = _index;
		}
		
		/// <summary>
		/// Launch the thread that will update the serverList and the ListView in MainForm
		/// </summary>
		public void startUpdater() {
			// Runs on a worker thread. The message holds the server's list index, then the
			// refreshed CServer, in that order.
			ArrayList _asyncMessage = new ArrayList();
			
			//Create a new instance of CServer to retive serverinfos
            CServer server2Update = new CServer(this.ip, this.udpPort);

            //Request new updated information for that server
			if (server2Update.refresh()) {
				// Nothing is sent back when refresh fails, so the form is never told about the
				// failure.
				_asyncMessage.Add(this.index);
				_asyncMessage.Add(server2Update);
				try
				{
					// Dispatch goes by type name: AddServerForm gets its own delegate, and any
					// other object is cast to MainForm.
					if(this.form2SendResult.GetType().Name == "AddServerForm") {
						AddServerForm _formAddServer = (AddServerForm) this.form2SendResult;
						// Invoke runs the delegate on the form's UI thread and waits for it;
						// errors such as a closed form are swallowed.
						_formAddServer.Invoke(_formAddServer.m_DelegateUpdateListViewFromThread, new object[] {_asyncMessage});
					} else {
						MainForm _formMain = (MainForm) this.form2SendResult;
						_formMain.Invoke(_formMain.m_DelegateUpdateListViewFromThread, new object[] {_asyncMessage});
					}
					
				}
				catch{}
			}
		}
		
	}
}
