// Starts the stand-ins (web service, game servers, master server) on 127.0.0.1 and stores in
// HKCU Software\BF2AutoLoader the settings an installed copy of the program holds: serverURL,
// updateURL and masterServer pointing at the stand-ins, and an empty bf2Path when none is stored.
// Options: --port N (web service, default 18080), --version V (what retreiveLastVersion answers),
// --servers FILE (game servers data file, default servers.txt beside this program).
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace StandIns
{
	public class Program
	{
		public static void Main(string[] args)
		{
			int port = 18080;
			string version = "";
			string servers = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "servers.txt");
			for (int i = 0; i + 1 < args.Length; i += 2) {
				switch (args[i]) {
					case "--port": port = Convert.ToInt32(args[i + 1]); break;
					case "--version": version = args[i + 1]; break;
					case "--servers": servers = args[i + 1]; break;
				}
			}
			Start(port, version, servers);
			Console.WriteLine("Stand-ins running: web service on http://127.0.0.1:" + port + "/, game servers from UDP " + GameServers.FirstPort + ", master server on TCP " + MasterServer.Port);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>Starts the three stand-ins and stores the settings; returns the web service.</summary>
		public static WebService Start(int port, string version, string serversFile)
		{
			WebService web = new WebService(version);
			web.Start(port);
			int count = new GameServers(serversFile).Start();
			new MasterServer(count).Start();
			StoreSettings(port);
			return web;
		}

		public static void StoreSettings(int port)
		{
			RegistryKey prog = Registry.CurrentUser.CreateSubKey("Software\\BF2AutoLoader");
			prog.SetValue("serverURL", "http://127.0.0.1:" + port + "/");
			prog.SetValue("updateURL", "http://127.0.0.1:" + port + "/maj.zip");
			prog.SetValue("masterServer", "127.0.0.1");
			if (prog.GetValue("bf2Path") == null)
				prog.SetValue("bf2Path", "");
			prog.Flush();
			prog.Close();
		}
	}
}
