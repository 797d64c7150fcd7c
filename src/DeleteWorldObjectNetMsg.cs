using UnityEngine;

/// <summary>
/// A client asks the server to remove a world object (it went into the client's inventory). The
/// server removes it and tells every client, the asking one included, to remove it too.
/// </summary>
public class DeleteWorldObjectNetMsg : NetMsg
{
	int uid;

	public DeleteWorldObjectNetMsg() : base(eNetMsgId.eNetMsgId_DeleteWorldObjectNetMsg, true, true)
	{
	}

	public DeleteWorldObjectNetMsg(int uid) : base(eNetMsgId.eNetMsgId_DeleteWorldObjectNetMsg, true, true)
	{
		this.uid = uid;
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeInt32(uid);
	}

	public override void takePacket()
	{
		uid = readInt32();
		WorldObject.removeFromWorld(uid);
		if (Network.isServer)
		{
			idx = 0;
			TheDeadLinger.sendRPC(RPCMode.Others, this, "DeleteWorldObjectNetMsg (relay)");
		}
	}
}
