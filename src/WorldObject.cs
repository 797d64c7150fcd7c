/*
 * Holds the state shared by every object placed in the world and keeps a static uid-keyed registry
 * of them in `all`. The id-taking constructors add the object to that registry, and
 * removeFromWorld takes it out again after detaching it from its scenario block, the player
 * tables, the lerp and zombie lists and the local cursor target. Position and rotation change
 * through updateFromNet or load, and touchChanged then flags the owning scenario block for writing
 * according to the object's group. InstantiateGameObject names the avatar after the uid, which is
 * how findByGameObject maps any child transform back to its object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldObject {
	/// <summary>
	/// Counter handed out by getNextUid; it starts at 1, while the parameterless constructor leaves
	/// uid at 0.
	/// </summary>
	private static int nextUid = 1;
	public int uid;
	public int ownerPlayer;
	public Entity entity;
	public eWorldObjectGroup grp;
	public WorldPosition wp;
	public Quaternion rot;
	Quaternion _rotInverse; // The user should check if the inverse is valid before accessing it (via the rotInverse func)
	public ScenarioBlock ownerBlock;
	public GameObject avatar; // this is the primary game object that is the avatar for this world object
	public byte smallPartXIdx;
	public byte smallPartZIdx;
	public bool rotInverseIsValid; // set this to false if you update rot, else the inverted version will return the incorrect (old) value

	/// <summary>
	/// Keyed by uid; a constructor given a uid already present replaces the earlier entry, and the
	/// parameterless constructor registers nothing.
	/// </summary>
	public static Dictionary<int, WorldObject> all = new Dictionary<int, WorldObject>();

	public static int globalGameObjectCount = 0; // for debugging and eventually taking action when we have too many

	/// <summary>
	/// Leaves entity null, so ToString, shouldBeSaved and the is* properties need it assigned
	/// first; no dummy task is queued.
	/// </summary>
	public WorldObject() {
		uid = 0;
		wp = new WorldPosition();
		rot = Quaternion.identity;
		ownerBlock = null;
	}

	public WorldObject(int uid, string entityName, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp) {
		ushort eId = Vocabulary.findWord(entityName);
		// If the id is unknown, the dictionary indexer on the next line throws
		// KeyNotFoundException.
		DebugConsole.Assert(Entity.entities.ContainsKey(eId), "Unknown entity vocabulary ID");
		this.entity = Entity.entities[eId];
		this.uid = uid;
		this.wp = new WorldPosition(wp);
		this.rot = rot;
		this.grp = grp;
		ownerBlock = null;
		all[uid] = this;
		// Dummy content generation is queued only when not running as a network client.
		if (!Network.isClient) {
    		pushDummyGenTask();
    	}
	}

	public WorldObject(int uid, ushort entityVocabularyId, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp) {
		DebugConsole.Assert(Entity.entities.ContainsKey(entityVocabularyId), "Unknown entity vocabulary ID");
		this.entity = Entity.entities[entityVocabularyId];
		this.uid = uid;
		this.wp = new WorldPosition(wp);
		this.rot = rot;
		this.grp = grp;
		ownerBlock = null;
		all[uid] = this;
		if (!Network.isClient) {
    		pushDummyGenTask();
    	}
	}

	public static int getNextUid() {
        // Flags the scenario as changed because the counter moves: with nextUid at 5 this returns
        // 5 and leaves 6.
        Scenario.Singleton.needsWrite = true;
		return nextUid++;
	}

	public static void setNextUid(int u) {
		nextUid = u;
	}
	
	public static int getNextUidNoIncrement() {
		return nextUid;
	}

	public Quaternion rotInverse {
		get {
			// Lazy cache: the inverse is recomputed only after rotInverseIsValid has been cleared,
			// as updateFromNet does.
			if (!rotInverseIsValid) {
				this.rotInverseIsValid = true;
				this._rotInverse = Quaternion.Inverse(this.rot);
			}
			return _rotInverse;
		}
	}

	public override string ToString() {
		return "WO:" + uid + ":" + entity.entityName;
	}

	// To be overridden
	public virtual bool shouldBeSaved() {
		// Player objects are excluded from saving unless a subclass decides otherwise.
		return !this.entity.isPlayer;
	}

	~WorldObject() {
	}

	// For cleanliness of the rest of the code, use these to perform checks against the WorldObject
	public bool isBuilding { get { return entity.isBuilding; } }
	public bool isTree { get { return entity.isTree; } }
	public bool isRoad { get { return entity.isRoad; } }
	public bool isHittable { get { return entity.isHittable; } }
	public bool isMoveable { get { return entity.isMoveable; } }
	public bool isPersona { get { return entity.isPersona; } }
	public bool isZombie { get { return entity.isZombie; } }
	public bool isPlayer { get { return entity.isPlayer; } }
	public bool isGun { get { return entity.isGun; } }

	public static WorldObject findWorldObjectByUid(int uid) {
		// Unknown uids give null rather than throwing.
		if (all.ContainsKey(uid)) {
			return all[uid];
		}
		return null;
	}

	/// <summary>
	/// The group-specific flag is set only for the three listed groups, while the block's general
	/// needsWrite is set for any group; an object with no block marks nothing.
	/// </summary>
	public void touchChanged() {
		if (ownerBlock != null) {
			if (grp == eWorldObjectGroup.eWorldObjectGroup_FarStatic) {
				ownerBlock.farStaticNeedsWrite = true;
			} else if (grp == eWorldObjectGroup.eWorldObjectGroup_NearDynamic) {
				ownerBlock.nearDynamicNeedsWrite = true;
			} else if (grp == eWorldObjectGroup.eWorldObjectGroup_NearStatic) {
				ownerBlock.nearStaticNeedsWrite = true;
			}
			ownerBlock.needsWrite = true;
		}
	}

	public virtual void updateFromNet(ref WorldPosition w, ref Quaternion q, ref Vector3 velocity, NetworkMessageInfo info) {
		wp = new WorldPosition(w);
		rot = q;
		// rot has just changed, so the cached inverse must be rebuilt on next use.
		rotInverseIsValid = false;
		// Unity's bool conversion is also false for an avatar that was destroyed but not nulled.
		if (avatar) {
			avatar.transform.position = w.toClient();
			avatar.transform.rotation = q;
		}
		touchChanged();
	}
	
	public virtual void updateNailedFromNet(ref WorldPosition w, ref Quaternion q, bool nailedFlag) {}

	public virtual void store(TDLBinaryWriter bw) {
		bw.writeString(this.entity.entityName);
		bw.writeInt32(this.uid);
		bw.writeWP(this.wp);
		bw.writeQuat(this.rot);
	}

	public virtual void load(TDLBinaryReader br) {
		// store writes the entity name before the uid, but this reads from the uid onward and
		// leaves entity as it was.
		this.uid = br.readInt32();
		this.wp = br.readWP();
		this.rot = br.readQuat();
	}

	public virtual void writeNetCreateData(NetMsg m) {
		m.writeInt32(ownerPlayer);
	}

	public virtual void readNetCreateData(NetMsg m, bool noSet) {
	    ownerPlayer = m.readInt32();
	}

	public void ensureInScenarioBlock() {
		ScenarioBlock block = Scenario.Singleton.findOrCreateScenarioBlock(this.wp);
		// On a block change the object is added to the new block and marked changed; when it
		// stays, near entities are only re-sorted into the block's small parts.
		if (block != this.ownerBlock) {
			block.addWorldObject(this);
			touchChanged();
		} else {
			if (entity.nearFlag) {
				block.EnsureInCorrectSmallParts(this);
			}
		}
	}

	public static void removeFromWorld(WorldObject o) {
		if (o == null)
			return;
			
		if (o.isPlayer) {
			// Assumes anything with isPlayer set is a TDLPlayer.
			DebugConsole.Log("Removed Player " + o.uid + " " + (o as TDLPlayer).gamerTag);
		}

		// The avatar is destroyed before the object leaves its block.
		o.DestroyGameObject();
		if (o.ownerBlock != null) {
			o.ownerBlock.removeWorldObject(o);
		}

		var keys = TheDeadLinger.tdl.playersByNetworkGuid.Keys;
		foreach (string key in keys) {
			if (TheDeadLinger.tdl.playersByNetworkGuid[key].uid == o.uid) {
				TheDeadLinger.tdl.playersByNetworkGuid.Remove(key);
				// Stopping right after Remove avoids continuing to enumerate a dictionary that has
				// just been modified, which would throw.
				break;
			}
		}

		if (o is Moveable) {
			Moveable.lerpingWorldObjects.Remove(o.uid);
		}
		if (o is Zombie) {
			Zombie.allZombies.Remove((Zombie)o);
		}
		if (o is TDLPlayer) {
			TDLPlayer p = (TDLPlayer)o;
			Scenario.Singleton.removeAllInterest(p);
			TheDeadLinger.tdl.players.Remove(p.uid);
		}

		// Clears the local cursor so it does not keep pointing at an object no longer in the
		// world.
		if (LocalPlayerManager.p.cursorTarget == o) {
			LocalPlayerManager.p.cursorTarget = null;
			LocalPlayerManager.p.cursorTargetGameObject = null;
		}
		all.Remove(o.uid);
	}
	
	public static void removeFromWorld(int uid) {
		if (all.ContainsKey(uid)) {
			WorldObject o = all[uid];
			removeFromWorld(o);
		}
	}
	
	// sets us as a game object node in our scenario block (could be overridden for special cases)
	public virtual void addToScenarioBlockUnityNode() {
		if (avatar) {
			// Requires ownerBlock to be set whenever an avatar exists.
			avatar.transform.parent = ownerBlock.ensureGameObjectNode().transform;
		}
	}

	// undoes the settings above when we're about to be removed (could be overridden for special cases)
	public virtual void removeFromScenarioBlockUnityNode() {
		if (avatar) {
			avatar.transform.parent = null;
		}
	}

	public GameObject InstantiateGameObject(UnityEngine.Object prefab, ref bool madeObject) {
        madeObject = false;
        try {
    		// The player controller prefab reuses the single global controller object, which is
    		// neither renamed nor parented here.
    		if (prefab.name == "TDLPlayerControllerGameObject") {
    			avatar = TDLCharacterMotor.GlobalTDLPlayerControllerGameObject;
    			madeObject = true;
    		} else {
    	        avatar = (GameObject)GameObject.Instantiate(prefab, wp.toClient(), rot);
        		// Naming the avatar with the uid is what lets findByGameObject resolve it later.
        		avatar.name = this.uid.ToString();
        		addToScenarioBlockUnityNode();
        		madeObject = true;

        		// in case someone nails this object up as they create it, we need take care of that situation
        		if (isMoveable && (this as Moveable).isNailed) {
        			(this as Moveable).nail();
        		}
        		if (entity.isBuilding) {
                    entity.setupWaypointLinksIf(avatar.transform);
                }
    		}
    		// Counted for both branches; DestroyGameObject decrements it again.
    		globalGameObjectCount++;
    		return avatar;
        } catch {
    	    DebugConsole.Assert(false, "Unable to make GameObject for " + prefab.name);
    	    return null;
    	}
	}

	public GameObject InstantiateGameObject(string prefabName, ref bool madeObject) {
	    GameObject prefab = Entity.LoadGameObject(prefabName);
        if (prefab == null)
            return null;
        return InstantiateGameObject(prefab, ref madeObject);
	}

	// This function is meant to be overriden by WorldObject subclasses. The base version,
	// if ever called directly, would obviously only work for a true WorldObject.
	public virtual GameObject InstantiateGameObject(ref bool madeObject) {
		// Roads must come through their subclass override, so reaching the base version is treated
		// as bad file data.
		if (entity.isRoad) {
			throw new TDLFileDataException("Road subclass not created correctly.");
		}
		if (!this.entity.prefab) {
			DebugConsole.LogError("No prefab for entity "+ this.entity.prefabName);
			return null;
		}
        return InstantiateGameObject(this.entity.prefab, ref madeObject);
	}
	
	public virtual bool DestroyGameObject() {
		if (avatar != null) {
			// The shared controller object is only unlinked, not destroyed, though the count still
			// drops.
			if (avatar != TDLCharacterMotor.GlobalTDLPlayerControllerGameObject) {
       		    MonoBehaviour.Destroy(avatar);
			}
    		avatar = null;

    		globalGameObjectCount--;
    		return true;
		}
		return false;
	}

	public void pushDummyGenTask() {
		// Entities without dummies queue nothing.
		if (entity.dummys.Count == 0) return;
		ScenarioBlock block = Scenario.Singleton.findOrCreateScenarioBlock(this.wp);
		block.pushToNearWorkList(new DummyContentGen(entity.dummys, wp, rot));
	}

	public static WorldObject findByGameObject(GameObject g) {
		int val;
		Transform t = g.transform;

		// Climbs to the first transform whose name parses as an integer: a child "Mesh" under "42"
		// gives all[42]; if that number is not registered it returns null without climbing
		// further.
		while (true) {
			if (int.TryParse(t.name, out val)) {
				if (all.ContainsKey(val)) {
					return all[val];
				} else {
					return null;
				}
			} else {
				if (t.parent != null) {
					t = t.parent;
				} else {
					return null;
				}
			}
		}
	}

	public static WorldObject findByGameObjectNoParent(GameObject g) {
		int val;
		Transform t = g.transform;

		// Checks only this transform, and the indexer throws for a numeric name that is not
		// registered.
		if (int.TryParse(t.name, out val)) {
			return all[val];
		} else {
			return null;
		}
	}

	public static WorldPosition toWorldCoords(WorldObject wo, Vector3 pt) {
		// Places a point given in the object's local frame into world coordinates using its
		// position and rotation.
		return new WorldPosition(wo.wp, wo.rot, pt.x, pt.y, pt.z, false);		
	}

	public static Vector3 toRelativeCoords(WorldObject wo, WorldPosition w) {
		// Offset from the object, then rotated by the cached inverse into the object's frame; this
		// relies on rotInverseIsValid having been cleared after any change to rot.
		Vector3 v = w.DiffLocal(wo.wp);
		v = wo.rotInverse * v;
		return v;
	}

	public WorldPosition toWorldCoords(Vector3 pt) {
		return new WorldPosition(this.wp, this.rot, pt.x, pt.y, pt.z, false);		
	}

	public Vector3 toRelativeCoords(WorldPosition w) {
		Vector3 v = w.DiffLocal(this.wp);
		v = this.rotInverse * v;
		return v;
	}

	public bool isLocalPlayer {
		get {
			return this == LocalPlayerManager.p.tdlPlayer;
		}
	}

	public bool isLocalOwnership {
		get {
			// If we are the server and the owner player is 0, then it was created on a client and doesn't have an owner yet
			return ownerPlayer == LocalPlayerManager.p.tdlPlayer.uid || (ownerPlayer == 0 && !Network.isClient);
		}
	}

	public virtual void takeKnockback(float knockBackMeters, eDamageType t, WorldObject attacker) {
	}
	public virtual void takeDamage(float d, float knockBackMeters, eDamageType t, WorldObject attacker, bool fromNetwork) {
	}
	public Vector3 calcKnockbackVector(float knockBackMeters, WorldObject attacker) {
		// Points from the attacker toward this object; when both share a position, Unity's
		// normalized gives a zero vector, so there is no knockback.
		return wp.DiffLocal(attacker.wp).normalized * knockBackMeters;
	}
    public static implicit operator bool(WorldObject exists)
    {
        // Lets code write `if (wo)` as a null test.
        return exists != null;
    }
}
