using UnityEngine;

/// <summary>
/// Server to the client that logged in: the uid and spawn position of its player. The client makes
/// its local player from them, as host and solo play do in LoadingScreen.
/// </summary>
public class LoginAckNetMsg : NetMsg
{
	int uid;
	WorldPosition wp;

	public LoginAckNetMsg() : base(eNetMsgId.eNetMsgId_LoginAckNetMsg, false, true)
	{
	}

	public LoginAckNetMsg(int uid, WorldPosition wp) : base(eNetMsgId.eNetMsgId_LoginAckNetMsg, false, true)
	{
		this.uid = uid;
		this.wp = new WorldPosition(wp);
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeInt32(uid);
		writeWP(wp);
	}

	public override void takePacket()
	{
		uid = readInt32();
		wp = readWP();

		DebugConsole.Log("Login accepted, player uid " + uid);
		TDLPlayer.createLocalPlayer(Network.player, LocalPlayerManager.p.steamUid, uid, wp);
		TDLPlayer.ensureMinimalInventory(LocalPlayerManager.p.inventory);
		TheDeadLinger.tdl.CheckLocalPlayerPositionAgainstGraphicsOrigin();
	}
}
