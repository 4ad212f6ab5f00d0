using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace BF2AutoLoader
{
	/// <summary>
	/// Functions and things relatives to make request to a remote server
	/// </summary>
	public class CSocket
	{
		/// <summary>
		/// Make a UDP request to a remote server to get server information.
		/// </summary>
		/// <param name="_ip">
		/// Ip of the remote server
		/// </param>
		/// <param name="_udpPort">
		/// Udp port of the remote server
		/// </param>
		/// <param name="command2Send">
		/// Command to send to the server
		/// </param>
		/// <returns>
		/// A delimited string with values (infos) of the server
		/// </returns>
		public static string requestServerInfos(string _ip, int _udpPort, string command2Send) {
			IPAddress ipAddr;
			int rcvBytes;
            // Only one datagram of at most 1399 bytes is read per query.
            Byte[] rcvBuffer = new Byte[1399];  // Receive Buffer
            
			Socket client_sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			
			// An unparsable address returns null without sending anything; host names are not
			// resolved.
			try {
				ipAddr = IPAddress.Parse(_ip);
			} catch {
				client_sock.Close();
				return null;
			} 
			
			IPEndPoint ipEndPoint = new IPEndPoint(ipAddr, _udpPort);
			
			// Values are in milliseconds; if no reply arrives within 5 s, Receive throws and the
			// method returns null.
			client_sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 5000);
			client_sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 5000);
			
			try {
				// Connect to Remote EndPoint (server)
				client_sock.Connect(ipEndPoint);
				
				// For UDP, Connect only fixes the default remote end point, so Connected is true
				// before the server has answered.
				if(client_sock.Connected) {
					Byte[] sendBuffer = Encoding.ASCII.GetBytes(command2Send);

					//Send command to the server
					client_sock.Send(sendBuffer);

					rcvBytes = client_sock.Receive(rcvBuffer); //Receive from the client
				
					char[] chars = new char[rcvBytes];
					System.Text.Decoder d = System.Text.Encoding.UTF8.GetDecoder();
					
					// Bytes are decoded as UTF-8, although the command is sent as ASCII.
					d.GetChars(rcvBuffer, 0, rcvBytes, chars, 0);
									
					return new System.String(chars);
				} else {
					return null;
				}
			} catch {
				return null;
			} finally {
				client_sock.Close();
			}
		}
	}
}
