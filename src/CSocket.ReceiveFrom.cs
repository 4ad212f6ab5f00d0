/*
 * Sends one ASCII query as a UDP datagram and waits for one reply. It returns the reply as text,
 * or null when parsing, sending or the one-second receive fails. The socket is closed in every
 * case.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BF2AutoLoader
{
	public class CSocket
	{
		public static string requestServerInfos(string _ip,int _port, string _query)
		{
			Socket Client=null;
			try
			{
				IPEndPoint Server=new IPEndPoint(IPAddress.Parse(_ip),_port);
				EndPoint Remote = (EndPoint)(Server);
			
				Client=new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);
			
				byte[] bsend = Encoding.ASCII.GetBytes(_query);
				byte[] bdata = new byte[1024];
	
				Client.SendTo(bsend,Server);
				Client.ReceiveTimeout = 1000;
				Client.ReceiveFrom(bdata,ref Remote);
			
				// The whole 1024-byte buffer is decoded, so the text ends in NUL characters.
				return Encoding.ASCII.GetString(bdata);
			}
			catch(Exception e)
			{
				return null;
			}
			finally
			{
				if (Client!=null)
					Client.Close();
			}
		}

		
	}
}
