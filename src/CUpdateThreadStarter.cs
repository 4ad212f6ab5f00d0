using System;
using System.Collections;

namespace BF2AutoLoader
{

	public class CUpdateThreadStarter
	{
		private string ip;
		private int udpPort, nodeIndex;
		private ArrayList serverList;
		private MainForm m_form;

		public CUpdateThreadStarter(string _ip, int _udpPort,int _nodeIndex,ArrayList _serverList, MainForm _mainform)
		{
			serverList=_serverList;
			ip=_ip;
			udpPort=_udpPort;
			nodeIndex=_nodeIndex;
			m_form=_mainform;
		}
		
		/// <summary>
		/// Runs on a worker thread. A port with no reply adds nothing and does not notify the form.
		/// </summary>
		public void startUpdater()
		{
			long ping=System.DateTime.Now.Ticks;
			string s=CSocket.requestServerInfos(ip,udpPort,"\\status\\");
			// Half the round trip in milliseconds, computed the same way as in CServeur.refresh.
			ping = (System.DateTime.Now.Ticks - ping) / 20000;
			ArrayList list;

			if (s!=null)
			{
				CServeur srv2Add=new CServeur(ip,udpPort,s,ping);

				list=new ArrayList();
				list.Add(nodeIndex); // parent node
				// ArrayList.Add returns the index of the new item, and that index becomes the
				// child position in the tree. The lock keeps the threads of one address from adding
				// at once, and each child goes into the tree before the next one is added.
				lock (serverList) {
					list.Add(serverList.Add(srv2Add)); // current childnode (children index)

					// Invoke marshals the tree update onto the UI thread and blocks this thread until
					// it finishes.
					m_form.Invoke(m_form.m_DelegateUpdateTreeViewFromThread,new object[]{list});
				}
			}
		}
	}
}
