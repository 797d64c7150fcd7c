using System;
using UnityEngine;

/// <summary>
/// Base of every network message. prepPacket serialises into the shared static xmitData, idx being
/// the write cursor (0 means not prepped yet; TheDeadLinger.sendRPC sends xmitData[0..idx) as the
/// RPC "r"). On receipt routeTakePacket picks the handler registered for the id in the first byte,
/// points it at the packet and calls takePacket, whose reads advance idx through the packet.
/// Encodings are those of TDLBinaryReader: big-endian, 24-bit ints, strings as UTF-16BE chars
/// after a ushort (string) or byte (small string) length.
/// </summary>
public abstract class NetMsg
{
	public static byte[] xmitData = new byte[65536];

	private static NetMsg[] handlers;

	public eNetMsgId id;
	/// <summary>
	/// Clients may send this message (to the server).
	/// </summary>
	public bool clientMaySend;
	/// <summary>
	/// The server may send this message (to clients).
	/// </summary>
	public bool serverMaySend;

	public int idx;
	public NetworkMessageInfo info;

	// xmitData while prepping, the received packet while taking.
	private byte[] data;

	public NetMsg(eNetMsgId id, bool clientMaySend, bool serverMaySend)
	{
		this.id = id;
		this.clientMaySend = clientMaySend;
		this.serverMaySend = serverMaySend;
	}

	public virtual void prepPacket()
	{
		data = xmitData;
		idx = 0;
		writeByte((byte)id);
	}

	public abstract void takePacket();

	/// <summary>
	/// On the server, passes a message that came from a client on to every other client. The
	/// fields read by takePacket are serialised again.
	/// </summary>
	public void relayServerToClientsIf(string sourceKey)
	{
		if (!Network.isServer)
			return;
		idx = 0;
		TheDeadLinger.sendRPCToAllExceptLocalAnd(info.sender, this, sourceKey);
	}

	#region routing

	public static void initHandlers()
	{
		handlers = new NetMsg[(int)eNetMsgId.eNetMsgId_Count];
		addHandler(new LoginNetMsg());
		addHandler(new LoginAckNetMsg());
		addHandler(new PlayerUpdateNetMsg());
		addHandler(new InventoryNetMsg());
		addHandler(new DeleteWorldObjectNetMsg());
		addHandler(new DoorUpdateNetMsg());
		addHandler(new AudioEventNetMsg());
		addHandler(new ChatNetMsg());
		addHandler(new LeaveNetMsg());
		addHandler(new OwnershipNetMsg());
		addHandler(new TakeDamageNetMsg());
		addHandler(new TreeChopNetMsg());
		addHandler(new WeatherUpdateNetMsg());
		addHandler(new WorldNearContentChunkNetMsg());
		addHandler(new ZombieUpdateNetMsg());
		addHandler(new WorldTerrainChunkNetMsg());
		addHandler(new NailInPlaceNetMsg());
		addHandler(new ChangeBlockInterestNetMsg());
		addHandler(new WindowBreakNetMsg());
	}

	private static void addHandler(NetMsg m)
	{
		handlers[(int)m.id] = m;
	}

	public static void routeTakePacket(byte[] packet, NetworkMessageInfo info)
	{
		if (packet == null || packet.Length == 0)
			return;
		int msgId = packet[0];
		NetMsg h = (msgId < handlers.Length) ? handlers[msgId] : null;
		if (h == null)
		{
			DebugConsole.LogWarning("NetMsg: no handler for message id " + msgId);
			return;
		}
		// A peer may only send what its side is allowed to send; anything else is dropped.
		if ((Network.isServer && !h.clientMaySend) || (Network.isClient && !h.serverMaySend))
		{
			DebugConsole.LogWarning("NetMsg: " + h.id + " not accepted from " + (Network.isServer ? "a client" : "the server"));
			return;
		}
		h.info = info;
		h.data = packet;
		h.idx = 1;
		h.takePacket();
	}

	#endregion routing

	#region primitives

	private void ensureRoom(int n)
	{
		if (idx + n > data.Length)
		{
			Array.Resize(ref xmitData, Math.Max(xmitData.Length * 2, idx + n));
			data = xmitData;
		}
	}

