using UnityEngine;

/// <summary>
/// Server to the client that logged in: the world seed, the uid and spawn position of its player.
/// The client takes the seed before it builds its blocks, then makes its local player, as host and
/// solo play do in LoadingScreen.
/// </summary>
public class LoginAckNetMsg : NetMsg
{
	string seedString;
	int uid;
	WorldPosition wp;

	public LoginAckNetMsg() : base(eNetMsgId.eNetMsgId_LoginAckNetMsg, false, true)
	{
	}

	public LoginAckNetMsg(int uid, WorldPosition wp) : base(eNetMsgId.eNetMsgId_LoginAckNetMsg, false, true)
	{
		seedString = Scenario.Singleton.seedString;
		this.uid = uid;
		this.wp = new WorldPosition(wp);
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeSmallString(seedString);
		writeInt32(uid);
		writeWP(wp);
	}

	public override void takePacket()
	{
		seedString = readSmallString();
		uid = readInt32();
		wp = readWP();

		DebugConsole.Log("Login accepted, player uid " + uid);
		Scenario.Singleton.setSeedString(seedString);
		TDLPlayer.createLocalPlayer(Network.player, LocalPlayerManager.p.steamUid, uid, wp);
		TDLPlayer.ensureMinimalInventory(LocalPlayerManager.p.inventory);
		TheDeadLinger.tdl.CheckLocalPlayerPositionAgainstGraphicsOrigin();
	}
}
