using UnityEngine;

/// <summary>
/// A player took ownership of an object (e.g. by carrying it). Receivers record the new owner; the
/// server relays to the other clients.
/// </summary>
public class OwnershipNetMsg : NetMsg
{
	int uid;
	int ownerPlayer;

	public OwnershipNetMsg() : base(eNetMsgId.eNetMsgId_OwnershipNetMsg, true, true)
	{
	}

	public OwnershipNetMsg(int uid, int ownerPlayer) : base(eNetMsgId.eNetMsgId_OwnershipNetMsg, true, true)
	{
		this.uid = uid;
		this.ownerPlayer = ownerPlayer;
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeInt32(uid);
		writeInt32(ownerPlayer);
	}

	public override void takePacket()
	{
		uid = readInt32();
		ownerPlayer = readInt32();
		WorldObject wo = WorldObject.findWorldObjectByUid(uid);
		if (wo != null)
		{
			wo.ownerPlayer = ownerPlayer;
		}
		relayServerToClientsIf("OwnershipNetMsg");
	}
}