	public void writeByte(byte v)
	{
		ensureRoom(1);
		data[idx++] = v;
	}
	public byte readByte()
	{
		return data[idx++];
	}

	public void writeSByte(sbyte v)
	{
		writeByte((byte)v);
	}
	public sbyte readSByte()
	{
		return (sbyte)readByte();
	}

	public void writeBool(bool v)
	{
		writeByte(v ? (byte)1 : (byte)0);
	}
	public bool readBool()
	{
		return readByte() != 0;
	}

	public void writeUShort(ushort v)
	{
		ensureRoom(2);
		data[idx++] = (byte)(v >> 8);
		data[idx++] = (byte)v;
	}
	public ushort readUShort()
	{
		int v = (data[idx] << 8) | data[idx + 1];
		idx += 2;
		return (ushort)v;
	}

	public void writeShort(short v)
	{
		writeUShort((ushort)v);
	}
	public short readShort()
	{
		return (short)readUShort();
	}

	public void writeUInt24(uint v)
	{
		ensureRoom(3);
		data[idx++] = (byte)(v >> 16);
		data[idx++] = (byte)(v >> 8);
		data[idx++] = (byte)v;
	}
	public uint readUInt24()
	{
		uint v = ((uint)data[idx] << 16) | ((uint)data[idx + 1] << 8) | data[idx + 2];
		idx += 3;
		return v;
	}

	public void writeInt24(int v)
	{
		writeUInt24((uint)v);
	}
	public int readInt24()
	{
		// Sign-extended from bit 23.
		return ((int)(readUInt24() << 8)) >> 8;
	}

	public void writeUInt32(uint v)
	{
		ensureRoom(4);
		data[idx++] = (byte)(v >> 24);
		data[idx++] = (byte)(v >> 16);
		data[idx++] = (byte)(v >> 8);
		data[idx++] = (byte)v;
	}
	public uint readUInt32()
	{
		uint v = ((uint)data[idx] << 24) | ((uint)data[idx + 1] << 16) | ((uint)data[idx + 2] << 8) | data[idx + 3];
		idx += 4;
		return v;
	}

	public void writeInt32(int v)
	{
		writeUInt32((uint)v);
	}
	public int readInt32()
	{
		return (int)readUInt32();
	}

	public void writeUInt64(ulong v)
	{
		writeUInt32((uint)(v >> 32));
		writeUInt32((uint)v);
	}
	public ulong readUInt64()
	{
		ulong hi = readUInt32();
		ulong lo = readUInt32();
		return (hi << 32) | lo;
	}

	public void writeFloat(float v)
	{
		writeInt32(BitConverter.SingleToInt32Bits(v));
	}
	public float readFloat()
	{
		return BitConverter.Int32BitsToSingle(readInt32());
	}

	public void writeDouble(double v)
	{
		writeUInt64((ulong)BitConverter.DoubleToInt64Bits(v));
	}
	public double readDouble()
	{
		return BitConverter.Int64BitsToDouble((long)readUInt64());
	}

	/// <summary>
	/// ushort length, then UTF-16BE chars (at most 65535).
	/// </summary>
	public void writeString(string s)
	{
		int n = Math.Min(s.Length, ushort.MaxValue);
		writeUShort((ushort)n);
		for (int i = 0; i < n; i++)
			writeUShort(s[i]);
	}
	public string readString()
	{
		int n = readUShort();
		char[] c = new char[n];
		for (int i = 0; i < n; i++)
			c[i] = (char)readUShort();
		return new string(c);
	}

	/// <summary>
	/// byte length, then UTF-16BE chars (at most 255).
	/// </summary>
	public void writeSmallString(string s)
	{
		int n = Math.Min(s.Length, 255);
		writeByte((byte)n);
		for (int i = 0; i < n; i++)
			writeUShort(s[i]);
	}
	public string readSmallString()
	{
		int n = readByte();
		char[] c = new char[n];
		for (int i = 0; i < n; i++)
			c[i] = (char)readUShort();
		return new string(c);
	}

