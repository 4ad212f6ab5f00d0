using System.Collections;
using System.Windows.Forms;
using System.Threading;

namespace BF2AutoLoader
{
	/// <summary>
	/// Receives a two-item list: the parent node index, then the child index of the server in
	/// serverList.
	/// </summary>
	public delegate void DelegateUpdateTreeViewFromThread(ArrayList server2Add);

	/// <summary>
	/// This class is a container of CServeur class. This class correspond to the first level of the Tree.
	/// </summary>
	public class CServeurIP
	{
		private string ip;
		private ArrayList serverList;
		public CServeurIP(string _ip)
		{
			ip=_ip;
			serverList=new ArrayList();
		}

		/// <summary>
		/// This function add to serverList array all the CServeur detected on the ip address. Server list array contains all server in the list (which have port between 29900 and 29904)
		/// </summary>
		public void updateList(int _nodeIndex, MainForm _mainform)
		{
			// Sized 6, but only slots 0 to 4 are filled.
			CUpdateThreadStarter[] nouvThread = new CUpdateThreadStarter[6];
			
			for (int i = 29900 ; i < 29905 ; i++)
			{
				// Every thread shares the same serverList, and the threads add found servers to it
				// concurrently.
				nouvThread[i-29900]=new CUpdateThreadStarter(ip,i,_nodeIndex,serverList, _mainform);
				Thread starter=new Thread(new ThreadStart(nouvThread[i-29900].startUpdater));
				starter.Start();
			}
		}

		public ArrayList ServerList
		{
			get{return serverList;}
			set{serverList=value;}
		}
		public string Ip
		{
			get{return ip;}
			set{ip=value;}
		}

	
	}
}
