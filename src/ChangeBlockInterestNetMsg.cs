/*
 * Tells a remote client that a scenario block's interest level has changed, so the client frees
 * that block's data. The server builds the message from the block's indices and the new level. The
 * client reads them back in write order, looks up the block, and cleans up according to the level.
 */
using UnityEngine;

public class ChangeBlockInterestNetMsg : NetMsg {
	int sbXIdx;
	int sbZIdx;
	eScenarioBlockInterestLevel lvl;

	public ChangeBlockInterestNetMsg() : base(eNetMsgId.eNetMsgId_ChangeBlockInterestNetMsg, false, true)
	{
	}

	public ChangeBlockInterestNetMsg(int sbXIdx, int sbZIdx, eScenarioBlockInterestLevel lvl) : base(eNetMsgId.eNetMsgId_ChangeBlockInterestNetMsg, false, true)
	{
		this.sbXIdx = sbXIdx;
		this.sbZIdx = sbZIdx;
		this.lvl = lvl;
	}

	public static void tellClientAboutLevelChangeIf(ScenarioBlock sb, TDLPlayer p, eScenarioBlockInterestLevel lvl)
	{
		// Only the server sends this, and never to the local player.
		if(!Network.isServer || p.isLocalPlayer)
			return;
		ChangeBlockInterestNetMsg msg = new ChangeBlockInterestNetMsg(sb.m_x, sb.m_z, lvl);
		TheDeadLinger.sendRPC(p, msg, "ChangeBlockInterestNetMsg");
	}

	public override void prepPacket()
	{
		base.prepPacket ();
		// Indices are narrowed to short, so only values in the short range survive the round trip.
		writeShort((short)sbXIdx);
		writeShort((short)sbZIdx);
		writeByte((byte)lvl);
	}
	
	public override void takePacket()
	{
		sbXIdx = readShort();
		sbZIdx = readShort();
		lvl = (eScenarioBlockInterestLevel)readByte();
		ScenarioBlock sb = Scenario.Singleton.findScenarioBlock(sbXIdx, sbZIdx);
		// A block the client does not hold is ignored.
		if(sb == null)
			return;
		switch(lvl)
		{
		case eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_None:
			// None frees the block's memory and also removes the block from the table.
			sb.cleanupMemory();
			Scenario.Singleton.blocks.Remove(sb.XZkey());
			break;
		case eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Token:
			sb.cleanUpFar();
			break;
		case eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Far:
			sb.cleanUpNear();
			break;
		case eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Near:
			//nothing left to clean
			break;
		}
	}
}
