using UnityEngine;

/// <summary>
/// A window or blind broke at a world position. Receivers find the piece among the buildings'
/// avatars and break it locally (doDestroy); the server relays to the other clients.
/// </summary>
public class WindowBreakNetMsg : NetMsg
{
	WorldPosition wp;
	eWindowBreakType t;

	public WindowBreakNetMsg() : base(eNetMsgId.eNetMsgId_WindowBreakNetMsg, true, true)
	{
	}

	public WindowBreakNetMsg(WorldPosition wp, eWindowBreakType t) : base(eNetMsgId.eNetMsgId_WindowBreakNetMsg, true, true)
	{
		this.wp = new WorldPosition(wp);
		this.t = t;
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeWP(wp);
		writeByte((byte)t);
	}

	public override void takePacket()
	{
		wp = readWP();
		t = (eWindowBreakType)readByte();

		foreach (WorldObject wo in WorldObject.all.Values)
		{
			Building b = wo as Building;
			if (b == null || !b.avatar)
				continue;
			GameObject piece = (t == eWindowBreakType.eWindowBreakType_Blind) ? b.findWindowBlindAt(wp) : b.findWindowAt(wp);
			if (piece)
			{
				ReplaceableCollisionHandler rch = piece.GetComponent<ReplaceableCollisionHandler>();
				if (rch != null)
				{
					rch.doDestroy();
				}
				break;
			}
		}
		relayServerToClientsIf("WindowBreakNetMsg");
	}
}
