// Stands in for the Unity engine (legacy networking): UnityEngine.Network, over TCP between game
// processes on this machine. The server listens on 127.0.0.1; a client dials the address the game
// names, an IP address or a host name (by MasterServer guid: 127.0.0.1). The server is player 0;
// clients get 1, 2, ... in a handshake. Socket work runs on reader threads; everything that touches
// the game happens in Pump (start of each frame).
// A client reaches only the server: RPCMode.Others from a client goes to the server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine
{
	public static class Network
	{
		const string kLoopback = "127.0.0.1";
		static readonly NetworkPlayer noPlayer = new NetworkPlayer(-1, "0", "", 0);
		static readonly Stopwatch clock = Stopwatch.StartNew();

		static NetworkPeerType s_PeerType = NetworkPeerType.Disconnected;
		static NetworkPlayer s_Player = noPlayer;
		static TcpListener listener;
		static int listenPort;
		static int maxConnections;
		static int nextPlayerIndex;
		static List<NetworkConnection> conns = new List<NetworkConnection>();	// server: its clients; client: the server
		static double timeOffset;
		static double lastPingSent;
		static ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();

		public static string natFacilitatorIP = kLoopback;
		public static string proxyIP = kLoopback;

		public static NetworkPeerType peerType { get { return s_PeerType; } }
		public static bool isServer { get { return s_PeerType == NetworkPeerType.Server; } }
		public static bool isClient { get { return s_PeerType == NetworkPeerType.Client; } }
		public static NetworkPlayer player { get { return s_Player; } }
		public static double time { get { return clock.Elapsed.TotalSeconds + timeOffset; } }

		public static NetworkPlayer[] connections
		{
			get
			{
				List<NetworkPlayer> r = new List<NetworkPlayer>();
				foreach (NetworkConnection c in conns)
				{
					if (c.joined)
						r.Add(c.player);
				}
				return r.ToArray();
			}
		}

		internal static int serverPort { get { return listenPort; } }
		internal static int serverPlayerLimit { get { return maxConnections; } }

		public static bool HavePublicAddress()
		{
			// Always false, where Unity reports whether this machine has a public IP address.
			return false;
		}

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (s_PeerType != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			try
			{
				// useNat is ignored: no NAT punch-through is set up, as Unity would do through a
				// facilitator.
				listener = new TcpListener(IPAddress.Loopback, listenPort);
				listener.Start();
			}
			catch (SocketException)
			{
				listener = null;
				Debug.LogError("Failed to initialize network interface. Is the listen port already in use?");
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			Network.listenPort = listenPort;
			maxConnections = connections;
			nextPlayerIndex = 1;
			timeOffset = 0;
			s_PeerType = NetworkPeerType.Server;
			s_Player = new NetworkPlayer(0, newGuid(), kLoopback, listenPort);
			inbox.Enqueue(() => PlayerLoop.SendMessageToAll("OnServerInitialized"));
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string IP, int remotePort)
		{
			if (s_PeerType != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			if (string.IsNullOrEmpty(IP))
				return NetworkConnectionError.EmptyConnectTarget;
			startConnect(IP, remotePort);
			return NetworkConnectionError.NoError;
		}

		// Connects to the host that registered this guid with the MasterServer.
		public static NetworkConnectionError Connect(string GUID)
		{
			if (s_PeerType != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			int port = MasterServer.findPort(GUID);
			if (port >= 0)
				startConnect(kLoopback, port);
			else
				failConnect(NetworkConnectionError.NATTargetNotConnected);
			return NetworkConnectionError.NoError;
		}

		// The attempt ends in OnFailedToConnect in the next frame.
		static void failConnect(NetworkConnectionError err)
		{
			s_PeerType = NetworkPeerType.Connecting;
			inbox.Enqueue(() =>
			{
				s_PeerType = NetworkPeerType.Disconnected;
				PlayerLoop.SendMessageToAll("OnFailedToConnect", err);
			});
		}

		// An IP address or a host name; a name is resolved on the connecting thread, and one that
		// does not resolve fails as an unreachable address does.
		static void startConnect(string host, int port)
		{
			s_PeerType = NetworkPeerType.Connecting;
			string myGuid = newGuid();
			NetworkConnection c = new NetworkConnection(new TcpClient());
			conns.Add(c);
			Thread t = new Thread(() =>
			{
				try
				{
					c.client.Connect(host, port);
					c.noteEndPoints();
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
				{
					inbox.Enqueue(() =>
					{
						if (c.closed)
							return;
						c.close(false);
						clearState();
						PlayerLoop.SendMessageToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
					});
					return;
				}
				c.send(NetworkConnection.kHello, w => w.Write(myGuid));
				c.readLoop((cc, kind, r) => clientFrame(cc, kind, r, myGuid), clientClosed);
			});
			t.IsBackground = true;
			t.Start();
		}

		public static void Disconnect()
		{
			Disconnect(200);
		}

		public static void Disconnect(int timeout)
		{
			// timeout is ignored: the goodbye is written and each socket is closed at once, with
			// no wait as in Unity.
			if (s_PeerType == NetworkPeerType.Server)
			{
				foreach (NetworkConnection c in conns)
				{
					c.send(NetworkConnection.kBye, null);
					c.close(true);
				}
				listener.Stop();
				MasterServer.UnregisterHost();
				// Unity sends this to the server too, while isServer still holds.
				PlayerLoop.SendMessageToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
				clearState();
			}
			else if (s_PeerType == NetworkPeerType.Client)
			{
				conns[0].send(NetworkConnection.kBye, null);
				conns[0].close(true);
				clearState();
				PlayerLoop.SendMessageToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
			}
			else if (s_PeerType == NetworkPeerType.Connecting)
			{
				foreach (NetworkConnection c in conns)
					c.close(false);
				clearState();
			}
		}

		public static int GetAveragePing(NetworkPlayer player)
		{
			NetworkConnection c = find(player);
			return c == null ? 0 : c.averagePing;
		}

		public static int GetLastPing(NetworkPlayer player)
		{
			NetworkConnection c = find(player);
			return c == null ? 0 : c.lastPing;
		}

		/// <summary>
		/// Empty here; Unity removes the buffered RPCs that player sent.
		/// </summary>
		public static void RemoveRPCs(NetworkPlayer playerToClear)
		{
		}

		/// <summary>
		/// Empty here; Unity destroys the objects that player created with Network.Instantiate.
		/// </summary>
		public static void DestroyPlayerObjects(NetworkPlayer playerToDestroy)
		{
		}

		// Called by PlayerLoop at the start of each frame.
		public static void Pump()
		{
			while (listener != null && listener.Pending())
			{
				NetworkConnection c = new NetworkConnection(listener.AcceptTcpClient());
				conns.Add(c);
				Thread t = new Thread(() => c.readLoop(serverFrame, serverClosed));
				t.IsBackground = true;
				t.Start();
			}

			Action a;
			while (inbox.TryDequeue(out a))
				a();

			if ((isServer || isClient) && clock.Elapsed.TotalSeconds - lastPingSent >= 1.0)
			{
				lastPingSent = clock.Elapsed.TotalSeconds;
				foreach (NetworkConnection c in conns)
				{
					if (c.joined)
						c.send(NetworkConnection.kPing, w => w.Write(Stopwatch.GetTimestamp()));
				}
			}
		}

		// Closes every socket and forgets all state, without sending any message (tests).
		public static void Reset()
		{
			foreach (NetworkConnection c in conns)
				c.close(false);
			if (listener != null)
				listener.Stop();
			MasterServer.reset();
			clearState();
			Action a;
			while (inbox.TryDequeue(out a)) { }
			timeOffset = 0;
		}

		static void clearState()
		{
			s_PeerType = NetworkPeerType.Disconnected;
			s_Player = noPlayer;
			listener = null;
			conns.Clear();
			Action a;
			while (inbox.TryDequeue(out a)) { }
		}

		static string newGuid()
		{
			return ((ulong)System.Random.Shared.NextInt64(1, long.MaxValue)).ToString();
		}

		static NetworkConnection find(NetworkPlayer p)
		{
			foreach (NetworkConnection c in conns)
			{
				if (c.joined && c.player == p)
					return c;
			}
			return null;
		}

		// --- server side: reader-thread callbacks queue work for Pump ---

		static void serverFrame(NetworkConnection c, byte kind, BinaryReader r)
		{
			if (kind == NetworkConnection.kHello)
			{
				string guid = r.ReadString();
				inbox.Enqueue(() => join(c, guid));
			}
			else if (kind == NetworkConnection.kRpc)
				queueRPC(c, r);
		}

		static void join(NetworkConnection c, string guid)
		{
			if (c.closed)
				return;
			if (connections.Length >= maxConnections)
			{
				c.send(NetworkConnection.kReject, w => w.Write((int)NetworkConnectionError.TooManyConnectedPlayers));
				c.close(true);
				conns.Remove(c);
				return;
			}
			c.player = new NetworkPlayer(nextPlayerIndex++, guid, kLoopback, c.remotePort);
			c.joined = true;
			NetworkPlayer me = s_Player;
			double now = time;
			int port = listenPort;
			c.send(NetworkConnection.kWelcome, w =>
			{
				w.Write(c.player.index);
				w.Write(me.guid);
				w.Write(now);
				w.Write(port);
			});
			MasterServer.hostChanged();
			PlayerLoop.SendMessageToAll("OnPlayerConnected", c.player);
		}

		static void serverClosed(NetworkConnection c, bool graceful)
		{
			inbox.Enqueue(() =>
			{
				if (c.closed)
					return;
				c.close(false);
				conns.Remove(c);
				if (c.joined)
				{
					MasterServer.hostChanged();
					PlayerLoop.SendMessageToAll("OnPlayerDisconnected", c.player);
				}
			});
		}

		// --- client side ---

		static void clientFrame(NetworkConnection c, byte kind, BinaryReader r, string myGuid)
		{
			if (kind == NetworkConnection.kWelcome)
			{
				int index = r.ReadInt32();
				string serverGuid = r.ReadString();
				double offset = r.ReadDouble() - clock.Elapsed.TotalSeconds;
				int serverPort = r.ReadInt32();
				inbox.Enqueue(() =>
				{
					if (c.closed)
						return;
					c.player = new NetworkPlayer(0, serverGuid, kLoopback, serverPort);
					c.joined = true;
					timeOffset = offset;
					s_PeerType = NetworkPeerType.Client;
					s_Player = new NetworkPlayer(index, myGuid, kLoopback, c.localPort);
					PlayerLoop.SendMessageToAll("OnConnectedToServer");
				});
			}
			else if (kind == NetworkConnection.kReject)
			{
				NetworkConnectionError err = (NetworkConnectionError)r.ReadInt32();
				inbox.Enqueue(() =>
				{
					if (c.closed)
						return;
					c.close(false);
					clearState();
					PlayerLoop.SendMessageToAll("OnFailedToConnect", err);
				});
			}
			else if (kind == NetworkConnection.kRpc)
				queueRPC(c, r);
		}

		static void clientClosed(NetworkConnection c, bool graceful)
		{
			inbox.Enqueue(() =>
			{
				if (c.closed)
					return;
				c.close(false);
				bool wasJoined = c.joined;
				clearState();
				if (wasJoined)
					PlayerLoop.SendMessageToAll("OnDisconnectedFromServer", graceful ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection);
				else
					PlayerLoop.SendMessageToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
			});
		}

		// --- RPC ---

		static void queueRPC(NetworkConnection c, BinaryReader r)
		{
			string viewName = r.ReadString();
			string name = r.ReadString();
			double timestamp = r.ReadDouble();
			object[] args = readArgs(r);
			inbox.Enqueue(() =>
			{
				if (c.closed || !c.joined)
					return;
				NetworkView view = NetworkView.find(viewName);
				if (view == null)
				{
					Debug.LogError("RPC call '" + name + "' failed: no NetworkView on an object named '" + viewName + "'");
					return;
				}
				NetworkMessageInfo info = new NetworkMessageInfo();
				info.m_Sender = c.player;
				info.m_TimeStamp = timestamp;
				view.invoke(name, args, info);
			});
		}

		internal static void sendRPC(NetworkView view, string name, RPCMode mode, object[] args)
		{
			byte[] payload = packRPC(view, name, args);
			if (payload == null)
				return;
			// The buffered modes are sent like their plain ones and nothing is kept, unlike Unity,
			// which replays buffered RPCs to players who join later.
			bool all = (mode == RPCMode.All) || (mode == RPCMode.AllBuffered);
			if (isServer)
			{
				if (all || mode == RPCMode.Server)
					invokeLocal(view, name, args);
				if (mode != RPCMode.Server)
				{
					foreach (NetworkConnection c in conns.ToArray())
					{
						if (c.joined)
							sendPacked(c, payload);
					}
				}
			}
			else if (isClient)
			{
				if (all)
					invokeLocal(view, name, args);
				sendPacked(conns[0], payload);
			}
			else
				Debug.LogError("Can't send RPC function since no connection was started.");
		}

		internal static void sendRPC(NetworkView view, string name, NetworkPlayer target, object[] args)
		{
			byte[] payload = packRPC(view, name, args);
			if (payload == null)
				return;
			if (!isServer && !isClient)
				Debug.LogError("Can't send RPC function since no connection was started.");
			else if (target == s_Player)
				invokeLocal(view, name, args);
			else
			{
				NetworkConnection c = find(target);
				if (c != null)
					sendPacked(c, payload);
			}
		}

		static void invokeLocal(NetworkView view, string name, object[] args)
		{
			NetworkMessageInfo info = new NetworkMessageInfo();
			info.m_Sender = s_Player;
			info.m_TimeStamp = time;
			view.invoke(name, args, info);
		}

		static void sendPacked(NetworkConnection c, byte[] payload)
		{
			c.send(NetworkConnection.kRpc, w => w.Write(payload));
		}

		// view object name, method name, timestamp, then the arguments, each with a type tag.
		static byte[] packRPC(NetworkView view, string name, object[] args)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			// Views are found by their GameObject's name, where Unity addresses them by
			// NetworkViewID, so two views on objects with the same name can't be told apart here.
			w.Write(view.gameObject.name);
			w.Write(name);
			w.Write(time);
			w.Write(args.Length);
			foreach (object o in args)
			{
				if (o is byte[])
				{
					byte[] b = (byte[])o;
					w.Write((byte)1);
					w.Write(b.Length);
					w.Write(b);
				}
				else if (o is int)
				{
					w.Write((byte)2);
					w.Write((int)o);
				}
				else if (o is float)
				{
					w.Write((byte)3);
					w.Write((float)o);
				}
				else if (o is string)
				{
					w.Write((byte)4);
					w.Write((string)o);
				}
				else if (o is bool)
				{
					w.Write((byte)5);
					w.Write((bool)o);
				}
				else
				{
					// Only these five types pass; Unity also sends Vector3, Quaternion,
					// NetworkPlayer and NetworkViewID arguments, for which this stub logs an error
					// and drops the whole call.
					Debug.LogError("Unsupported type in RPC '" + name + "': " + (o == null ? "null" : o.GetType().Name));
					return null;
				}
			}
			w.Flush();
			return ms.ToArray();
		}

		static object[] readArgs(BinaryReader r)
		{
			object[] args = new object[r.ReadInt32()];
			for (int i = 0; i < args.Length; i++)
			{
				switch (r.ReadByte())
				{
					case 1: args[i] = r.ReadBytes(r.ReadInt32()); break;
					case 2: args[i] = r.ReadInt32(); break;
					case 3: args[i] = r.ReadSingle(); break;
					case 4: args[i] = r.ReadString(); break;
					case 5: args[i] = r.ReadBoolean(); break;
				}
			}
			return args;
		}
	}
}
