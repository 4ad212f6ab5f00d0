// Stand-in for the program's web service: users, favourites and buddies kept in memory, answering
// CWebWrapper's POSTs (action=NAME&arg0=...) with '|'-separated replies, "error|<text>" for an
// error. It also serves the update package (maj.zip holding maj.exe) and the version it was
// started with.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;

namespace StandIns
{
	public class WebService
	{
		private class User
		{
			public int Id;
			public string Name;
			public string Password;
			public List<string> Servers = new List<string>();
			public List<int> Buddies = new List<int>();
		}

		private readonly List<User> users = new List<User>();
		private readonly object sync = new object();
		private readonly string version;
		private HttpListener listener;

		public WebService(string _version)
		{
			version = _version ?? "";
		}

		public void Start(int port)
		{
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Thread thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		private void Serve()
		{
			while (listener.IsListening) {
				HttpListenerContext context;
				try {
					context = listener.GetContext();
				} catch (Exception) {
					return;
				}
				byte[] body;
				if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath.EndsWith("/maj.zip")) {
					body = UpdatePackage();
					context.Response.ContentType = "application/zip";
				} else {
					string form = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
					body = Encoding.UTF8.GetBytes(Answer(HttpUtility.ParseQueryString(form)));
					context.Response.ContentType = "text/plain; charset=utf-8";
				}
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		/// <summary>A zip holding the recording stand-in (bf2.exe beside this program) as maj.exe.</summary>
		public static byte[] UpdatePackage()
		{
			string recorder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "bf2.exe");
			MemoryStream zip = new MemoryStream();
			using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true)) {
				using (Stream entry = archive.CreateEntry("maj.exe").Open()) {
					byte[] exe = File.ReadAllBytes(recorder);
					entry.Write(exe, 0, exe.Length);
				}
			}
			return zip.ToArray();
		}

		public string Answer(NameValueCollection form)
		{
			List<string> args = new List<string>();
			for (int i = 0; form["arg" + i] != null; i++)
				args.Add(form["arg" + i]);
			lock (sync) {
				try {
					return Act(form["action"] ?? "", args);
				} catch (Exception e) {
					return "error|Bad argument: " + e.Message;
				}
			}
		}

		private User Find(string id)
		{
			int wanted = Convert.ToInt32(id);
			User user = users.Find(u => u.Id == wanted);
			if (user == null)
				throw new ArgumentException("unknown user " + id);
			return user;
		}

		private string Act(string action, List<string> args)
		{
			User user;
			switch (action) {
				case "login":
					user = users.Find(u => u.Name == args[0]);
					if (user == null)
						return "error|Unknown username|0";
					if (user.Password != args[1])
						return "error|Wrong password|1";
					return user.Id.ToString();
				case "signin":
					if (args[0].Trim() == "" || users.Exists(u => u.Name == args[0]))
						return "error|Username already exists";
					user = new User { Id = users.Count + 1, Name = args[0], Password = args[1] };
					users.Add(user);
					return user.Id.ToString();
				case "getServerListWithPort":
					return String.Join("|", Find(args[0]).Servers);
				case "addServerWithPort":
					user = Find(args[0]);
					foreach (string server in args[1].Split('|'))
						if (server.Split(':').Length == 2 && !user.Servers.Contains(server))
							user.Servers.Add(server);
					return "ok";
				case "deleteServerWithPort":
					Find(args[0]).Servers.Remove(args[1] + ":" + args[2]);
					return "ok";
				case "retreiveLastVersion":
					return version;
				case "getBuddiesList":
					List<string> buddies = new List<string>();
					foreach (int id in Find(args[0]).Buddies)
						buddies.Add(id + ":" + HttpUtility.UrlEncode(Find(id.ToString()).Name));
					return String.Join("|", buddies);
				case "getToWhomIamBuddyList":
					int me = Find(args[0]).Id;
					return String.Join("|", users.FindAll(u => u.Buddies.Contains(me)).ConvertAll(u => u.Id.ToString()));
				case "addBuddy":
					user = Find(args[0]);
					int buddy = Convert.ToInt32(args[1]);
					if (!users.Exists(u => u.Id == buddy))
						return "error|No user with the AL# " + args[1];
					if (!user.Buddies.Contains(buddy))
						user.Buddies.Add(buddy);
					return "ok";
				case "removeBuddy":
					Find(args[0]).Buddies.Remove(Convert.ToInt32(args[1]));
					return "ok";
				default:
					return "error|Unknown action " + action;
			}
		}
	}
}
