// Stand-in for Battlefield 2 game servers: one UDP socket per server of the data file, on
// 127.0.0.1 port 29900, 29901, ..., each answering a \status\ query with its line of the file,
// read again at every query so that a run can change it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
	public class GameServers
	{
		public const int FirstPort = 29900;
		private readonly string dataFile;
		private readonly List<UdpClient> sockets = new List<UdpClient>();

		public GameServers(string _dataFile)
		{
			dataFile = _dataFile;
		}

		/// <summary>The replies of the data file, in order.</summary>
		public static List<string> ReadReplies(string file)
		{
			List<string> replies = new List<string>();
			foreach (string line in File.ReadAllLines(file))
				if (line.Trim() != "" && !line.StartsWith("#"))
					replies.Add(line.Trim());
			return replies;
		}

		public int Start()
		{
			int count = ReadReplies(dataFile).Count;
			for (int i = 0; i < count; i++) {
				UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, FirstPort + i));
				sockets.Add(socket);
				int index = i;
				Thread thread = new Thread(() => Serve(socket, index));
				thread.IsBackground = true;
				thread.Start();
			}
			return count;
		}

		private void Serve(UdpClient socket, int index)
		{
			while (true) {
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				byte[] query;
				try {
					query = socket.Receive(ref from);
				} catch (SocketException) {
					continue;
				} catch (ObjectDisposedException) {
					return;
				}
				if (Encoding.ASCII.GetString(query) != "\\status\\")
					continue;
				List<string> replies = ReadReplies(dataFile);
				if (index >= replies.Count)
					continue;
				byte[] reply = Encoding.UTF8.GetBytes(replies[index]);
				socket.Send(reply, reply.Length, from);
			}
		}

		public void Stop()
		{
			foreach (UdpClient socket in sockets)
				socket.Close();
		}
	}
}
