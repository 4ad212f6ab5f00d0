// Replaces the SmartIrc4net library (Meebey.SmartIrc4net), which no registry here serves: a small
// IRC client with just the members that BuddiesListForm and ChatForm use.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Meebey.SmartIrc4net
{
	public delegate void IrcEventHandler(object sender, IrcEventArgs e);

	/// <summary>One line received from the server.</summary>
	public class IrcMessageData
	{
		public string Nick;
		public string Message;
		public string[] MessageArray;
		public string[] RawMessageArray;
	}

	public class IrcEventArgs : EventArgs
	{
		private IrcMessageData data;

		public IrcEventArgs(IrcMessageData _data)
		{
			data = _data;
		}

		public IrcMessageData Data
		{
			get { return data; }
		}
	}

	public class IrcClient
	{
		public int SendDelay = 200;
		public bool AutoRetry;
		public bool ActiveChannelSyncing;

		public event EventHandler OnConnected;
		public event EventHandler OnRegistered;
		public event IrcEventHandler OnQueryMessage;
		public event IrcEventHandler OnRawMessage;
		public event IrcEventHandler OnNoSuchNick;
		public event IrcEventHandler OnNickNameAlreadyInUse;

		private TcpClient client;
		private StreamReader reader;
		private StreamWriter writer;
		private readonly object sendLock = new object();
		private DateTime lastSend = DateTime.MinValue;
		private string nickname = "";
		private bool registered;
		// The events are raised on the thread that created the client when it has a UI context
		// (the forms that use the client change their controls in the handlers).
		private readonly SynchronizationContext context = SynchronizationContext.Current;

		private void Raise(Delegate handler, object e)
		{
			if (handler == null)
				return;
			// Posting to the creating thread's context differs from SmartIrc4net, which raises its
			// events on the thread running Listen.
			if (context != null)
				context.Post(_ => handler.DynamicInvoke(this, e), null);
			else
				handler.DynamicInvoke(this, e);
		}

		public bool IsConnected
		{
			get { return client != null && client.Connected; }
		}

		public bool IsRegistered
		{
			get { return IsConnected && registered; }
		}

		/// <summary>
		/// Tries each address in turn; when none answers and AutoRetry is set, waits a few
		/// seconds and tries them all again.
		/// </summary>
		public void Connect(string[] addresses, int port)
		{
			while (true) {
				foreach (string address in addresses) {
					try {
						TcpClient candidate = new TcpClient(address, port);
						client = candidate;
						reader = new StreamReader(client.GetStream(), Encoding.UTF8);
						writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
						writer.NewLine = "\r\n";
						registered = false;
						Raise(OnConnected, EventArgs.Empty);
						return;
					} catch (SocketException) {
					}
				}
				// When every address fails and AutoRetry is off, this stub returns without a
				// connection or an error; SmartIrc4net throws CouldNotConnectException instead.
				if (!AutoRetry)
					return;
				Thread.Sleep(3000);
			}
		}

		public void Login(string nick, string realname)
		{
			nickname = nick;
			WriteLine("NICK " + nick);
			WriteLine("USER " + nick + " 0 * :" + realname);
		}

		/// <summary>Reads lines until the connection closes, raising the events.</summary>
		public void Listen()
		{
			try {
				string line;
				while (client != null && (line = reader.ReadLine()) != null)
					HandleLine(line);
			} catch (IOException) {
			} catch (ObjectDisposedException) {
			} catch (NullReferenceException) {
			}
			registered = false;
			if (client != null)
				client.Close();
		}

		public void Disconnect()
		{
			// When not connected, this stub returns quietly, whereas SmartIrc4net throws
			// NotConnectedException.
			if (!IsConnected)
				return;
			try {
				WriteLine("QUIT :Leaving");
			} catch (IOException) {
			}
			registered = false;
			client.Close();
		}

		public void RfcPrivmsg(string destination, string message)
		{
			WriteLine("PRIVMSG " + destination + " :" + message);
		}

		private void WriteLine(string line)
		{
			lock (sendLock) {
				if (writer == null)
					return;
				double wait = SendDelay - (DateTime.Now - lastSend).TotalMilliseconds;
				if (wait > 0)
					Thread.Sleep((int)wait);
				try {
					writer.WriteLine(line);
					writer.Flush();
				} catch (IOException) {
				} catch (ObjectDisposedException) {
				}
				lastSend = DateTime.Now;
			}
		}

		private void HandleLine(string line)
		{
			IrcMessageData data = new IrcMessageData();
			data.RawMessageArray = line.Split(' ');
			string prefix = "";
			string rest = line;
			if (rest.StartsWith(":")) {
				int space = rest.IndexOf(' ');
				prefix = space < 0 ? rest.Substring(1) : rest.Substring(1, space - 1);
				rest = space < 0 ? "" : rest.Substring(space + 1);
			}
			int bang = prefix.IndexOf('!');
			data.Nick = bang < 0 ? prefix : prefix.Substring(0, bang);
			int trailing = rest.IndexOf(" :");
			if (trailing >= 0)
				data.Message = rest.Substring(trailing + 2);
			else if (rest.StartsWith(":"))
				data.Message = rest.Substring(1);
			if (data.Message != null)
				data.MessageArray = data.Message.Split(' ');
			string[] parts = (trailing >= 0 ? rest.Substring(0, trailing) : rest).Split(' ');
			string command = parts[0];

			IrcEventArgs e = new IrcEventArgs(data);
			Raise(OnRawMessage, e);

			switch (command) {
				case "PING":
					WriteLine("PONG :" + (data.Message != null ? data.Message : (parts.Length > 1 ? parts[1] : "")));
					break;
				case "001":
					registered = true;
					Raise(OnRegistered, EventArgs.Empty);
					break;
				case "401":
					Raise(OnNoSuchNick, e);
					break;
				case "433":
					Raise(OnNickNameAlreadyInUse, e);
					break;
				case "PRIVMSG":
					if (parts.Length > 1 && String.Compare(parts[1], nickname, StringComparison.OrdinalIgnoreCase) == 0)
						Raise(OnQueryMessage, e);
					break;
			}
		}
	}
}
