using UnityEngine;

/// <summary>
/// A door of a building swings to a target hinge angle. Receivers apply it through
/// Building.updateDoorFromPacket; the server relays to the other clients.
/// </summary>
public class DoorUpdateNetMsg : NetMsg
{
	int buildingUid;
	int doorIdx;
	float targetHingeAngle;
	bool forceHingeAngle;

	public DoorUpdateNetMsg() : base(eNetMsgId.eNetMsgId_DoorUpdateNetMsg, true, true)
	{
	}

	public DoorUpdateNetMsg(int buildingUid, int doorIdx, float targetHingeAngle, bool forceHingeAngle) : base(eNetMsgId.eNetMsgId_DoorUpdateNetMsg, true, true)
	{
		this.buildingUid = buildingUid;
		this.doorIdx = doorIdx;
		this.targetHingeAngle = targetHingeAngle;
		this.forceHingeAngle = forceHingeAngle;
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeInt32(buildingUid);
		writeShort((short)doorIdx);
		writeFloat(targetHingeAngle);
		writeBool(forceHingeAngle);
	}

	public override void takePacket()
	{
		buildingUid = readInt32();
		doorIdx = readShort();
		targetHingeAngle = readFloat();
		forceHingeAngle = readBool();
		Building.updateDoorFromPacket(buildingUid, doorIdx, targetHingeAngle, forceHingeAngle);
		relayServerToClientsIf("DoorUpdateNetMsg");
	}
}
