using UnityEngine;

/// <summary>
/// A moveable was nailed, fence-posted or freed. Carries where it was fixed (from its avatar when it
/// has one) and the nail flag; receivers apply them through updateNailedFromNet and the server
/// relays to the other clients.
/// </summary>
public class NailInPlaceNetMsg : NetMsg
{
	int uid;
	WorldPosition wp;
	Quaternion q;
	bool isNailed;

	public NailInPlaceNetMsg() : base(eNetMsgId.eNetMsgId_NailInPlaceNetMsg, true, true)
	{
	}

	public NailInPlaceNetMsg(Moveable m) : base(eNetMsgId.eNetMsgId_NailInPlaceNetMsg, true, true)
	{
		uid = m.uid;
		if (m.avatar)
		{
			wp = WorldPosition.clientToWorld(m.avatar.transform.position);
			q = m.avatar.transform.rotation;
		}
		else
		{
			wp = new WorldPosition(m.wp);
			q = m.rot;
		}
		isNailed = m.isNailed;
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeInt32(uid);
		writeWP(wp);
		writeQuat(q);
		writeBool(isNailed);
	}

	public override void takePacket()
	{
		uid = readInt32();
		wp = readWP();
		q = readQuat();
		isNailed = readBool();
		WorldObject wo = WorldObject.findWorldObjectByUid(uid);
		if (wo != null)
		{
			wo.updateNailedFromNet(ref wp, ref q, isNailed);
		}
		relayServerToClientsIf("NailInPlaceNetMsg");
	}
}
