using UnityEngine;

/// <summary>
/// A player's position, rotation, velocity, movement styles and state, from its owner (a client
/// sends to the server, the server to the others). The receiver feeds the player's updateFromNet;
/// the server relays to the other clients.
/// </summary>
public class PlayerUpdateNetMsg : NetMsg
{
	public static int PlayerUpdateNetMsgSendCount = 0;
	public static int PlayerUpdateNetMsgReceiveCount = 0;

	int uid;
	WorldPosition wp;
	Quaternion q;
	Vector3 velocity;
	eMovementStyle lower;
	eMovementStyle upper;
	TDLPlayer.ePlayerState state;

	public PlayerUpdateNetMsg() : base(eNetMsgId.eNetMsgId_PlayerUpdateNetMsg, true, true)
	{
	}

	public PlayerUpdateNetMsg(TDLPlayer p) : base(eNetMsgId.eNetMsgId_PlayerUpdateNetMsg, true, true)
	{
		uid = p.uid;
		wp = new WorldPosition(p.wp);
		q = p.rot;
		velocity = p.getVelocity();
		lower = p.lowerMovementStyle;
		upper = p.upperMovementStyle;
		state = p.PState;
	}

	public override void prepPacket()
	{
		PlayerUpdateNetMsgSendCount++;
		base.prepPacket();
		writeInt32(uid);
		writeWP(wp);
		writeQuat(q);
		writeVector3(velocity);
		writeByte((byte)lower);
		writeByte((byte)upper);
		writeByte((byte)state);
	}

	public override void takePacket()
	{
		PlayerUpdateNetMsgReceiveCount++;
		uid = readInt32();
		wp = readWP();
		q = readQuat();
		velocity = readVector3();
		lower = (eMovementStyle)readByte();
		upper = (eMovementStyle)readByte();
		state = (TDLPlayer.ePlayerState)readByte();

		TDLPlayer p = WorldObject.findWorldObjectByUid(uid) as TDLPlayer;
		// A client that does not know the player yet makes it, as ZombieUpdateNetMsg does for
		// zombies; the server only knows players that logged in. A client reaches other players
		// only through the server, so the sender (the server) is its network player.
		if (p == null && !Network.isServer && !LocalPlayerManager.NoPlayer && Scenario.Singleton.findScenarioBlock(wp) != null)
		{
			p = new TDLPlayer(info.sender, "player", uid, wp, q, "unknown");
			p.ensureInScenarioBlock();
			LocalPlayerManager.p.informPartAdded(p);
		}
		if (p != null && !p.isLocalPlayer)
		{
			p.lowerMovementStyle = lower;
			p.upperMovementStyle = upper;
			p.setState(state);	// only the owner runs its state; zombies ask it (attackable)
			p.updateFromNet(ref wp, ref q, ref velocity, info);
		}

		relayServerToClientsIf("PlayerUpdateNetMsg");
	}
}
