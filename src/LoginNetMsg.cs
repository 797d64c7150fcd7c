using UnityEngine;

/// <summary>
/// Client to server when joining. The server makes the TDLPlayer of the sender, which starts its
/// world streaming (TheDeadLinger.Update runs every player's spiral on the server), sends back the
/// inventory it keeps for that Steam user, then a LoginAckNetMsg with the player's uid and spawn
/// position.
/// </summary>
public class LoginNetMsg : NetMsg
{
	ulong steamUid;
	string gamerTag;

	public LoginNetMsg() : base(eNetMsgId.eNetMsgId_LoginNetMsg, true, false)
	{
	}

	public LoginNetMsg(ulong steamUid, string gamerTag) : base(eNetMsgId.eNetMsgId_LoginNetMsg, true, false)
	{
		this.steamUid = steamUid;
		this.gamerTag = gamerTag;
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeUInt64(steamUid);
		writeSmallString(gamerTag);
	}

	public override void takePacket()
	{
		steamUid = readUInt64();
		gamerTag = readSmallString();

		NetworkPlayer sender = info.sender;
		DebugConsole.Log("Login from " + gamerTag + " (" + steamUid + ") guid " + sender.guid);

		TDLPlayer p;
		if (TheDeadLinger.tdl.playersByNetworkGuid.ContainsKey(sender.guid))
		{
			// A repeated login gets the player it already has.
			p = TheDeadLinger.tdl.playersByNetworkGuid[sender.guid];
		}
		else
		{
			WorldPosition wp = Scenario.Singleton.pickSemiRandomPlayerWorldPosition(steamUid, Scenario.eSpawnPositionStyle.eSpawnPositionStyle_EnteringWorld);
			p = new TDLPlayer(sender, "player", WorldObject.getNextUid(), wp, Quaternion.identity, gamerTag);
			p.SteamGamerUid = steamUid;
			TheDeadLinger.tdl.playersByNetworkGuid[sender.guid] = p;

			p.ensureInScenarioBlock();
			p.ownerBlock.addTokenInterest(p);
			if (!LocalPlayerManager.NoPlayer)
			{
				LocalPlayerManager.p.informPartAdded(p);
			}
		}

		PlayerInventory inv = new PlayerInventory(steamUid);
		TheDeadLinger.sendRPC(sender, new InventoryNetMsg(inv), "InventoryNetMsg (login)");
		TheDeadLinger.sendRPC(sender, new LoginAckNetMsg(p.uid, p.wp), "LoginAckNetMsg");
	}
}
