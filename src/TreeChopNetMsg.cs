using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A terrain tree was chopped down on another peer. The receiver finds the tree record by its
/// truid and cuts it down the same way the chopper did; the server relays to the other clients.
/// </summary>
public class TreeChopNetMsg : NetMsg
{
	int truid;

	public TreeChopNetMsg() : base(eNetMsgId.eNetMsgId_TreeChopNetMsg, true, true)
	{
	}

	public TreeChopNetMsg(int truid) : base(eNetMsgId.eNetMsgId_TreeChopNetMsg, true, true)
	{
		this.truid = truid;
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeInt32(truid);
	}

	public override void takePacket()
	{
		truid = readInt32();
		cutDown(truid);
		relayServerToClientsIf("TreeChopNetMsg");
	}

	static void cutDown(int truid)
	{
		foreach (ScenarioBlock sb in Scenario.Singleton.blocks.Values)
		{
			if (sb.treeList == null)
				continue;
			foreach (List<TreeRec> list in sb.treeList)
			{
				if (list == null)
					continue;
				foreach (TreeRec rec in list)
				{
					if (rec.truid == truid)
					{
						rec.damage = 0;
						sb.CutDownTreeRec(rec);
						return;
					}
				}
			}
		}
	}
}
