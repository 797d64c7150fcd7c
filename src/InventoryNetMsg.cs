using System.Xml;
using UnityEngine;

/// <summary>
/// A player's inventory as its XML document. A client sends its own to the server whenever it
/// changes, and the server keeps it in that Steam user's inventory file; at login the server sends
/// the kept inventory back and the client adopts it.
/// </summary>
public class InventoryNetMsg : NetMsg
{
	string xml;

	public InventoryNetMsg() : base(eNetMsgId.eNetMsgId_InventoryNetMsg, true, true)
	{
	}

	public InventoryNetMsg(PlayerInventory inv) : base(eNetMsgId.eNetMsgId_InventoryNetMsg, true, true)
	{
		XmlDocument doc = new XmlDocument();
		inv.dumpToDoc(doc);
		xml = doc.OuterXml;
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeString(xml);
	}

	public override void takePacket()
	{
		xml = readString();
		if (Network.isServer)
		{
			if (!TheDeadLinger.tdl.playersByNetworkGuid.ContainsKey(info.sender.guid))
			{
				DebugConsole.LogWarning("InventoryNetMsg from a peer that has not logged in: " + info.sender.guid);
				return;
			}
			PlayerInventory inv = new PlayerInventory(xml);
			inv.SteamGamerUid = TheDeadLinger.tdl.playersByNetworkGuid[info.sender.guid].SteamGamerUid;
			inv.dumpToDisk();
		}
		else
		{
			PlayerInventory inv = new PlayerInventory(xml);
			inv.SteamGamerUid = LocalPlayerManager.p.steamUid;
			LocalPlayerManager.p.inventory = inv;
		}
	}
}
