/*
 * Builds a hierarchy of world objects. Hittable adds hit points and damage handling to
 * WorldObject, Moveable adds ownership, nailing and rigidbody knockback, and Persona adds ray
 * queries and periodic building and floor detection. Damage enters through takeDamage, which
 * forwards it over the network unless it came from there; only the local owner then subtracts hit
 * points and may call startDie, which can shatter the object into spawned replacements. Each
 * level's store/load and net create methods call the base first and then append their own fields,
 * so the stream order is base fields, hitPoints, then isNailed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Hittable : WorldObject
{
	/// <summary>
	/// Starts at 100 but is overwritten from the entity template by the parameterised constructors
	/// and by resetHitPoints.
	/// </summary>
	public float hitPoints = 100.0f;  // for client side hits, not always in sync with the server

	/// <summary>
	/// Set from Time.time on every hit that actually subtracts hit points; hits skipped by
	/// invincibility, god mode or non-ownership leave it unchanged.
	/// </summary>
	public float timeOfLastHit;

	/// <summary>
	/// When true, takeDamage skips the subtraction but still applies knockback, the same as an
	/// invincible entity.
	/// </summary>
	public bool godMode;

	public Hittable()
	{
		this.hitPoints = 100.0f;

	}

	public Hittable(int uid, string entityName, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp)
		: base(uid, entityName, wp, rot, grp)
	{
		// Copies the template's starting hit points, so each instance starts at the value its
		// entity type defines rather than the 100 default.
		this.hitPoints = this.entity.hitPoints;

	}

	public Hittable(int uid, UInt16 entityVocabularyId, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp)
		: base(uid, entityVocabularyId, wp, rot, grp)
	{
		this.hitPoints = this.entity.hitPoints;

	}


	~Hittable()
	{
	}

	public void resetHitPoints()
	{ 
		// Restores full health from the entity template, undoing any damage counted locally.
		this.hitPoints = this.entity.hitPoints;
	}


	public override void takeDamage(float d, float knockBackMeters, eDamageType t, WorldObject attacker, bool fromNetwork)
	{
		// Only locally originated damage is forwarded; damage that arrived from the network is
		// applied without re-sending, which keeps a hit from bouncing between peers. Forwarding
		// reads attacker.uid, so attacker must be non-null whenever a network session is active.
		if (!fromNetwork)
		{
			if (Network.isClient || Network.isServer)
			{
				// The server broadcasts to all other peers, while a client sends only to the
				// server; with no session the hit stays purely local.
				if (Network.isServer)
				{
					TakeDamageNetMsg msg = new TakeDamageNetMsg(attacker.uid, this.uid, d, knockBackMeters, t);
					TheDeadLinger.sendRPC(RPCMode.Others, msg, "TakeDamageNetMsg");
				}
				else
				{
					TakeDamageNetMsg msg = new TakeDamageNetMsg(attacker.uid, this.uid, d, knockBackMeters, t);
					TheDeadLinger.sendRPC(RPCMode.Server, msg, "TakeDamageNetMsg");
				}
			} 
		}

		// Peers that do not own the object only show the physical push; hit points are counted by
		// the owner alone, which is why the local value can drift from the server.
		if (!this.isLocalOwnership)
		{
			this.takeKnockback(knockBackMeters, t, attacker);
			return;
		}


		// Hit points at or below zero mean the object is already dying, so further damage is
		// ignored.
		if (this.hitPoints <= 0.0f)
			return;

		// Invincible entities and god mode both fall through to the knockback below without losing
		// hit points.
		if (!this.entity.invincible)
		{
			if (!godMode)
			{
				DebugConsole.Log("Hittable took damage: " + d);
				hitPoints -= d;

				// Records the hit time only when damage was really subtracted.
				timeOfLastHit = Time.time;

				// Example: 30 hit points and a hit of 45 leave -15, which starts the death; any
				// later hit returns early at the zero check above.
				if (hitPoints <= 0.0f)
				{
					startDie(t, attacker);
					// Trees take a separate path: a falling tree is placed in their scenario block
					// if one is found, a sound plays, and the object is removed at once, returning
					// before knockback is applied to an object that no longer exists.
					if (entity.isTree)
					{
						ScenarioBlock scenarioBlock = Scenario.Singleton.findScenarioBlock(wp); 
						if (scenarioBlock != null) // this can happen on client only
						{
							scenarioBlock.placeTreeFallingDown(entity.entityName, wp); // sheesh!  the tree tops on the ground are still facing upwards
						}
						SfxScripts.PlaySfx("tree_fall_large");
						WorldObject.removeFromWorld(this);
						return;
					}
				}

			}
		}
		this.takeKnockback(knockBackMeters, t, attacker);
	}

	/// <summary>
	/// Default death handling only shatters entities whose template names something to shatter
	/// into; others are left for overrides to handle.
	/// </summary>
	public virtual void startDie(eDamageType t, WorldObject attacker)
	{


		if (entity.shatterToName != null)
		{
			Shatter(attacker);

		}


	}

	/// <summary>
	/// Replaces this object with one or more objects named by the entity's shatter entry and then
	/// removes this object from the world by uid.
	/// </summary>
	public void Shatter(WorldObject attacker)
	{

		// Pieces spawned in the multi-piece branch start this far above the object's position,
		// plus a random planar spread.
		Vector3 offset = new Vector3(0, 1.8f, 0);

		// With a count of 2 or more, that many pieces are spawned at scattered positions and
		// random planar rotations; with a count of 1 or less, one piece takes the exact position
		// and rotation of this object.
		if (entity.shatterToCount > 1)
		{
			// create things from shatterChain, but don't bother to animate
			for (int i = 0; i < entity.shatterToCount; i++)
			{
				WorldPosition newWp = wp + offset + RandomGenerator.Singleton.planarPosition(1.0f); 
				Quaternion newRot = RandomGenerator.Singleton.randomPlanarRotation(); 
				string resolvedName = CategoryReader.resolveName(entity.shatterToName);
				// A resolved name of "none" ends the chain, so nothing is spawned for that piece,
				// yet the object is still removed below.
				if (resolvedName != "none") // chain tail
				{
					UInt16 vocabId = Vocabulary.findWord(resolvedName);
					WorldObject n = WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), vocabId, newWp, newRot, grp);
					// Each piece goes into the block that contains its own scattered position, and
					// that block is created if it does not exist yet.
					ScenarioBlock scenarioBlock = Scenario.Singleton.findOrCreateScenarioBlock(newWp);
					scenarioBlock.addWorldObject(n); // could find the closest scenario block (but it could also be a few feet into another block)

				}
			}
		}
		else
		{
			string resolvedName = CategoryReader.resolveName(entity.shatterToName);
			if (resolvedName != "none") // chain tail
			{
				UInt16 vocabId = Vocabulary.findWord(resolvedName);
				WorldObject n = WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), vocabId, wp, rot, grp);

				ScenarioBlock scenarioBlock = Scenario.Singleton.findOrCreateScenarioBlock(wp);
				scenarioBlock.addWorldObject(n); // could find the closest scenario block (but it could also be a few feet into another block)

			}
		}


		// Removal happens after every piece has been created, so the pieces can still read this
		// object's wp, rot and grp while they are built.
		WorldObject.removeFromWorld(uid); // updated client-side loop when removing an object, so this should work fine

	}




	/// <summary>
	/// Appends hitPoints after the base fields; load must read in the same order.
	/// </summary>
	public override void store(TDLBinaryWriter bw) 
	{
		base.store(bw);
		bw.writeFloat(hitPoints);
	}


	public override void load(TDLBinaryReader br)
	{
		base.load(br);
		hitPoints = br.readFloat();
	}


	public override void writeNetCreateData(NetMsg m)
	{
		base.writeNetCreateData(m);
		m.writeFloat(hitPoints);
	}


	/// <summary>
	/// When noSet is true the float is still read and thrown away, so fields read after it by
	/// derived classes stay at the right offsets.
	/// </summary>
	public override void readNetCreateData(NetMsg m, bool noSet)
	{
		base.readNetCreateData(m, noSet);
		if (!noSet)
		{
			hitPoints = m.readFloat();
		}
		else
		{
			m.readFloat(); // consume, so the stream stays aligned
		}
	}


}

////////////////////////////////////////



public class NetPositionData
{
	public eLerpStyle lerpStyle;
	public double timestamp;
	public WorldPosition wp;
	public Quaternion rot = Quaternion.identity;
	public Vector3 velocity = Vector3.zero;
	public Vector3 rotationalVelocity = Vector3.zero;
	/// <summary>
	/// Flag for taking the object out of the shared lerping dictionary kept by Moveable.
	/// </summary>
	public bool needsRemovalFromLerpingList;
	
	public NetPositionData()
	{

	}

}



public class Moveable : Hittable
{
	/// <summary>
	/// The name suggests a squared distance, which avoids a square root when comparing distances;
	/// nothing in this code assigns it.
	/// </summary>
	public double distanceSquaredFromControllingPlayer;
	public float updateTimer = 0.0f;
	public bool isNailed = false;
	/// <summary>
	/// Static, so one dictionary is shared by every Moveable instance.
	/// </summary>
	public static Dictionary<int, Moveable> lerpingWorldObjects = new Dictionary<int, Moveable>(); // static class data
	public NetPositionData lastNetPositionFix; 

	public Moveable()
	{
		// Owner 0 means no player owns the object until takeLocalOwnership assigns the local
		// player's uid.
		this.ownerPlayer = 0;

	}

	public Moveable(int uid, string entityName, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp)
		: base(uid, entityName, wp, rot, grp)
	{
		this.ownerPlayer = 0;

	}

	public Moveable(int uid, UInt16 entityVocabularyId, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp)
		: base(uid, entityVocabularyId, wp, rot, grp)
	{
		this.ownerPlayer = 0;

	}

	public override string ToString()
	{
		return "MWO:" + uid + ":" + entity.entityName + ":" + ownerPlayer;
	}


	~Moveable()
	{
	}

	/// <summary>
	/// Claims the object for the local player and tells the network; the early return means repeat
	/// calls send nothing. The server broadcasts to others, while a client asks the server to
	/// relay.
	/// </summary>
	public void takeLocalOwnership()
	{
		if (this.ownerPlayer == LocalPlayerManager.p.tdlPlayer.uid) // already set
			return;
		this.ownerPlayer = LocalPlayerManager.p.tdlPlayer.uid;
		if (Network.isServer)
		{
			OwnershipNetMsg msg = new OwnershipNetMsg(this.uid, this.ownerPlayer);
			TheDeadLinger.sendRPC(RPCMode.Others, msg, "OwnershipNetMsg(take) s");
		}
		else if (Network.isClient)
		{
			OwnershipNetMsg msg = new OwnershipNetMsg(this.uid, this.ownerPlayer);
			TheDeadLinger.sendRPC(RPCMode.Server, msg, "OwnershipNetMsg(take) c");
		}
	}


	/// <summary>
	/// Base version never interpolates and reports false; subclasses replace it.
	/// </summary>
	public virtual bool lerpFromNetDataIf()
	{
		return false;  // ment to be overridden
	}




	/// <summary>
	/// Falls back to zero when there is no avatar or no Rigidbody, so callers always get a vector
	/// rather than an error.
	/// </summary>
	public virtual Vector3 getVelocity() // ments to be overridden
	{
		if (avatar == null)
			return Vector3.zero;
		Rigidbody rigid = avatar.GetComponent<Rigidbody>();
		if (rigid == null)
			return Vector3.zero;
		return rigid.velocity;
	}

	/// <summary>
	/// Same fallbacks as getVelocity, returning the magnitude of the rigidbody velocity, or 0 when
	/// it cannot be read.
	/// </summary>
	public virtual float getSpeed() // ments to be overridden
	{
		if (avatar == null)
			return 0.0f;
		Rigidbody rigid = avatar.GetComponent<Rigidbody>();
		if (rigid == null)
			return 0.0f;
		return rigid.velocity.magnitude;
	}


	public override void store(TDLBinaryWriter bw)
	{
		base.store(bw);
		// isNailed follows the hitPoints written by Hittable.store.
		bw.writeBool(isNailed);
	}

	public override void load(TDLBinaryReader br)
	{
		base.load(br);
		isNailed = br.readBool();
	}


	public override void writeNetCreateData(NetMsg m)
	{
		base.writeNetCreateData(m);
		m.writeBool(isNailed);
	}


	public override void readNetCreateData(NetMsg m, bool noSet)
	{
		base.readNetCreateData(m, noSet);
		if (!noSet)
		{
			isNailed = m.readBool();
		}
		else
		{
			// Reads and discards the flag so the message cursor stays aligned when values are not
			// applied.
			m.readBool(); // consume, so the stream stays aligned
		}
	}


	// effects

	public void nail()
	{
		// move to server side if we start simulating damage on server
		if (avatar)
			avatar.rigidbody.isKinematic = true;
		// The avatar, if any, was made kinematic just above, so physics no longer moves it while
		// it stays nailed.
		isNailed = true;
		SfxScripts.PlaySfx("hammer_nail");
		// Marks the object as changed before the network message is built from it.
		touchChanged();

		// notify other clients, because this will set weird transforms
		if (Network.isServer)
		{
			// The message is built from this object, so it carries the nailed flag and current
			// transform that updateNailedFromNet later applies on the receiver.
			NailInPlaceNetMsg msg = new NailInPlaceNetMsg(this);
			TheDeadLinger.sendRPC(RPCMode.Others, msg, "NailInPlaceNetMsg(1)");
		}
		else if (Network.isClient)
		{
			NailInPlaceNetMsg msg = new NailInPlaceNetMsg(this);
			TheDeadLinger.sendRPC(RPCMode.Server, msg, "NailInPlaceNetMsg(2)");
		}
	}

	/// <summary>
	/// Receiver side of the nail messages: sets position, rotation and flag without playing a sound
	/// or re-sending, so no message loop forms.
	/// </summary>
	public override void updateNailedFromNet(ref WorldPosition w, ref Quaternion q, bool nailedFlag) // override for nail/fencepost things
	{
		wp = new WorldPosition(w);
		rot = q;
		// The rotation changed, so any cached inverse rotation must be rebuilt before it is used
		// again.
		rotInverseIsValid = false;
		isNailed = nailedFlag;

		if (avatar)
		{
			// A nailed object becomes kinematic and an unnailed one gets physics back, and the
			// avatar is snapped to the received transform.
			avatar.rigidbody.isKinematic = isNailed;
			avatar.transform.position = wp.toClient();
			avatar.transform.rotation = q;
		}
		touchChanged();
	}



	// put in something indicating the handle is free
	public void fencepost()
	{
		// move to server side if we start simulating damage on server
		avatar.rigidbody.isKinematic = true;
		// Unlike nail, a fencepost is forced upright to the identity rotation before the state is
		// sent.
		avatar.transform.rotation = Quaternion.identity;
		isNailed = true;
		SfxScripts.PlaySfx("pound_post");
		touchChanged();

		// notify other clients, because this will set weird transforms
		if (Network.isServer)
		{
			NailInPlaceNetMsg msg = new NailInPlaceNetMsg(this);
			TheDeadLinger.sendRPC(RPCMode.Others, msg, "NailInPlaceNetMsg (post)");
		}
		else if (Network.isClient)
		{
			NailInPlaceNetMsg msg = new NailInPlaceNetMsg(this);
			TheDeadLinger.sendRPC(RPCMode.Server, msg, "NailInPlaceNetMsg (post)");
		}
	}







	/// <summary>
	/// Reverses nail: physics is restored, the flag is cleared, a sound plays and peers are told,
	/// using the same message type as nail.
	/// </summary>
	public void unnail()
	{
		// move to server side if we start simulating damage on server
		avatar.rigidbody.isKinematic = false;
		isNailed = false;
		SfxScripts.PlaySfx("unnail");
		touchChanged();

		// notify other clients, because this will set weird transforms
		if (Network.isServer)
		{
			NailInPlaceNetMsg msg = new NailInPlaceNetMsg(this);
			TheDeadLinger.sendRPC(RPCMode.Others, msg, "NailInPlaceNetMsg (unnail)");
		}
		else if (Network.isClient)
		{
			NailInPlaceNetMsg msg = new NailInPlaceNetMsg(this);
			TheDeadLinger.sendRPC(RPCMode.Server, msg, "NailInPlaceNetMsg (unnail)");
		}
	}

	/// <summary>
	/// Same as unnail but without a sound; the message type is shared, so receivers tell the cases
	/// apart only by the flag and transform.
	/// </summary>
	public void unfencepost()
	{
		// move to server side if we start simulating damage on server
		avatar.rigidbody.isKinematic = false;
		isNailed = false;
		touchChanged();

		// notify other clients, because this will set weird transforms
		if (Network.isServer)
		{
			NailInPlaceNetMsg msg = new NailInPlaceNetMsg(this);
			TheDeadLinger.sendRPC(RPCMode.Others, msg, "NailInPlaceNetMsg (unpost)");
		}
		else if (Network.isClient)
		{
			NailInPlaceNetMsg msg = new NailInPlaceNetMsg(this);
			TheDeadLinger.sendRPC(RPCMode.Server, msg, "NailInPlaceNetMsg (unpost)");
		}
	}






	/// <summary>
	/// These three properties forward straight to the entity template, so every instance of a type
	/// answers the same way.
	/// </summary>
	public bool canGoInInventory
	{
		get { return this.entity.canGoInInventory; }
	}


	public bool canBeCarried
	{
		get { return this.entity.canBeCarried; }
	}

	public bool canBeDragged
	{
		get { return this.entity.canBeDragged; }
	}

	/// <summary>
	/// Sweeps the avatar's rigidbody along sweepDir; a hit within distance on anything other than
	/// terrain means the object can be nailed to it.
	/// </summary>
	public bool isInPositionToBeNailed(Vector3 sweepDir, float distance)
	{

		if (!avatar)
			return false;
		RaycastHit hit;  // not really needed
		hit = new RaycastHit();
		// SweepTest returns the first obstacle hit, so only the nearest surface decides the
		// result.
		bool b = avatar.rigidbody.SweepTest(sweepDir, out hit, distance);
		if (b && !(hit.collider is TerrainCollider))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Mirror of isInPositionToBeNailed: a sweep that hits terrain means the object can be driven
	/// in as a post.
	/// </summary>
	public bool isInPositionToBeFenceposted(Vector3 sweepDir, float distance)
	{

		if (!avatar)
			return false;
		RaycastHit hit;  // not really needed
		hit = new RaycastHit();
		bool b = avatar.rigidbody.SweepTest(sweepDir, out hit, distance);
		if (b && hit.collider is TerrainCollider)
		{
			return true;
		}
		return false;
	}


	public override void takeDamage(float d, float knockBackMeters, eDamageType t, WorldObject attacker, bool fromNetwork) // call base first for overrides
	{
		base.takeDamage(d, knockBackMeters, t, attacker, fromNetwork);
	}

	/// <summary>
	/// Projectile hits push the object only if its entity reacts to shooting; other damage types
	/// always push when the force is positive.
	/// </summary>
	public override void takeKnockback(float knockBackMeters, eDamageType t, WorldObject attacker)
	{
		if (t == eDamageType.eDamageType_Projectile)
			if (!entity.reactsToShooting)
				return;
		if (knockBackMeters > 0.0f)
		{
			// Needs an attacker, an avatar and a rigidbody, since calcKnockbackVector uses the
			// attacker to build a force that is applied to the rigidbody.
			if (attacker && avatar && avatar.rigidbody)
			{
				Vector3 knockbackVec = this.calcKnockbackVector(knockBackMeters, attacker);
				avatar.rigidbody.AddForce(knockbackVec);
			}

		}

	}
}



public class Persona : Moveable
{

    /// <summary>
    /// Maps animation names to movement styles; it is null until initMovementStyleMap first runs.
    /// </summary>
    public static Dictionary<string, eMovementStyle> stringToMoveStyle = null;

    /// <summary>
    /// Builds the map once; later calls return at once, so it can be called freely before lookups.
    /// </summary>
    public static void initMovementStyleMap()
    {
        if (stringToMoveStyle != null)
            return;
        stringToMoveStyle = new Dictionary<string, eMovementStyle>(36);

        stringToMoveStyle["none"] = eMovementStyle.eMovementStyle_None;
        stringToMoveStyle["idle"] = eMovementStyle.eMovementStyle_L_Idle; // base layer
        stringToMoveStyle["idle_one_hand_right"] = eMovementStyle.eMovementStyle_U_IdleOneHandRight; // overrides
        stringToMoveStyle["idle_one_hand_left"] = eMovementStyle.eMovementStyle_U_IdleOneHandLeft; // overrides
        stringToMoveStyle["idle_two_hands"] = eMovementStyle.eMovementStyle_U_IdleTwoHands;
        stringToMoveStyle["walk"] = eMovementStyle.eMovementStyle_L_Walk; // base layer
        stringToMoveStyle["sprint"] = eMovementStyle.eMovementStyle_L_Sprint;

        stringToMoveStyle["strafe_left"] = eMovementStyle.eMovementStyle_L_StrafeLeft;
        stringToMoveStyle["strafe_right"] = eMovementStyle.eMovementStyle_L_StrafeRight;
        stringToMoveStyle["back_pedal"] = eMovementStyle.eMovementStyle_L_BackPedal; // base layer
		stringToMoveStyle["kick"] = eMovementStyle.eMovementStyle_L_Kick;

        stringToMoveStyle["crawl"] = eMovementStyle.eMovementStyle_L_Crawl; // base layer
        stringToMoveStyle["climb"] = eMovementStyle.eMovementStyle_L_Climb; // base layer

        stringToMoveStyle["jump_start"] = eMovementStyle.eMovementStyle_L_JumpStart; // base layer
        stringToMoveStyle["fall"] = eMovementStyle.eMovementStyle_L_Fall; // base layer
        stringToMoveStyle["jump_end"] = eMovementStyle.eMovementStyle_L_JumpEnd; // base layer
        stringToMoveStyle["roll_out"] = eMovementStyle.eMovementStyle_L_RollOut; // base layer

        stringToMoveStyle["one_hand_right_punch"] = eMovementStyle.eMovementStyle_U_OneHandRightPunch; // overrides (just a tweak)
        stringToMoveStyle["one_hand_left_punch"] = eMovementStyle.eMovementStyle_U_OneHandLeftPunch; // overrides (just a tweak)
        stringToMoveStyle["one_hand_right_uppercut"] = eMovementStyle.eMovementStyle_U_OneHandRightUppercut; // overrides
        stringToMoveStyle["one_hand_left_uppercut"] = eMovementStyle.eMovementStyle_U_OneHandLeftUppercut; // overrides
        stringToMoveStyle["one_hand_right_hammer"] = eMovementStyle.eMovementStyle_U_OneHandRightHammer; // overrides
        stringToMoveStyle["one_hand_left_hammer"] = eMovementStyle.eMovementStyle_U_OneHandLeftHammer; // overrides
        stringToMoveStyle["one_hand_left_shoot"] = eMovementStyle.eMovementStyle_U_OneHandLeftShoot; // overrides
        stringToMoveStyle["one_hand_right_shoot"] = eMovementStyle.eMovementStyle_U_OneHandRightShoot; // overrides
        stringToMoveStyle["two_hand_shoot"] = eMovementStyle.eMovementStyle_U_TwoHandShoot; // overrides
		stringToMoveStyle["one_hand_left_reload"] = eMovementStyle.eMovementStyle_U_OneHandLeftReload; // overrides
		stringToMoveStyle["one_hand_right_reload"] = eMovementStyle.eMovementStyle_U_OneHandRightReload; // overrides
		stringToMoveStyle["two_hand_reload"] = eMovementStyle.eMovementStyle_U_TwoHandReload; // overrides

		stringToMoveStyle["one_hand_left_equip"] = eMovementStyle.eMovementStyle_U_OneHandLeftEquip; // these can just be gesture layer i think
		stringToMoveStyle["one_hand_right_equip"] = eMovementStyle.eMovementStyle_U_OneHandRightEquip;
		stringToMoveStyle["two_hand_equip"] = eMovementStyle.eMovementStyle_U_TwoHandEquip;
		stringToMoveStyle["one_hand_left_unequip"] = eMovementStyle.eMovementStyle_U_OneHandLeftUnEquip;
		stringToMoveStyle["one_hand_right_unequip"] = eMovementStyle.eMovementStyle_U_OneHandRightUnEquip;
		stringToMoveStyle["two_hand_unequip"] = eMovementStyle.eMovementStyle_U_TwoHandUnEquip;



		stringToMoveStyle["die"] = eMovementStyle.eMovementStyle_Die; // base layer, special

    }





    public int currentBuildingUid;
	public int currentBuildingWaypointZoneUid;
	public eTerrainBiome currentBiome;
	public eVPointType currentTerrain;
	/// <summary>
	/// NO_FLOOR is kept whenever the persona is not inside a building interior.
	/// </summary>
	public int currentBuildingFloor = Building.NO_FLOOR;
	/// <summary>
	/// Starts at 10 so the first update passes both the player and zombie throttles and runs the
	/// scan at once.
	/// </summary>
	private float currentBuildingUidUpdateTime = 10.0f;

	public Persona()
	{
		hitPoints = 100.0f; 
	}

	public Persona(int uid, string entityName, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp) : base(uid, entityName, wp, rot, grp)
	{
		hitPoints = this.entity.hitPoints; 
	}

	public Persona(int uid, UInt16 entityVocabularyId, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp) : base(uid, entityVocabularyId, wp, rot, grp)
	{
		hitPoints = this.entity.hitPoints; 
	}

	public bool isInBuilding
	{
		// Uids of zero or below mean no building, so these four properties read the fields reset
		// on each scan.
		get { return currentBuildingUid > 0; }
	}

	public bool isInBuildingWaypointZone
	{
		get { return currentBuildingWaypointZoneUid > 0; }
	}


	public bool isNotInBuilding
	{
		get { return currentBuildingUid <= 0; }
	}

	public bool isNotInBuildingWaypointZone
	{
		get { return currentBuildingWaypointZoneUid <= 0; }
	}

	public bool isOnSameAltitude(Persona p)
	{
		// Compares only heights: for example, heights of 10.0 and 11.3 differ by 1.3, which is
		// under 1.4, so the result is true.
		return Mathf.Abs(p.wp.y - wp.y) < 1.4f; // 1.3 was too high

	}

	/// <summary>
	/// Casts from the transform's position along its forward axis and hands off to solveObject.
	/// </summary>
	public static WorldObject solveForwardObject(float castDistance, Transform personaLocation, WorldObject notThis, out float hitDistance, out bool isHeadShot, out GameObject hitGameObject)
	{
		Vector3 pos = personaLocation.position; // safe
		return solveObject(castDistance, pos, personaLocation.forward, notThis, out hitDistance, out isHeadShot, out hitGameObject);
	}

	/// <summary>
	/// Finds the nearest world object along a ray, reporting distance, hit GameObject and whether
	/// the hit was high enough to count as a head shot.
	/// </summary>
	public static WorldObject solveObject(float castDistance, Vector3 pos, Vector3 dir, WorldObject notThis, out float hitDistance, out bool isHeadShot, out GameObject hitGameObject)
	{
		// Starts at a large sentinel, so hitDistance stays 10000 when nothing counts as a hit.
		hitDistance = 10000.0f;
		isHeadShot = false;
		hitGameObject = null;
		Ray rayd = new Ray(pos, dir);
		var hitColliders = Physics.RaycastAll(rayd, castDistance);
		WorldObject retval = null;
		float headY = 0.0f;
		// RaycastAll does not sort its hits, so each hit is taken only if it is nearer than the
		// best kept so far.
		foreach (RaycastHit r in hitColliders)
		{
			if (r.distance < hitDistance)
			{
				// Building interior and waypoint zone volumes are trigger boxes, not solid things,
				// so the ray passes through them.
				if (r.collider.gameObject.CompareTag("bbox")
				|| r.collider.gameObject.CompareTag("wbox"))
				{
					continue;
				}

				WorldObject p = WorldObject.findByGameObject(r.collider.gameObject);
				if (p)
				{
					if (p != notThis)
					{
						hitDistance = r.distance;
						retval = p;
						headY = r.point.y;
						hitGameObject = r.collider.gameObject;
					}
				}
				else
				{
					// Nearer terrain clears any object kept before it, so terrain blocks the shot;
					// colliders that are neither world objects nor terrain do not block.
					if (r.collider is TerrainCollider)
					{
						hitDistance = r.distance;
						retval = null;
						hitGameObject = null;
					}

				}
			}

		}
		if (retval != null)
		{
			// Example: an avatar rooted at y 0 and hit at y 1.6 gives a difference of 1.6, above
			// 0.55, so it counts as a head shot.
			float diff = headY - retval.avatar.transform.position.y;

			if (diff > 0.55f)
			{
				isHeadShot = true;
			}

		}
		return retval;
	}

	/// <summary>
	/// Finds the nearest collider tagged as a tree and works out which tree record in its scenario
	/// block it belongs to; returns true only if a record was found.
	/// </summary>
	public bool solveSpecialTree(float castDistance, Vector3 pos, Vector3 dir, out float hitDistance,
		 out TreeRec tr, out ScenarioBlock blk)
	{
		hitDistance = 10000.0f;
		tr = null;
		blk = null;

		Ray rayd = new Ray(pos, dir);
		var hitColliders = Physics.RaycastAll(rayd, castDistance);
		foreach (RaycastHit r in hitColliders)
		{
			if ((r.distance < hitDistance) && (r.collider.gameObject.CompareTag("treecol")))
			{

				hitDistance = r.distance;

				WorldPosition wp = WorldPosition.clientToWorld(r.collider.transform.position);
				blk = Scenario.Singleton.findScenarioBlock(wp);
				if (blk != null)
				{
					float distMin = 1000000.0f;
					// Picks the record with the smallest planar squared distance to the collider's
					// position; no distance cap is applied.
					foreach (var t in blk.treesWithColliderInstances) // figure out which tree we just hit (3 m tolerance) - all local though
					{
						float dist = wp.DiffLocalPlanar(blk.treeRecPosToWorld(t)).sqrMagnitude;
						if (dist < distMin)
						{
							tr = t;
							distMin = dist;
						}
					}
				}
				else
				{
					// A nearer tree collider with no block clears any match found earlier.
					tr = null;
					blk = null;
				}
			}
		}
		return (tr != null);
	}


	~Persona()
	{
	}

	public override void startDie(eDamageType t, WorldObject attacker)
	{
		base.startDie(t, attacker);


	}

	public override void store(TDLBinaryWriter bw)
	{
		base.store(bw);
	}

	public override void load(TDLBinaryReader br)
	{
		base.load(br);
	}


	public override void writeNetCreateData(NetMsg m)
	{
		base.writeNetCreateData(m);
		// anything unique goes here
	}


	public override void readNetCreateData(NetMsg m, bool noSet) // should take some sort of packet object, instead of BinaryReader
	{
		base.readNetCreateData(m, noSet);
		// anything unique goes here
	}








	/// <summary>
	/// Runs once per call; the building and terrain scan inside is throttled.
	/// </summary>
	public virtual void Update()
	{
		updateInBuildingAndTerrainAndBiomeStateIf();
	}


	/// <summary>
	/// Returns false when throttled and true when the scan ran; a player is scanned at most every 2
	/// seconds, a zombie every 10, and other entities on every call.
	/// </summary>
	public virtual bool updateInBuildingAndTerrainAndBiomeStateIf()
	{
		currentBuildingUidUpdateTime += Time.deltaTime;
		if (entity.isPlayer && currentBuildingUidUpdateTime < 2.0f)
			return false;
		if (entity.isZombie && currentBuildingUidUpdateTime < 10.0f)
			return false;
		currentBuildingUidUpdateTime = 0.0f;

		// State is cleared before scanning, so a persona that has left a building reads as outside
		// it after the next scan.
		currentBuildingUid = 0;
		currentBuildingWaypointZoneUid = 0;
		currentBuildingFloor = Building.NO_FLOOR;

		if (avatar != null)
		{
			// Collects every collider within 1 m of the avatar; tags set the zone flags, and
			// building objects give the uid.
			Collider[] hitColliders = Physics.OverlapSphere(avatar.transform.position, 1.0f); // could add another clause based on whether or not we are riding on something

			bool foundWaypointZone = false;
			bool foundBuildingInterior = false;
			int bestUid = 0;
			foreach (Collider col in hitColliders)
			{
				foundWaypointZone |= col.gameObject.CompareTag("wbox");
				foundBuildingInterior |= col.gameObject.CompareTag("bbox");

				WorldObject who = WorldObject.findByGameObject(col.gameObject);
				if (who != null)
				{
					if (who.entity.isBuilding)
					{
						// If several buildings overlap, the last one found in the collider array
						// wins.
						bestUid = who.uid;
					}
				}
			}

			WorldObject wo = null;
			if (bestUid != 0)
			{
				wo = WorldObject.findWorldObjectByUid(bestUid);
				if (foundWaypointZone)
				{
					// The same building uid is stored for the waypoint zone and the interior,
					// depending on which tagged boxes were touched.
					currentBuildingWaypointZoneUid = bestUid;
				}
				if (foundBuildingInterior)
				{
					currentBuildingUid = bestUid;
				}
			}


			if (wo && isInBuilding)
			{
				if (wo.avatar)
				{
					var fd = wo.avatar.GetComponentInChildren<BuildingBBoxInfo>(); // has to be here, because they'll swap avatars when the skeleton swaps
					if (fd != null)
					{
						// With no spacing data, floors are counted in fixed 3 m steps: with the
						// building base at 0 and the persona at 5, 2.1 is not above 5, so the
						// altitude moves to 3 and floor 1; 5.1 is above 5, so the floor is 1.
						if (fd.FloorSpacing.Length == 0)
						{
							int floor = 0;
							float altitude = wo.wp.y;
							while (true)
							{
								if ((altitude + 2.1f) > this.wp.y)
									break;
								altitude += 3.0f; // This is world space so 3.0 is correct.
								floor++;
							}
							currentBuildingFloor = floor;
						}
						else if (fd.FloorSpacing.Length == 1) // two floors or more, but all the floors are the same height
						{
							int floor = 0;
							float altitude = wo.wp.y;
							while (true)
							{
								if ((altitude + fd.FloorSpacing[0] * 0.7f) > this.wp.y)
									break;
								altitude += fd.FloorSpacing[0];
								floor++;
							}
							currentBuildingFloor = floor;
						}
						else  // three floors or more, with different heights
						{
							int floor = 0;
							float altitude = wo.wp.y;
							// Each floor has its own height, so the count can never exceed the
							// number of spacing entries.
							for (int i = 0; i < fd.FloorSpacing.Length; i++)
							{
								if ((altitude + fd.FloorSpacing[i] * 0.7f) > this.wp.y)
									break;
								altitude += fd.FloorSpacing[i];
								floor++;
							}
							currentBuildingFloor = floor;
						}
					}
				}

			}
		}
		return true;
	}




}
