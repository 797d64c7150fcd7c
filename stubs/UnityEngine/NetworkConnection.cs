// Stands in for the Unity engine (legacy networking): the transport under Network, one TCP
// connection on 127.0.0.1 to another game process. Frames are [int length][byte kind][body];
// a reader thread reads them in order and hands them to Network, which acts on them in Pump
// on the main thread. Pings are answered on the reader thread.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

namespace UnityEngine
{
	internal sealed class NetworkConnection
	{
		internal const byte kHello = 1;		// client -> server: client guid
		internal const byte kWelcome = 2;	// server -> client: player number, server guid, server time, server port
		internal const byte kReject = 3;	// server -> client: NetworkConnectionError
		internal const byte kRpc = 4;		// view object name, method name, timestamp, arguments
		internal const byte kBye = 5;		// the sender disconnects
		internal const byte kPing = 6;
		internal const byte kPong = 7;

		internal readonly TcpClient client;
		NetworkStream stream;
		readonly object writeLock = new object();

		internal volatile bool closed;		// set on the main thread when this side is done with it
		internal bool joined;				// handshake done (main thread)
		internal NetworkPlayer player;		// the peer at the other end (main thread)
		internal volatile int lastPing;
		internal volatile int averagePing;
		int pingSamples;

		// Taken once the socket is connected: the peer may close it before the main thread asks.
		internal int remotePort;
		internal int localPort;

		internal NetworkConnection(TcpClient client)
		{
			this.client = client;
			if (client.Connected)
				noteEndPoints();
		}

		internal void noteEndPoints()
		{
			remotePort = ((System.Net.IPEndPoint)client.Client.RemoteEndPoint).Port;
			localPort = ((System.Net.IPEndPoint)client.Client.LocalEndPoint).Port;
		}

		internal void send(byte kind, Action<BinaryWriter> body)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(0);
			w.Write(kind);
			if (body != null)
				body(w);
			w.Flush();
			byte[] buf = ms.GetBuffer();
			int n = (int)ms.Length;
			BitConverter.GetBytes(n - 4).CopyTo(buf, 0);
			lock (writeLock)
			{
				try
				{
					if (stream == null)
						stream = client.GetStream();
					stream.Write(buf, 0, n);
				}
				catch (IOException) { }
				catch (ObjectDisposedException) { }
				catch (InvalidOperationException) { }
			}
		}

		// Stops using the connection. Graceful: our data (a Bye) still reaches the peer, and the
		// reader thread closes the socket when the peer closes its end.
		internal void close(bool graceful)
		{
			closed = true;
			lock (writeLock)
			{
				// The reader thread may have closed the socket already (the peer left first).
				Socket s = client.Client;
				try
				{
					if (graceful && s != null)
						s.Shutdown(SocketShutdown.Send);
					else
						client.Close();
				}
				catch (SocketException) { client.Close(); }
				catch (ObjectDisposedException) { }
			}
		}

		// Runs on the reader thread until the peer closes or the socket fails.
		internal void readLoop(Action<NetworkConnection, byte, BinaryReader> onFrame, Action<NetworkConnection, bool> onClosed)
		{
			bool bye = false;
			try
			{
				NetworkStream s = client.GetStream();
				byte[] head = new byte[4];
				while (readFully(s, head))
				{
					byte[] body = new byte[BitConverter.ToInt32(head, 0)];
					if (!readFully(s, body))
						break;
					BinaryReader r = new BinaryReader(new MemoryStream(body));
					byte kind = r.ReadByte();
					if (kind == kBye)
					{
						bye = true;
						break;
					}
					if (kind == kPing)
					{
						long t = r.ReadInt64();
						send(kPong, w => w.Write(t));
					}
					else if (kind == kPong)
						takePong(r.ReadInt64());
					else
						onFrame(this, kind, r);
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			catch (InvalidOperationException) { }
			client.Close();
			onClosed(this, bye);
		}

		static bool readFully(NetworkStream s, byte[] buf)
		{
			int got = 0;
			while (got < buf.Length)
			{
				int n = s.Read(buf, got, buf.Length - got);
				if (n <= 0)
					return false;
				got += n;
			}
			return true;
		}

		void takePong(long sentTicks)
		{
			int ms = (int)((Stopwatch.GetTimestamp() - sentTicks) * 1000 / Stopwatch.Frequency);
			if (pingSamples < 10)
				pingSamples++;
			averagePing = (averagePing * (pingSamples - 1) + ms) / pingSamples;
			lastPing = ms;
		}
	}
}
