// Stand-in for Battlefield 2's bf2.exe (and, copied as maj.exe into the update package, for the
// updater program): it appends its working folder and its arguments to a log file named after
// itself (bf2.log, maj.log) beside itself, and ends.
using System;
using System.IO;
using System.Reflection;

class Recorder
{
	static void Main(string[] args)
	{
		string exe = Assembly.GetExecutingAssembly().Location;
		File.AppendAllText(Path.ChangeExtension(exe, ".log"),
			Environment.CurrentDirectory + Environment.NewLine + String.Join(" ", args) + Environment.NewLine);
	}
}