	public void writeWP(WorldPosition wp)
	{
		writeDouble(wp.x);
		writeFloat(wp.y);
		writeDouble(wp.z);
	}
	public WorldPosition readWP()
	{
		double x = readDouble();
		float y = readFloat();
		double z = readDouble();
		return new WorldPosition(x, y, z);
	}

	public void writeQuat(Quaternion q)
	{
		writeFloat(q.x);
		writeFloat(q.y);
		writeFloat(q.z);
		writeFloat(q.w);
	}
	public Quaternion readQuat()
	{
		float x = readFloat();
		float y = readFloat();
		float z = readFloat();
		float w = readFloat();
		return new Quaternion(x, y, z, w);
	}

	public void writeVector3(Vector3 v)
	{
		writeFloat(v.x);
		writeFloat(v.y);
		writeFloat(v.z);
	}
	public Vector3 readVector3()
	{
		float x = readFloat();
		float y = readFloat();
		float z = readFloat();
		return new Vector3(x, y, z);
	}

	#endregion primitives

	#region world object header

	/// <summary>
	/// int32 uid, then position and rotation packed as the entity's netCompressionFlags say:
	/// FullWP = WP; GroundBased = float x and z offsets from the corner of the object's block (y is
	/// the terrain height on the receiver); FullRot = Quat; PlanarRot = float yaw in degrees;
	/// PlanarCoarseRot = byte yaw in 256ths of a turn; NoRot = nothing (identity).
	/// </summary>
	public void writeWorldObjectHeaderChunk(WorldObject wo)
	{
		writeInt32(wo.uid);
		switch (wo.entity.netCompressionFlags)
		{
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_NoRot:
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_PlanarRot:
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_PlanarCoarseRot:
			int bx = (wo.ownerBlock != null) ? wo.ownerBlock.m_x : wo.wp.xIdx();
			int bz = (wo.ownerBlock != null) ? wo.ownerBlock.m_z : wo.wp.zIdx();
			writeFloat((float)(wo.wp.x - bx * ScenarioBlock.BLOCK_SIZED));
			writeFloat((float)(wo.wp.z - bz * ScenarioBlock.BLOCK_SIZED));
			break;
		default:
			writeWP(wo.wp);
			break;
		}
		switch (wo.entity.netCompressionFlags)
		{
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_NoRot:
			break;
		case eNetCompressionFlags.eNetCompressionFlags_FullWP_PlanarRot:
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_PlanarRot:
			writeFloat(wo.rot.eulerAngles.y);
			break;
		case eNetCompressionFlags.eNetCompressionFlags_FullWP_PlanarCoarseRot:
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_PlanarCoarseRot:
			writeByte((byte)((int)Math.Round(wo.rot.eulerAngles.y * 256.0 / 360.0) & 255));
			break;
		default:
			writeQuat(wo.rot);
			break;
		}
	}

	public void readWorldObjectHeaderChunk(Entity e, ScenarioBlock sb, ref int uid, ref WorldPosition wp, ref Quaternion q)
	{
		uid = readInt32();
		switch (e.netCompressionFlags)
		{
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_NoRot:
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_PlanarRot:
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_PlanarCoarseRot:
			float dx = readFloat();
			float dz = readFloat();
			wp = new WorldPosition(sb.m_x * ScenarioBlock.BLOCK_SIZED + dx, 0, sb.m_z * ScenarioBlock.BLOCK_SIZED + dz);
			wp.y = Scenario.Singleton.altitudeAt(wp);
			break;
		default:
			wp = readWP();
			break;
		}
		switch (e.netCompressionFlags)
		{
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_NoRot:
			q = Quaternion.identity;
			break;
		case eNetCompressionFlags.eNetCompressionFlags_FullWP_PlanarRot:
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_PlanarRot:
			q = Quaternion.Euler(0, readFloat(), 0);
			break;
		case eNetCompressionFlags.eNetCompressionFlags_FullWP_PlanarCoarseRot:
		case eNetCompressionFlags.eNetCompressionFlags_GroundBased_PlanarCoarseRot:
			q = Quaternion.Euler(0, readByte() * 360f / 256f, 0);
			break;
		default:
			q = readQuat();
			break;
		}
	}

	#endregion world object header
}
