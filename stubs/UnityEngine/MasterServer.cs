// Stands in for the Unity engine (legacy networking): UnityEngine.MasterServer. No master server
// is contacted: hosts are kept in a registry file in the system temp folder, one host a line
// (game type, name, comment, ip, port, players, player limit, guid, pid, tab separated).
// Entries of processes that no longer run are skipped and dropped on the next write.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UnityEngine
{
	public static class MasterServer
	{
		static readonly string registryPath = Path.Combine(Path.GetTempPath(), "game-master-server.txt");
		static readonly int myPid = Environment.ProcessId;

		static string requestedType;
		static bool requestPending;
		static HostData[] hostList = new HostData[0];

		static bool registered;
		static bool exitHooked;
		static string regType, regName, regComment;

		public static void RegisterHost(string gameTypeName, string gameName, string comment = "")
		{
			if (!Network.isServer)
			{
				Debug.LogError("MasterServer.RegisterHost: the server must be initialized before it can be registered.");
				return;
			}
			regType = gameTypeName;
			regName = gameName;
			regComment = comment;
			registered = true;
			if (!exitHooked)
			{
				exitHooked = true;
				AppDomain.CurrentDomain.ProcessExit += (s, e) => UnregisterHost();
			}
			rewrite(true);
		}

		public static void UnregisterHost()
		{
			if (!registered)
				return;
			registered = false;
			rewrite(false);
		}

		// The list is read on the next PollHostList.
		public static void RequestHostList(string gameTypeName)
		{
			requestedType = gameTypeName;
			requestPending = true;
		}

		public static HostData[] PollHostList()
		{
			if (requestPending)
			{
				requestPending = false;
				List<HostData> r = new List<HostData>();
				foreach (string[] f in liveEntries(readLines()))
				{
					if (f[0] != requestedType)
						continue;
					HostData h = new HostData();
					h.gameType = f[0];
					h.gameName = f[1];
					h.comment = f[2];
					h.ip = new string[] { f[3] };
					h.port = int.Parse(f[4]);
					h.connectedPlayers = int.Parse(f[5]);
					h.playerLimit = int.Parse(f[6]);
					h.guid = f[7];
					r.Add(h);
				}
				hostList = r.ToArray();
			}
			return hostList;
		}

		// Players joined or left: the entry's player count changes.
		internal static void hostChanged()
		{
			if (registered)
				rewrite(true);
		}

		// Port of the live host with this guid, or -1.
		internal static int findPort(string guid)
		{
			foreach (string[] f in liveEntries(readLines()))
			{
				if (f[7] == guid)
					return int.Parse(f[4]);
			}
			return -1;
		}

		internal static void reset()
		{
			UnregisterHost();
			requestPending = false;
			hostList = new HostData[0];
		}

		static string clean(string s)
		{
			return (s ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
		}

		static string myLine()
		{
			return string.Join("\t", new string[] {
				clean(regType), clean(regName), clean(regComment), "127.0.0.1",
				Network.serverPort.ToString(), (Network.connections.Length + 1).ToString(),
				Network.serverPlayerLimit.ToString(), Network.player.guid, myPid.ToString() });
		}

		static List<string[]> liveEntries(List<string> lines)
		{
			List<string[]> r = new List<string[]>();
			foreach (string line in lines)
			{
				string[] f = line.Split('\t');
				int pid;
				if (f.Length == 9 && int.TryParse(f[8], out pid) && isRunning(pid))
					r.Add(f);
			}
			return r;
		}

		static bool isRunning(int pid)
		{
			if (pid == myPid)
				return true;
			try
			{
				using (Process p = Process.GetProcessById(pid))
					return !p.HasExited;
			}
			catch (ArgumentException) { return false; }
			catch (InvalidOperationException) { return false; }
		}

		// Drops this process's entry and dead ones, then adds this host's entry if asked.
		static void rewrite(bool addMine)
		{
			using (FileStream fs = openLocked())
			{
				List<string> keep = new List<string>();
				foreach (string[] f in liveEntries(readAll(fs)))
				{
					if (f[8] != myPid.ToString())
						keep.Add(string.Join("\t", f));
				}
				if (addMine)
					keep.Add(myLine());
				fs.SetLength(0);
				StreamWriter w = new StreamWriter(fs);
				foreach (string line in keep)
					w.WriteLine(line);
				w.Flush();
			}
		}

		static List<string> readLines()
		{
			using (FileStream fs = openLocked())
				return readAll(fs);
		}

		static List<string> readAll(FileStream fs)
		{
			List<string> lines = new List<string>();
			StreamReader r = new StreamReader(fs);
			string line;
			while ((line = r.ReadLine()) != null)
			{
				if (line.Length > 0)
					lines.Add(line);
			}
			fs.Position = 0;
			return lines;
		}

		// The file is held exclusively while read or rewritten; other processes wait their turn.
		static FileStream openLocked()
		{
			for (int i = 0; ; i++)
			{
				try
				{
					return new FileStream(registryPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException) when (i < 200)
				{
					Thread.Sleep(10);
				}
			}
		}
	}
}
