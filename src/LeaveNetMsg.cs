using UnityEngine;

/// <summary>
/// Server to the remaining clients: a player left, so its world object is removed there too.
/// </summary>
public class LeaveNetMsg : NetMsg
{
	int uid;

	public LeaveNetMsg() : base(eNetMsgId.eNetMsgId_LeaveNetMsg, false, true)
	{
	}

	public LeaveNetMsg(TDLPlayer p) : base(eNetMsgId.eNetMsgId_LeaveNetMsg, false, true)
	{
		uid = p.uid;
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeInt32(uid);
	}

	public override void takePacket()
	{
		uid = readInt32();
		TDLPlayer p = WorldObject.findWorldObjectByUid(uid) as TDLPlayer;
		// The local player is never removed by another peer's message.
		if (p != null && !p.isLocalPlayer)
		{
			WorldObject.removeFromWorld(p);
		}
	}
}
