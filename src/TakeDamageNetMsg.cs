using UnityEngine;

/// <summary>
/// Damage dealt on one peer to an object or player another peer owns. The receiver applies it with
/// fromNetwork set, so it is not sent again; the server relays it to the other clients, so the
/// owner gets it wherever it is.
/// </summary>
public class TakeDamageNetMsg : NetMsg
{
	int attackerUid;
	int victimUid;
	float damage;
	float knockBackMeters;
	eDamageType t;

	public TakeDamageNetMsg() : base(eNetMsgId.eNetMsgId_TakeDamageNetMsg, true, true)
	{
	}

	public TakeDamageNetMsg(int attackerUid, int victimUid, float damage, float knockBackMeters, eDamageType t) : base(eNetMsgId.eNetMsgId_TakeDamageNetMsg, true, true)
	{
		this.attackerUid = attackerUid;
		this.victimUid = victimUid;
		this.damage = damage;
		this.knockBackMeters = knockBackMeters;
		this.t = t;
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeInt32(attackerUid);
		writeInt32(victimUid);
		writeFloat(damage);
		writeFloat(knockBackMeters);
		writeByte((byte)t);
	}

	public override void takePacket()
	{
		attackerUid = readInt32();
		victimUid = readInt32();
		damage = readFloat();
		knockBackMeters = readFloat();
		t = (eDamageType)readByte();

		WorldObject victim = WorldObject.findWorldObjectByUid(victimUid);
		if (victim != null)
		{
			WorldObject attacker = WorldObject.findWorldObjectByUid(attackerUid);
			// An attacker this peer does not know pushes from the victim's own position, so no
			// knockback.
			if (attacker == null)
				attacker = victim;
			victim.takeDamage(damage, knockBackMeters, t, attacker, true);
		}
		relayServerToClientsIf("TakeDamageNetMsg");
	}
}
