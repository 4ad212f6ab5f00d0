// Stand-in for the master server that lists Battlefield 2 servers: on TCP 28900 it sends the
// \basic\\secure\ greeting with a challenge, reads the validate and list requests, answers
// \ip\<ip:port>...\final\ listing the game servers stand-in, and closes. As a long list does, the
// answer comes in two segments, cut inside the last address's port.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
	public class MasterServer
	{
		public const int Port = 28900;
		private readonly int serverCount;
		private TcpListener listener;

		public MasterServer(int _serverCount)
		{
			serverCount = _serverCount;
		}

		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, Port);
			listener.Start();
			Thread thread = new Thread(Accept);
			thread.IsBackground = true;
			thread.Start();
		}

		private void Accept()
		{
			while (true) {
				TcpClient client;
				try {
					client = listener.AcceptTcpClient();
				} catch (SocketException) {
					return;
				} catch (ObjectDisposedException) {
					return;
				}
				try {
					Serve(client);
				} catch (Exception) {
				}
				client.Close();
			}
		}

		private void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			stream.ReadTimeout = 10000;
			string challenge = "";
			Random random = new Random();
			for (int i = 0; i < 6; i++)
				challenge += (char)('A' + random.Next(26));
			byte[] greeting = Encoding.ASCII.GetBytes("\\basic\\\\secure\\" + challenge);
			stream.Write(greeting, 0, greeting.Length);

			string received = "";
			byte[] buffer = new byte[4096];
			while (received.IndexOf("\\list\\") < 0 || !received.EndsWith("\\final\\")) {
				int read = stream.Read(buffer, 0, buffer.Length);
				if (read <= 0)
					return;
				received += Encoding.ASCII.GetString(buffer, 0, read);
			}
			if (received.IndexOf("\\validate\\\\") >= 0)
				return;

			StringBuilder list = new StringBuilder();
			for (int i = 0; i < serverCount; i++)
				list.Append("\\ip\\127.0.0.1:" + (GameServers.FirstPort + i));
			list.Append("\\final\\");
			byte[] reply = Encoding.ASCII.GetBytes(list.ToString());
			int cut = list.ToString().LastIndexOf(':') + 3;
			stream.Write(reply, 0, cut);
			stream.Flush();
			Thread.Sleep(300);
			stream.Write(reply, cut, reply.Length - cut);
		}

		public void Stop()
		{
			listener.Stop();
		}
	}
}
