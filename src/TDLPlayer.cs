using UnityEngine;
using System.Collections.Generic;

//
//  TDLPlayer
//  --This is a world object tracking the player, as used by local or remote connections
//  We assume that the TDLPlayer owns the avatar (it owns it conceptually, but
//  doesn't make up the proper hierarchy with an explicit new prefab to own the world object.)

//  Our state machine is similar to ZombieCharacter's state machine.  We want to provide
//  a coherent interface to the player's muscle controls.  Like the zombies:
//    - Motion usually only occurs when controlled
//    - Health state makes some difference too
//    - Things like reloading, racking, activating, interact, all happen when character
//      has not yet control
//
//  
public class TDLPlayer : Persona
{
	public enum ePlayerState
	{
		ePlayerState_None,
		ePlayerState_Spawning,
		ePlayerState_Controlled,	// fully controllable state
		ePlayerState_Acting,		// like punching, jumping, ducking? for some fixed duration. perhaps opening a door
		ePlayerState_Reloading,		// reloading with animation
		ePlayerState_Rackbolt,		// racking a bolt
		ePlayerState_Dying,			// somewhat alive still, fading out and going to black
		ePlayerState_Faint,			// for some period but still mostly controllable
		ePlayerState_Dead,			// no longer controllable, can respawn
	};

	public eMovementStyle upperMovementStyle; //SET by Animation-controlling code

	//this is temporarily, til we get animation logic better updated here.
	private Animator animatorObject; // must be set to something to work

	private GameObject fparms;

 	// map animation selection to animator state. Use first-time lookup to fill this.
	public Dictionary<eMovementStyle, AnimationChoices> moveStyleToChoices;
	
	public ePlayerState _lastProcessedPState;
	public ePlayerState PState = ePlayerState.ePlayerState_Spawning; // semantics of player state, e.g. prone, standing, injured
	
	private ePlayerState startState; // the state at beginning of tick. This is so that state functions can switch states and immediately switch back to fake out other states.
	private float PStateStartTime; // absolute time at which we went into this state


	public string guid; //set during connection
	public ulong SteamGamerUid; //public until we sort out private accessor implications (networking underpants mostly)
	public string gamerTag;
	
	public GameObject fpHands;
	
	private NetPlayerProxyScript proxyScript=null; // every player has one of these when instantiated

	private float actingDelay; // during acting state, how long until transition to a new state? for now always to controlled.
	private bool actingIsLower; // We are establishing the upper or lower move style for the acting period.

	public float debugMoveAngle = 0;	// for debugDrawing

	public bool netPlayerIsValid; //Set after the guid match..
	
	public string netGuid; //netPlayer doesn't have a Guid stored, so that's how we match.. godblessam
	public NetworkPlayer netPlayer;
	
	public eMovementStyle lowerMovementStyle = eMovementStyle.eMovementStyle_L_Idle; //SET by Animation-controlling code

	private eMovementStyle _currentMovementStyle; // the movement style currently applied to the animator

	public Moveable carryObject = null; // this is the object that is being carried (can they even drag it?  Maybe: "pistol pull" requires it)
	public SpiralGenerator spiral;

	public string DeathReason = "You Died."; // Need to initialize this here for proxy instances that don't set this.

	public float hungerZeroToOne = 1.0f; // game starts with character full of nutrients.
	public float staminaZeroToOne = 0.5f; // game starts with character montaqnnan fashion tired.  Really helps the opening sequence.
	public float batteryZeroToOne = 0.1f; // game starts with 10% battery, player needs to find some more and/or a recharging station.

	public float staminaRecoveryDelay = 0f; // stamina does not recover immediately after activity.

	public float noiseLevelStart = 0f;  // when noise occurs, sets this value instead of directly setting this value, and the noise value is computed with a timer.
	public float noiseLevel = 0f;  // this controls the icon in the InGameHud class.  Zombies awareness is globally proportional to this noise level.
	public float noiseLevelTimeSinceLast = 100f; // for now, assume there has never been noise until trigger occurs.

	public bool flyMode = false;
	public bool hasReloadedABullet = false;

	public float infectionRiskZeroToOnehundred = 0.1f;
	public float infectedTimeSec = 0f;	// 0 means not infected. When non-zero, seconds since infection started. If it gets too big, we die from something
	public bool hasDoneSingleStumble = false; // This is true after we have infected and haven't done our first early stumble/grunt.
	public float lastDizzySpellTime = 0;	// last time started a dizzy spell for the infection.

	public TDLPlayer(NetworkPlayer np, string prefabNameOverride, int u, WorldPosition pos, Quaternion q, string gamerTag) : 
		base(u, Vocabulary.findOrAddWord(prefabNameOverride), pos, q, eWorldObjectGroup.eWorldObjectGroup_NearDynamic)
	{

		DebugConsole.Log("Player " + u + " created " + prefabNameOverride + " " + gamerTag + " " + pos.ToString());
	

		
		setupPlayerMoveStyleToChoices();
		
		//because we are in this constructor, we must have a netPlayer.
		//If we plan to have a WorldObject*local* created beyond the local connection, we would want to have another constructor
		//that doesn't take NetworkPlayer np.
		netPlayer = np;
		netGuid = np.guid;
		netPlayerIsValid = true;

		spiral = new SpiralGenerator(this);

		//add this player to the world's dictionary of all players 
		//so that when this player is deleted, the world also forgets about the player.
		TheDeadLinger.tdl.players[u] = this;
	
		//per WorldObject docs this allows us to track which player has ownership
		//for purposes of deletion among other things.
		ownerPlayer = u;

		this.gamerTag = gamerTag;
	}
	public TDLPlayer(string prefabNameOverride, int u, WorldPosition pos, Quaternion q, string gamerTag) : 
		base(u, Vocabulary.findOrAddWord(prefabNameOverride), pos, q, eWorldObjectGroup.eWorldObjectGroup_NearDynamic)
	{

		DebugConsole.Log("Player " + u + " created " + prefabNameOverride + " " + gamerTag + " " + pos.ToString());
	

		
		// create stuff
		setupPlayerMoveStyleToChoices();
		

		spiral = new SpiralGenerator(this);

		//add this player to the world's dictionary of all players 
		//so that when this player is deleted, the world also forgets about the player.
		TheDeadLinger.tdl.players[u] = this;
	
		//per WorldObject docs this allows us to track which player has ownership
		//for purposes of deletion among other things.
		ownerPlayer = u;

		this.gamerTag = gamerTag;
	}

	//
	// Since we cannot do control flow in the Inspector, we need something
	// getting more lightweight per frame
	//
	//init animation lookup
	public static bool fastHunger = false; // hidden debug
	private void setupPlayerMoveStyleToChoices()
	{
		// The map is built once per instance. Both constructors call this.
		if (moveStyleToChoices != null) {
			return;
		}
		initMovementStyleMap();
		
		moveStyleToChoices = new Dictionary<eMovementStyle, AnimationChoices>(this.entity.animationMap.Count);
		// The None entry always exists, so upperMovementStyle None resolves in the priority
		// lookups. Any other style missing from entity.animationMap throws on lookup.
		moveStyleToChoices[eMovementStyle.eMovementStyle_None] = new AnimationChoices();

		foreach(AnimationChoices a in entity.animationMap.Values)
		{
			if (stringToMoveStyle.ContainsKey(a.animationKey))
			{
				moveStyleToChoices[stringToMoveStyle[a.animationKey]] = a;
			} else {
				// Unknown keys are logged and left out of the map rather than aborting setup.
				DebugConsole.LogError("Invalid movement style key: " + a.animationKey);
			}
		}
	}
	
	/// <summary>
	/// The finalizer also drops the player from the world table, keyed by uid, unless a newer player
	/// now stands under that uid.
	/// </summary>
	~TDLPlayer()
	{
		TDLPlayer p;
		if (TheDeadLinger.tdl.players.TryGetValue(uid, out p) && p == this)
			TheDeadLinger.tdl.players.Remove(uid);
	}

	
	public override bool DestroyGameObject() 
	{
		DebugConsole.Log("Player GameObject destroyed " + uid);
		bool k = base.DestroyGameObject();
		//clean up references probably fine not to clean up other things..
		animatorObject = null;
		proxyScript = null;
		return k;
	}
	
	static public void createLocalPlayer(NetworkPlayer netPlayer, ulong steamGamerUid, int uid, WorldPosition wp)
	{
		DebugConsole.Log("Creating local player. uid=" + uid);
		LocalPlayerManager.p.steamUid= steamGamerUid;

		//remember to upgrade WorldObjectGroup.cs if you upgrade Entity classes; these two are at vocab 200-299.
		Vocabulary.findOrAddWord("TDLPlayerControllerGameObject"); //actually already done in Player's parent constructor, but why make everyone smart

		TDLPlayer wo = LocalPlayerManager.p.tdlPlayer = new TDLPlayer(netPlayer, "TDLPlayerControllerGameObject", uid, wp, Quaternion.identity, LocalPlayerManager.p.gamerTag);
		if (wo == null) {
			DebugConsole.LogError("Failed to create TDLPlayer World Object.");
		}
		// Needed before any death, because processStateDead picks the respawn point from it.
		wo.SteamGamerUid = steamGamerUid;	// this is needed to find a spawn point for resurrection

		wo.ensureInScenarioBlock(); //why isn't Watersurface doing this???
		wo.ownerBlock.addTokenInterest(wo); //watersurface does this here

		//at this point, InstantiateGameObject should now find an avatar without instantiating a new prefab.
		bool madeObject = false; //the false disallows instantiating an object.
		// madeObject false tells InstantiateGameObject to use the existing controller avatar
		// instead of spawning a prefab.
		wo.InstantiateGameObject(ref madeObject);

		// The UI::TargetInfo script needs this singleton to exist here in order to initialize..
		// but rather than put the load into some subscribe, we'll just do it here.
		LocalPlayerManager.p.avatar = TDLCharacterMotor.GlobalTDLPlayerControllerGameObject;
		if (!LocalPlayerManager.p.avatar) {
			DebugConsole.LogError("Failed to find local player avatar (TDLPlayerControllerGameObject).");
		} else {
			LocalPlayerManager.p.avatar.transform.position = wp.toClient();
		}

		// The camera should be enabled on local only in the stock gun script?? Camera2 is base of that hierarchy in unity 
		if (LocalPlayerManager.p.localCamera == null) {
			Component[] t = TDLCharacterMotor.GlobalTDLPlayerControllerGameObject.GetComponentsInChildren<Component>();
			for (int i = 0; i < t.Length; i++) {
				if (t[i] != null) {
					if (t[i].name == "Main Camera") {
						LocalPlayerManager.p.localCamera = t[i].GetComponent<Camera>();
					}
					if (t[i].name == "Camera Weather") {
						LocalPlayerManager.p.weatherCamera = t[i].GetComponent<Camera>();
					}
				}
			}
		}
		if (LocalPlayerManager.p.localCamera == null) {
			DebugConsole.LogError("No player Camera2 ?");
		} else {
			LocalPlayerManager.p.localCamera.nearClipPlane = 0.1f;
			// Far clip reaches the outermost spiral block plus half a block. For example, 4 blocks
			// of 64 give 256 + 32 = 288.
			LocalPlayerManager.p.localCamera.farClipPlane = SpiralGenerator.farBlockCount*ScenarioBlock.BLOCK_SIZEF  + ScenarioBlock.HALF_BLOCK_SIZEF;
		}
		return;
	}

	public void updateSpiral() {
		try {
			spiral.updatePlayerSpiral();
		} catch (System.IO.IOException e) {
			DebugConsole.LogError("Spiral error: " + e.Message);
		}
	}

	//updates position, state of stuff based on movement.
	public void setPlayerPosition(WorldPosition w) {
		wp = w;

		// block logic, copied here from WorldObject..
		this.ensureInScenarioBlock();
		ScenarioBlock block = Scenario.Singleton.findOrCreateScenarioBlock(w);
		block.addTokenInterest(this);

	}

	
	//### Not sure when this is called, could be worth logging..
	public override GameObject InstantiateGameObject(ref bool madeObject) {
		GameObject g = base.InstantiateGameObject(ref madeObject);
		g.name = uid.ToString();
		proxyScript = g.GetComponent<NetPlayerProxyScript>();  //may not ever be called..
		return g;
	}

	public GameObject InstantiateGameObject(Object prefab, ref bool madeObject) {
		GameObject g = base.InstantiateGameObject(prefab, ref madeObject);
		g.name = uid.ToString();
		proxyScript = g.GetComponent<NetPlayerProxyScript>();
		return g;
	}

	public GameObject InstantiateGameObject(string prefabName, ref bool madeObject)
	{
		GameObject g =   base.InstantiateGameObject(prefabName, ref madeObject);
		g.name = uid.ToString();
		proxyScript = g.GetComponent<NetPlayerProxyScript>();	// was NetworkObjectProxyScript, although must be wrong.
		return g;
	}
	

	//updateFromNet -- discussion
	//switch all that to lerp, consider also using point after ratio of actual to computed position? or extrapolation.
	public override void updateFromNet(ref WorldPosition w, ref Quaternion q, ref Vector3 velocity, NetworkMessageInfo info)
	{
		// change to instead start a lerp
		lastNetPositionFix = new NetPositionData();
		lastNetPositionFix.lerpStyle = eLerpStyle.eLerpStyle_Lerp;
		lastNetPositionFix.rot = q;
		lastNetPositionFix.wp = new WorldPosition(w);
		lastNetPositionFix.velocity = velocity;
		lastNetPositionFix.timestamp = info.timestamp;
		
		// This registers the player only once per uid, so repeated fixes just replace
		// lastNetPositionFix.
		if (! Moveable.lerpingWorldObjects.ContainsKey(uid)) {
			Moveable.lerpingWorldObjects[uid] = this;
		}
	}


	//returns true if destroy obj
	public override bool lerpFromNetDataIf() {
		// Network.time and the fix timestamp are both in seconds. A fix older than 5 s is treated
		// as a teleport: the proxy keeps wherever its avatar is now, stops lerping and is dropped
		// from lerpingWorldObjects.
		float dt = (float)(Network.time - lastNetPositionFix.timestamp);
		if (dt > 5) {
			// too old, its teleported, just stop working on it
			if (avatar) {
				wp = WorldPosition.clientToWorld(avatar.transform.position);
				rot = avatar.transform.rotation;
			}
			lastNetPositionFix = null;
			lerpingWorldObjects.Remove(uid);
			
			if (proxyScript != null) {
				proxyScript.velocity = Vector3.zero;
			}
			return true;
		}
		// Constant-velocity fixes are applied once and consumed. Lerp fixes below stay in
		// lerpingWorldObjects and are re-evaluated every call.
		if (lastNetPositionFix.lerpStyle == eLerpStyle.eLerpStyle_Constant_Velocity) {
			setPlayerPosition(lastNetPositionFix.wp);
			touchChanged();
			rot = lastNetPositionFix.rot;
			if (avatar) {
				avatar.transform.rotation = rot;
			}

			if (proxyScript != null) {
				proxyScript.velocity = lastNetPositionFix.velocity;
				proxyScript.rot = lastNetPositionFix.rot;
			}
			
			lastNetPositionFix = null;
			lerpingWorldObjects.Remove(uid);
		} else {	//Lerp style
			if (avatar) {
				wp = WorldPosition.clientToWorld(avatar.transform.position);
				rot = avatar.transform.rotation;
			}
			// This extrapolates the fix by the time since it was stamped. For example, a fix 0.5 s
			// old at 4 m/s puts the proxy 2 m ahead of it.
			WorldPosition proxyWp = lastNetPositionFix.wp 
					+ (lastNetPositionFix.velocity*dt);
			// The correction term is the gap between the extrapolated point and the current point,
			// treated as a velocity, so the proxy closes that gap over about one second on top of
			// the sent velocity.
			Vector3 lerpVelocity = lastNetPositionFix.velocity + (proxyWp.DiffLocal(wp));
			
			//double limits => 10x position error distance in radius, pretty messy, should be replaced with real teleport detection
			if (lerpVelocity.sqrMagnitude > 25f * Mathf.Max(lastNetPositionFix.velocity.sqrMagnitude,9f)) { 
			//old position too sketchy, cheat it.
				wp = new WorldPosition(proxyWp);
				rot = lastNetPositionFix.rot;
				
				
				touchChanged();
				if (avatar) {
					avatar.transform.position = wp.toClient();
					avatar.transform.rotation = rot;
				}
				
				if (proxyScript != null) {
					proxyScript.velocity = lastNetPositionFix.velocity;
					proxyScript.rot = lastNetPositionFix.rot;
				}
			} else {
				if (proxyScript != null) {
					proxyScript.velocity = lerpVelocity;
					proxyScript.rot = lastNetPositionFix.rot;
				}
			}
		}
		return false;
	}

	public override Vector3 getVelocity()
	{
		if (avatar == null) {
			return Vector3.zero;
		} else if (isLocalPlayer) {
			TDLCharacterMotor theMotor = avatar.GetComponent<TDLCharacterMotor>();			
			return theMotor.movement.velocity;
		}  else if (proxyScript == null || proxyScript.cc == null) {
			return Vector3.zero;
		} else {
			return proxyScript.cc.velocity;
		}
	}

	public override float getSpeed()
	{
		if (avatar == null) {
			return 0;
		} else if (isLocalPlayer) {
			TDLCharacterMotor theMotor = avatar.GetComponent<TDLCharacterMotor>();			
			return theMotor.movement.velocity.magnitude;
		} else if (proxyScript == null || proxyScript.cc == null) {
			return 0;
		} else {
			return proxyScript.cc.velocity.magnitude;
		}
	}


	static public void ensureMinimalInventory(PlayerInventory inv)
	{
		//items in world are now hardcoded using Prefabs. in the future this should be done programmatically.
	}

	public void beginCarry()
	{
		carryObject = LocalPlayerManager.p.cursorTargetMoveable;
		carryObject.takeLocalOwnership();

		TDLCarryObjectSpringScript.BeginCarry(carryObject.avatar);
	}

	public void endCarry()
	{
		endCarry(false);
	}

	public void endCarry(bool tossIt)
	{
		WorldObject carriedObj = carryObject;

		TDLCarryObjectSpringScript.endCarry();

		// carryObject was copied before the spring was released. Only a toss throws the object, and
		// only while it still has a rigidbody; an object moved into the inventory no longer does.
		if (tossIt && carriedObj && carriedObj.avatar && carriedObj.avatar.rigidbody)
		{
			//This should ensure no smaller than mass 0.5kg (light packs)
			float mass = Mathf.Max(carriedObj.avatar.rigidbody.mass,0.5f);

			if (mass > 20) 
			{ //large packs (82kg)
				carriedObj.avatar.rigidbody.AddForce(getLookDirection() * 600/mass);
			} else if (mass > 2) { //small packs (8kg)
				carriedObj.avatar.rigidbody.AddForce(getLookDirection() * 300/mass);
			} else {
				carriedObj.avatar.rigidbody.AddForce(getLookDirection() * 300/mass);
			}	

		} //else most likely transferred to inventory.

		carryObject = null;
	} //endCarry

	public bool isCarrying
	{
		get
		{
			return carryObject != null;
		}
	}

	public Vector3 getLookDirection()
	{
		if (avatar)
		{
			if (isLocalPlayer) 
			{
				return LocalPlayerManager.p.localCamera.transform.forward;
			} else {
				return avatar.transform.forward;
			}
		} else {
			return rot * Vector3.forward;
		}
	}

	public void takeInventoryTarget()
	{
		if (carryObject == null) {
			return;
		}

		PlayerInventory inv = LocalPlayerManager.p.inventory;

		// An item already in the inventory isn't added twice.
		if (inv.hasItemByWorldObjectUID ( carryObject.uid ))
		{
			return;
		}

		int retX;
		int retY;
		// NEW INVENTORY LOGIC
		if (BackpackPopupDialog.sets[BackpackPopupDialog.activeSet] == null)
		{
			PlayerInventoryItem pi_gun = new PlayerInventoryItem();
			pi_gun.worldObjectUID = carryObject.uid;
			pi_gun.entityName = carryObject.entity.entityName;
			pi_gun.entity = Entity.GetEntityByName(pi_gun.entityName);
			pi_gun.lootEntry = LootTable.loots[pi_gun.entityName];
			pi_gun.var1 = 0.0f;
			pi_gun.var2 = 0.0f;
			
			if (pi_gun.lootEntry.isGun)
			{
				// Guns start with every magazine slot empty.
				pi_gun.ammo = new int[pi_gun.lootEntry.magazineCount];
				for (int i = 0; i < pi_gun.ammo.Length; i++) {
					pi_gun.ammo[i] = 0;
				}
				
			} else if (pi_gun.lootEntry.isAmmo) {
				pi_gun.var1 = pi_gun.lootEntry.getIntAttributeRandomInRange(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_DROP_QUANTITY, 10);		
			}
			
			if (pi_gun.canGoInSlotType(eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT))
			{
				pi_gun.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT;
				pi_gun.backpackXIdx = 0;
				pi_gun.backpackYIdx = 0;

				BackpackPopupDialog.sets[BackpackPopupDialog.activeSet] = pi_gun;
				LocalPlayerManager.p.itemEquipped(pi_gun.inSlot, pi_gun);				
				LocalPlayerManager.p.inventory.AddItem(pi_gun);

				// Clients ask the server to delete the world object. The host removes it itself.
				if (Network.isClient) {
					DeleteWorldObjectNetMsg msg = new DeleteWorldObjectNetMsg(carryObject.uid);
					TheDeadLinger.sendRPC(RPCMode.Server, msg, "DeleteWorldObjectNetMsg (InvTarget)");
				} else {
					WorldObject.removeFromWorld(carryObject);
				}
				endCarry();
				return;
			}
		}
		// Otherwise the item goes into the first backpack cell findFit reports. If nothing fits,
		// the item stays in the world and the carry still ends.
		if (inv.findFit(carryObject.entity.lootEntry, out retX, out retY))
		{
			PlayerInventoryItem pi_gun = new PlayerInventoryItem();
			pi_gun.worldObjectUID = carryObject.uid;
			pi_gun.entityName = carryObject.entity.entityName;
			pi_gun.entity = Entity.GetEntityByName(pi_gun.entityName);
			pi_gun.lootEntry = LootTable.loots[pi_gun.entityName];
			pi_gun.var1 = 0.0f;
			pi_gun.var2 = 0.0f;

			if (pi_gun.lootEntry.isGun)
			{
				pi_gun.ammo = new int[pi_gun.lootEntry.magazineCount];
				for (int i = 0; i < pi_gun.ammo.Length; i++) {
					pi_gun.ammo[i] = 0;
				}
				
			} else if (pi_gun.lootEntry.isAmmo) {
				pi_gun.var1 = pi_gun.lootEntry.getIntAttributeRandomInRange(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_DROP_QUANTITY, 10);		
			}
			
			pi_gun.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK;
			pi_gun.backpackXIdx = retX;
			pi_gun.backpackYIdx = retY;
			LocalPlayerManager.p.inventory.AddItem(pi_gun);
			if (Network.isClient) {
				DeleteWorldObjectNetMsg msg = new DeleteWorldObjectNetMsg(carryObject.uid);
				TheDeadLinger.sendRPC(RPCMode.Server, msg, "DeleteWorldObjectNetMsg(InvTarget)");
			} else {
				WorldObject.removeFromWorld(carryObject);
			}
		}

		endCarry(); //Should be safe to call by now since we have transferred ownership above.
	}//inventoryTarget
           
	private void setAttackChevron(GameObject g, bool isBite) {
		if (!avatar || !g) { return; }
		Vector3 vect = g.transform.position - avatar.transform.position;
		float heading = MathHelpers.vectorToCompassHeadingDeg(vect);
		InGameHud.thisInstance.makeChevron(isBite, heading);
	}

	public void itemEquipped(PlayerInventoryItem i)
	{
		int scopeLevel = i.lootEntry.scope;
		// A scoped item switches aiming to the scope, while an unscoped one uses iron sights.
		if (scopeLevel > 0)
		{
			LocalPlayerManager.p.aimDownSightsIron = false;
		} else {
			LocalPlayerManager.p.aimDownSightsIron = true;
		}
	}

	public void itemUnEquipped(PlayerInventoryItem i)
	{
		int scopeLevel = i.lootEntry.scope;
		if (scopeLevel > 0)
		{
			LocalPlayerManager.p.aimDownSightsIron = false;
			LocalPlayerManager.p.aimDownSights = false;
		}
	}

	public void takeZombieAttack(ZombieGameObject z)
	{
		if (isLocalPlayer) { setAttackChevron(z.gameObject, false); }
			
		WorldObject wo = WorldObject.findByGameObject(z.gameObject);
		if (wo != null)
		{
            takeDamage(15.0f, 0.0f, eDamageType.eDamageType_EmptyHand, wo, false);
			//bugbug shouldn't this record the attack to the zombie world object because it was based on its position/attack animation!?!
			//looks like no ones trying that though playerVsZombieInteractions.cs asks this class to do the work

		}
	}

	// why don't I do a parameter on PersonaScript that allows both of those to go in, and the implicit cast here?
	//no longer doing a takeZombieAttack after this..
	public void takeZombieBite(ZombieGameObject z)
	{
		if (isLocalPlayer) { setAttackChevron(z.gameObject, true); }

		WorldObject wo = WorldObject.findByGameObject(z.gameObject);

		if (wo != null)
		{
	        takeDamage(10.0f, 0.0f, eDamageType.eDamageType_Bite, wo, false);
			if (! isLocalPlayer) { return; }

			// add risk to infection here as well, maybe, and add in other hooks elsewhere.			
			this.addInfectionRiskWithMods(4.0f);
			// A bite first raises risk by 4 scaled by item reduction. Infection then starts with
			// chance risk * 0.75 percent: from the base 0.1 plus 4, that is about 3 %. An
			// infection already running isn't restarted.
			if (this.infectedTimeSec == 0 && RandomGenerator.Singleton.nextFloatInRange(0,100) < this.infectionRiskZeroToOnehundred * 0.75f) {
				this.startInfection();
			}
		}	
	}

	//
	// store() -- store
	//
	//save character state to the given writer
	public override void store(TDLBinaryWriter bw)
	{
		base.store(bw);
	}
	
	
	public override void load(TDLBinaryReader br)
	{
		base.load(br);
	}
	
	//effectively a serializeView
	public override void writeNetCreateData(NetMsg m) //writes to a string (for now.. hehe) the state of the khar
	{
		base.writeNetCreateData(m);
		
		m.writeSmallString(gamerTag);
		m.writeSmallString(netPlayer.guid);
		
		m.writeByte((byte)lowerMovementStyle);
		m.writeByte((byte)upperMovementStyle);
		if (carryObject == null) {
			m.writeInt32(0);
		} else {
			m.writeInt32(carryObject.uid);
		}
	}
	
	//effectively a deserializeView
	public override void readNetCreateData(NetMsg m, bool noSet) //reads a string and changes the state of the iguana accordingly
	{
		base.readNetCreateData(m, noSet);
		
		// Every field is read even when noSet is true, to keep the read position in step. The
		// order must match writeNetCreateData exactly.
		if (! noSet) {
			gamerTag = m.readSmallString();
		} else {
			m.readSmallString();
		}

		string guid = m.readSmallString();
		if (! noSet) {
			netGuid = guid;
			setNetPlayerIf();
		}
		if (! noSet) {
			lowerMovementStyle = (eMovementStyle)m.readByte();
			upperMovementStyle = (eMovementStyle)m.readByte();
		} else {
			m.readByte(); m.readByte();
		}

		// The carry uid is consumed only so that later reads line up.
		m.readInt32(); //carry object uid, 0 designates no carryObject; not applied here
	}

	public void setNetPlayerIf() {
		// Once matched, this loop is skipped. Remote players call it every Update until their guid
		// shows up in Network.connections.
		if (netPlayerIsValid) return;
		foreach (NetworkPlayer p2 in Network.connections)
		{
			if (p2.guid == netGuid) {
				netPlayer = p2;
				netPlayerIsValid = true;
				
				// Reverse map from network guid to player, filled only when a match is found.
				TheDeadLinger.tdl.playersByNetworkGuid[p2.guid] = this;//reverse map
				break;
			}
		}
	}
	
	public override void takeDamage(float d, float knockBackMeters, eDamageType t, WorldObject attacker, bool fromNetwork)
	{
		// A hit on a player this machine doesn't own is forwarded to its owner and applied there.
		// fromNetwork marks the forwarded copy so it isn't sent again.
		if (!isLocalOwnership && !fromNetwork) {
			if (Network.isClient || Network.isServer){
				// tbd standardize animal attack message..
                TakeDamageNetMsg msg = new TakeDamageNetMsg(attacker.uid, uid, d, knockBackMeters, t);
            
				TheDeadLinger.sendRPC(this, msg, "TakeDamageNetMsg");
				return;
			}
		}
		// Hits arriving here for a non-owned player only apply knockback. Health is changed only
		// by the owner.
		if (!isLocalOwnership) {
			takeKnockback(knockBackMeters, t, attacker);
			return;
		}

		PlayerInventory inv =  LocalPlayerManager.p.inventory;
		
		if (t == eDamageType.eDamageType_Bite) {
			float redBite = inv.getEquippedItemSumByAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_MELEE_DAMAGE_REDUCTION);
			// Reduction is a percentage sum from equipped items. For example, 30 turns a 10-point
			// bite into 7. A sum above 100 turns damage into healing.
			d = d * (100f - redBite)/100f;
		} else if (t == eDamageType.eDamageType_EmptyHand) {
			float redBash = inv.getEquippedItemSumByAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_MELEE_DAMAGE_REDUCTION);
			d = d * (100f - redBash)/100f;
		}
		if (!godMode) {
			hitPoints -= d;
			timeOfLastHit = Time.time;
		}
		
		// This is checked even in godMode, so a player already at 0 can still enter startDie.
		if (hitPoints <= 0)
		{
			startDie(t, attacker);
		}
		
		takeKnockback(knockBackMeters, t, attacker);
	}

	public override void takeKnockback(float knockBackMeters, eDamageType t, WorldObject attacker){
		return;
	}//takeKnockback
	
	public override void startDie(eDamageType t, WorldObject attacker)
	{
		DebugConsole.Log ("Player died. " + t);
		if (isLocalPlayer) {
			// The local motor is switched to fly mode so the dead body doesn't fall through
			// terrain.
			TDLInputController.Singleton.motor.ungroundedDueToFlyMode = true; //turn off ability to fall through terrain.
		}
		base.startDie(t, attacker);
		// The state is set before resetInfection and the chat message. Dying then runs its fade on
		// the next processState tick.
		this.setState(ePlayerState.ePlayerState_Dying);
		resetInfection();
		this.DeathReason = DeathReasonsLoader.getDeathReasonString(t);
		ChatNetMsg.createChatMsg(eChatChannel.eChatChannel_System, gamerTag + " has died.");
	}//startDie

	public void decayNoiseLevel() {
		// A start value of 0 means quiet, so the timer isn't advanced while nothing is decaying.
		if (noiseLevelStart == 0) return;
		noiseLevelTimeSinceLast += Time.deltaTime;
		if (noiseLevelTimeSinceLast >= 5) { //this many seconds and we're calm again.
			noiseLevel = 0;
			noiseLevelStart = 0;
		} else {
			// Linear fall-off over 5 s from noiseLevelStart * 5. For example, a noise of 2 gives
			// 10 at once, 6 after 2 s, and 0 at 5 s or once the level drops below 0.01.
			noiseLevel = noiseLevelStart * (5 - noiseLevelTimeSinceLast);
			if (noiseLevel < 0.01f) {
				noiseLevel = 0;
				noiseLevelStart = 0;
			}	
		}

		
	}

	public void addNoise(float dist) { //meters i assume
		// Louder noise replaces quieter noise, and any noise restarts the 5 s decay.
		if (noiseLevelStart < dist) {
			noiseLevelStart = dist;
		}
		noiseLevelTimeSinceLast = 0;
	}

	
	
	public override void Update()
	{
		base.Update();
		if (isLocalPlayer) {
			processState();
			setLowerBodyMotionFromOverallState();
			this.setAnimationFromMovementStyles();
			this.setHeadBobTargets();	// headbob UPDates the freelook script so belongs here in player code, but actually calling it means its "workign" and makes it "touchChanged" :(

			decayNoiseLevel();

			recoverHitPoints();
			recoverStamina();
			processHungerLevel();
			processInfectionState();

		} else {
			// make sure we know who our remote model is
			setNetPlayerIf();
			this.setAnimationFromMovementStyles();
		}
	}//Update

	public void processHungerLevel() {
		float prevHunger = hungerZeroToOne;

		if (fastHunger) {
			// Normal rate empties a full bar in 4680 s (78 minutes). fastHunger empties it in 60
			// s.
			hungerZeroToOne -= Time.deltaTime / 60.0f;
		} else {
			hungerZeroToOne -= Time.deltaTime / 4680.0f;
		}
		// Each warning plays only on the frame the value crosses its threshold. Only one warning
		// can play per frame because of the else-if chain.
		if (prevHunger > 0.05f && hungerZeroToOne <= 0.05f) {
			SfxScripts.PlaySfx("player_hungry1");
		} else if (prevHunger > 0.02f && hungerZeroToOne <= 0.02f) {
			SfxScripts.PlaySfx("player_hungry1");
		} else if (prevHunger > 0.01f && hungerZeroToOne <= 0.01f) {
			SfxScripts.PlaySfx("player_hungry1");
		}
		// Death fires only on the crossing into zero, not on every later frame below it.
		if (prevHunger > 0.0f && hungerZeroToOne <= 0.0f) {
			hitPoints = 0;
			startDie(eDamageType.eDamageType_Starved, this);
		}
	}

	public void processInfectionState() {
		// startInfection sets 0.5, so any value above 0.1 means infected and 0 means healthy.
		if (infectedTimeSec > 0.1f) {
			infectedTimeSec += Time.deltaTime;
			// Death at 720 s. hitPoints is zeroed first so the death reads as lethal to the rest
			// of the code.
			if (infectedTimeSec > 720f) { //12 minutes
				hitPoints = 0;
				timeOfLastHit = Time.time;
				startDie(eDamageType.eDamageType_Infection, this);
				resetInfection();
			} else if (!hasDoneSingleStumble && infectedTimeSec > 30f) {
				FreeLookScript.Singleton.setDizzyTimer(1.0f); //start with just a small stumble.
				hasDoneSingleStumble = true;
			} else if (infectedTimeSec > 600.0f && !isDizzy) {
				// scale goes from 0 at 600 s to 1 at 720 s, so the per-frame chance of a dizzy
				// spell rises from 0.25 % to 0.5 %. That chance is rolled every frame, so the
				// spell rate depends on frame rate.
				float scale = Mathf.Clamp01((infectedTimeSec - 600.0f) / 120.0f);				
				if (RandomGenerator.Singleton.nextFloatInRange(0,100) < (0.5 + 0.5 * scale)*0.5) { //50 during active symptoms
					lastDizzySpellTime = Time.time;
					FreeLookScript.Singleton.setDizzyTimer(RandomGenerator.Singleton.nextFloatInRange(2, 5.0f));
				}
			}
		} else {
			//recovery. Supposed to be an item that assists with these?
			float recovery = LocalPlayerManager.p.inventory.getCumulativeEquippedItemAttributeSum (eItemAttributeCode.ITEM_ATTRIBUTE_CODE_INFECTION_DIMINISH, -100, 100, 0.5f);
			if (recovery != 0) {
				recovery = recovery * Time.deltaTime / 60; //do at half speed
				addInfectionRiskRaw (-recovery);
			}
		}
	}

	public bool isDizzy {
		get { 
			return FreeLookScript.Singleton.isDoingDizzy;
		}
	}
	public void recoverHitPoints() {
		// Regeneration needs 6 s without a hit and hitPoints above 0, so a dead player never
		// regenerates. The rate is 2 points per second, about 50 s from 0 to 100.
		if (hitPoints < 100f && (Time.time - this.timeOfLastHit) > 6 && hitPoints > 0) //first few bits don't recover
		{
			//2 points per sec.  in 50 seconds, or so.
			hitPoints += Time.deltaTime * 100.0f /50.0f;
			if (hitPoints > 100f) {
				hitPoints = 100f;
			}
		}

		// Blur scales with missing health: 0 at 100 HP, 1 at 0 HP.
		TDLRadialBlur.SetSickLevel (1.0f - hitPoints/100f);
	}
	//--- stamina
	
	public void recoverStamina()
	{
		if (staminaRecoveryDelay > 0) {
			staminaRecoveryDelay -= Time.deltaTime;
			return;
		}
		if (staminaZeroToOne < 1) {
			// Recovers 0.2 per second, so an empty bar fills in 5 s once staminaRecoveryDelay has
			// run out.
			staminaZeroToOne += Time.deltaTime / 5;
			if (staminaZeroToOne > 1) {
				staminaZeroToOne = 1;
			}
		}
	}
	
	public void removeStamina(float stam) {
		staminaZeroToOne -= stam;
		staminaZeroToOne = Mathf.Clamp(staminaZeroToOne, 0, 1);
		// Any spend, even a zero one, postpones recovery by 3 s.
		staminaRecoveryDelay = 3.0f;
	}
	
	//--- end stamina
	
	//---
	
	/*  player state
	 *  -when spawning, play the spawn animation
	 *  -when dying, state goes to DEAD soon
	 *  -in controlled state, the upper and lower movements are controlled, allowing animation - bugbug not sure what this class does!! rest of control is handled by playerController c# code or something like that? which script?
	 *  
	 */
	
	//tick the player state forward.
	public void processState()
	{
		// Snapshot of the state before any handler runs. Handlers may call setState several times
		// within one tick, and only this snapshot is recorded below.
		startState = PState;
		
		switch (PState)
		{
		case ePlayerState.ePlayerState_Controlled:
			processStateControlled();
			break;
		case ePlayerState.ePlayerState_Acting:
			processStateActing();
			break;
		case ePlayerState.ePlayerState_Reloading:
			processStateReloading();
			break;
		case ePlayerState.ePlayerState_Rackbolt:
			processStateRackbolt();
			break;
		case ePlayerState.ePlayerState_Dead:
			processStateDead();
			break;
		case ePlayerState.ePlayerState_Dying:
			processStateDying();
			break;
		case ePlayerState.ePlayerState_Faint:
			processStateFaint();
			break;
		case ePlayerState.ePlayerState_Spawning:
			processStateSpawning();
			break;
		default:
			PState = ePlayerState.ePlayerState_Controlled;
			break;
		}
		// Recording the state as it was at the start of the tick makes FirstTickAfterStateChange
		// true on the tick after a change, so each handler sees its first tick exactly once.
		_lastProcessedPState = startState;
	}

	//returns true if this is the beginning of a state, runs each frame, only true for one frame.
	public bool FirstTickAfterStateChange {
		get {
			return _lastProcessedPState != PState;
		}
	}
	
	//goes into new state, start time set accordingly (doesn't run the state itself)
	public void setState(ePlayerState s)
	{
		// Setting the same state again does nothing and keeps the original start time. Use
		// restartCurrentState to restart the timer.
		if (PState != s)
		{
			PState = s;
			PStateStartTime = Time.time;
		}			
	}

	public void restartCurrentState() 
	{
		PStateStartTime = Time.time;
		// None never equals PState, so on the next tick FirstTickAfterStateChange is true again.
		// Reloading relies on this to replay its sound and clear hasReloadedABullet for each
		// bullet.
		startState = ePlayerState.ePlayerState_None; //so that tick doesnt' do 'to sameState' logic.
	}

	//how long we've been in this state
	public float stateAge
	{
		get
		{
			return Time.time - PStateStartTime;
		}
	}
	
	//--- states
	
	//state controlled, free control of all movements
	private void processStateControlled()
	{
		if (stateAge > 1.0f)
		{
			setState(ePlayerState.ePlayerState_Controlled);
		}
	}

	//state acting, limited actions like punching, activating, jumping, can be cancelled this way with damage or faint via movement state
	private void processStateActing()
	{
		if (testActing())
		{
			setState(ePlayerState.ePlayerState_Controlled);
		}
	}
	
	//state reloading, full until stun or is done, determined by item's animation and sound duration, essentially
	private void processStateReloading()
	{
		if (FirstTickAfterStateChange)
		{
			hasReloadedABullet = false;

			PlayerInventoryItem gun = LocalPlayerManager.p.inventory.getEquippedGun();
			SfxScripts.PlaySfx(gun, "reload");
		}


		// Each pass through this state loads at most one bullet, 0.3 s after entry. After 1 s the
		// state restarts while canReload holds, so a full reload costs about 1 s per bullet.
		if (stateAge > 0.3f && !hasReloadedABullet)	// we want to reload a single bullet here, adding to any others, and then we get snappier reloading from consecutive reload usage.
		{
			hasReloadedABullet = true; // ONLY PERFORM THE RELOAD ONCE EACH TIME THIS STATE IS ENTERED.

			// The state drops back to Controlled as soon as a bullet can't be loaded.
			if (LocalPlayerManager.p.inventory.reloadIf(false))
			{
				DebugConsole.Log("Reloaded 1 bullet.");
			} else {
				setState(ePlayerState.ePlayerState_Controlled);
			}
		}
		else if (stateAge > 1.0f && hasReloadedABullet)
		{
			// test if we're done, if not: repeat!
			if (LocalPlayerManager.p.inventory.canReload)
			{
				restartCurrentState();
			} else {
				setState(ePlayerState.ePlayerState_Controlled);
			}
		}
	}
	
	//state rackbolt, until the acting delay runs out
	private void processStateRackbolt()
	{
		if (testActing())
		{
			setState(ePlayerState.ePlayerState_Controlled);
		}
	}
	
	//state dead, controlled only by message queue .. so lets do a random spawn after a while if we don't get a respawn message
	private void processStateDead()
	{
		if (FirstTickAfterStateChange && isLocalPlayer)
		{
			CameraFade.thisInstance.StartFade(new Color(1f, 1f, 1f, 1f), 2);
		} 
		// Respawn happens 10 s after Dead begins. The position is picked from SteamGamerUid, so
		// createLocalPlayer must set that first.
		if (stateAge > 10)
		{
			setState(ePlayerState.ePlayerState_Spawning);
			wp = Scenario.Singleton.pickSemiRandomPlayerWorldPosition(SteamGamerUid, Scenario.eSpawnPositionStyle.eSpawnPositionStyle_Resurrecting);
			// The avatar is moved directly and the scenario block is registered before the next
			// tick, so the spawn area exists when Spawning ends.
			wp.setAltitude(1.0f);
			avatar.transform.position = wp.toClient();
			// make sure that we are at the recorded spot instead of some other random spot!!
			
			// STate reset
			hungerZeroToOne = 1.0f; // game starts with character full of nutrients.
			staminaZeroToOne = 1.0f; // no tiredness on respawn
			batteryZeroToOne = 1.0f; // no tiredness on respawn or low battery ...
			
			// Need to push our positions about instantly because otherwise they aren't getting created!
			ensureInScenarioBlock();
			ScenarioBlock block = Scenario.Singleton.findOrCreateScenarioBlock(wp);
			block.addTokenInterest(this);
			
		}
	}
	
	//state DYING, controlled only by message queue
	private void processStateDying()
	{
		if (FirstTickAfterStateChange && isLocalPlayer)
		{
			CameraFade.thisInstance.StartFade(new Color(0,0,0,1), 3);
		}
		if (stateAge > 3)
		{
			setState(ePlayerState.ePlayerState_Dead);
		}
	}
	
	//state faint, times out with movement but lets other movements play out
	private void processStateFaint()
	{
		if (stateAge > 1.0f)
		{
			setState(ePlayerState.ePlayerState_Controlled);
		}
	}
	
	//state spawning, no control, waits to resetHP to end state.
	private void processStateSpawning()
	{
		//when returning from death, fade back in:
		if (FirstTickAfterStateChange && isLocalPlayer && hitPoints <= 0.0f)
		{
			CameraFade.activateGUI();
			
			CameraFade.thisInstance.SetScreenOverlayColor(Color.white);
			CameraFade.thisInstance.StartFade(new Color(1,1,1,0), 5); 
		}
		
		// Control and full health are withheld until both the loading screen and the camera fade
		// are gone. This can hold the player in Spawning for longer than 1 s.
		if (stateAge > 1.0f && !LoadingScreen.visible && !CameraFade.visible)
		{
			hitPoints = 100.0f;
			setState(ePlayerState.ePlayerState_Controlled);
		}
	}
	
	public bool attackable
	{
		get
		{
			// Faint still counts as attackable even though inGameVisible excludes it.
			return this.hitPoints > 0.0f
				&& PState != ePlayerState.ePlayerState_Dead
					&& PState != ePlayerState.ePlayerState_Spawning
						&& PState != ePlayerState.ePlayerState_Dying;
		}
	}
	
	//determine if the player should be in game or have custom game logic behavior
	public bool inGameVisible
	{
		get
		{
			return this.hitPoints > 0.0f
				&& PState != ePlayerState.ePlayerState_Spawning
					&& PState != ePlayerState.ePlayerState_Faint
						&& PState != ePlayerState.ePlayerState_Dying
						 && PState != ePlayerState.ePlayerState_Dead;
		}
	}
	
	//determine if the player should be in game or have custom game logic behavior
	public bool shouldShowDeathScreen
	{
		get
		{
			return PState == ePlayerState.ePlayerState_Dead;
		}
	}
	
	//state dead only, includes countdown to resurrection
	public int surviveInSec
	{
		get
		{
			if (PState == ePlayerState.ePlayerState_Dying)
			{
				return 10;
			}
			if (PState == ePlayerState.ePlayerState_Dead)
			{
				// Shows 7 counting down to 0 over the first 7 s of the 10 s Dead period, and is
				// clamped to 0 after that.
				int r = (int)(7.0f - stateAge); //lets' make sure they can see their death screen?
				if (r > 7) return 7;
				if (r < 0) return 0;
				return r;
			}
			return 0;
		}
	}
	
	//
	// Beginning of an acting state
	//
	public void beginActing(float delaySec, eMovementStyle ms)
	{
		setState(ePlayerState.ePlayerState_Acting);
		actingDelay = delaySec;
		//tell avatar that, yo, he should punch now.  in here:

		if (isLocalPlayer) {
			TDLInputController.sendNext(); //bugbug, move input logic into this class and out of TDLInputController, but once it is sending keypresses..
		}

		// The style must be in moveStyleToChoices or this throws. Its isUpperBody flag decides
		// which half the acting state owns and which half testActing resets.
		AnimationChoices ac = moveStyleToChoices[ms];
		if (ac.isUpperBody) {
			upperMovementStyle = ms;
			actingIsLower = false;
		} else {
			lowerMovementStyle = ms;
			actingIsLower = true;
		}
	}
	
	//each frame, countdown?  Idea is to tick once a second I guess.
	public bool testActing()
	{
		// Counts down in seconds of frame time. On expiry only the half set by beginActing returns
		// to its default.
		actingDelay -= Time.deltaTime;
		//test if animation is done?  anis can be interrupted like this too- try
		if (actingDelay <= 0.0f)
		{
			actingDelay = 0.0f;
			if (actingIsLower) {
				lowerMovementStyle = eMovementStyle.eMovementStyle_L_Idle; // bugbug a replacement for 'targetAniState'
			} else {
				upperMovementStyle = eMovementStyle.eMovementStyle_None; // bugbug a replacement for 'targetAniState', like rifle ready or something.
			}
			return true;
		}
		return false;
	}
	public bool isActing
	{
		get
		{
			return PState == ePlayerState.ePlayerState_Acting;
		}
	}
	public void beginReloadTask()
	{
		setState(ePlayerState.ePlayerState_Reloading);
	}
	public void beginRackbolt()
	{
		// The delay is set before the magazine swap. The Rackbolt state is entered only if the
		// swap succeeded; otherwise only the click plays.
		actingDelay = 0.25f;
		//bugbug currently I also reload here- we are probably nice to do some logic
		if (LocalPlayerManager.p.inventory.swapMagazine())
		{
            SfxScripts.PlaySfx(LocalPlayerManager.p.inventory.getEquippedGun(), "reload");
			setState(ePlayerState.ePlayerState_Rackbolt);
		}
		else
		{
			SfxScripts.PlaySfx(LocalPlayerManager.p.inventory.getEquippedGun(), "click");
		}
	}

	public override bool updateInBuildingAndTerrainAndBiomeStateIf()
	{
		// Biome and terrain are refreshed only when the base class reports a change.
		if (!base.updateInBuildingAndTerrainAndBiomeStateIf()) { return false; }

		ScenarioBlock block = Scenario.Singleton.findOrCreateScenarioBlock(wp);
		eTerrainBiome b = block.vp.getBiomeOfWorldPoint(wp);
		eVPointType t = block.vp.m_type; //terrain
	
		currentBiome = b;
		currentTerrain = t;

		if (isLocalPlayer) { setAmbientSoundByBiomeAndTerrain(b, t); }

		return true;
	}

	public void setAmbientSoundByBiomeAndTerrain(eTerrainBiome b, eVPointType t)
	{
		string firstPart = "ambient";

		string biomePart = null;
		string terrainPart = null;

		string timePart = null;

		if (b == eTerrainBiome.Biome_AspenForest) { 
			biomePart = "aspen";
		} else if (b == eTerrainBiome.Biome_PineForest) {
			biomePart = "pine";
		} else if (b == eTerrainBiome.Biome_MixedForest) {
			biomePart = "mixed";
		} else if (b == eTerrainBiome.Biome_MapleForest) {
			biomePart = "maple";
		} else if (b == eTerrainBiome.Biome_RockLands) {
			biomePart = "rockland";
		} else if (b == eTerrainBiome.Biome_City) {
			biomePart = "city";
		} else if (b == eTerrainBiome.Biome_FarmLand) {
			biomePart = "farmland";
		} else if (b == eTerrainBiome.Biome_Grassland) {
			biomePart = "grassland";
		} else if (b == eTerrainBiome.Biome_Prison) {
			biomePart = "prison";
		} else if (b == eTerrainBiome.Biome_Suburban) {
			biomePart = "suburban";
		} else if (b == eTerrainBiome.Biome_Town) {
			biomePart = "town";
		} 


		if (t == eVPointType.VPT_TERRAIN_FLAT) {
			terrainPart = "flat";
		} else if (t == eVPointType.VPT_TERRAIN_FOOTHILLS) {
			terrainPart = "foothills";
		} else if (t == eVPointType.VPT_TERRAIN_HILLS) {
			terrainPart = "hills";
		} else if (t == eVPointType.VPT_TERRAIN_MOUNTAIN) {
			terrainPart = "mountains";
		} else if (t == eVPointType.VPT_TERRAIN_PEAKS) {
			terrainPart = "peaks";
		} else if (t == eVPointType.VPT_TERRAIN_PLAINS) {
			terrainPart = "plains";
		} else if (t == eVPointType.VPT_TERRAIN_SEA) {
			terrainPart = "sea";
		}


		// Only the 8–10 window of UniStorm's timeOfDay selects the day variant. Every other hour
		// plays the night one.
		if (UniStormWeatherSystem_C.Instance.timeOfDay > 8f && UniStormWeatherSystem_C.Instance.timeOfDay < 10f) {
			timePart = "day"; 
		} else {
			timePart = "night";
		}

		string key = null;
		// Keys are tried from most to least specific: biome+terrain+time, then biome+time, then
		// biome, then terrain+time, then terrain, then plain "ambient". The first key that exists
		// is played.
		if (biomePart != null && terrainPart != null) {
			key = firstPart + "_" + biomePart + "_" + terrainPart + "_" + timePart;
			if (AudioController.IsValidAudioID(key)) {
				// Each key is started only if it isn't already playing, so calling this every
				// update doesn't restart the loop.
				if (! AudioController.IsPlaying(key)) {
					AudioController.Play(key);
				}
				return;
			}
		}
		if (biomePart != null) {
			key = firstPart + "_" + biomePart + "_" + timePart;
			if (AudioController.IsValidAudioID(key)) {
				if (! AudioController.IsPlaying(key)) {
					AudioController.Play(key);
				}
				return;
			}
			key = firstPart + "_" + biomePart;
			if (AudioController.IsValidAudioID(key)) {
				if (! AudioController.IsPlaying(key)) {
					AudioController.Play(key);
				}
				return;
			}
		} 
		if (terrainPart != null) {
			key = firstPart + "_" + terrainPart + "_" + timePart;
			if (AudioController.IsValidAudioID(key)) {
				if (! AudioController.IsPlaying(key)) {
					AudioController.Play(key);
				}
				return;
			}
			
			key = firstPart + "_" + terrainPart;
			if (AudioController.IsValidAudioID(key)) {
				if (! AudioController.IsPlaying(key)) {
					AudioController.Play(key);
				}
				return;
			}
		}

		//default..
		key = firstPart;
		//just play it to get the zoo initial ambient sound
		if (AudioController.IsValidAudioID(key)) {
			if (! AudioController.IsPlaying(key)) {
				AudioController.Play(key);
			}
		}

	}//setAmbientSoundByBiomeAndTerrain

	public void setAnimationFromMovementStyles()
	{
		//pull animator informatino.
		if (isLocalPlayer) {
			setAnimationFromMovementStylesLocalPlayer(); //probably has fparms
		} else {
			setAnimationFromMovementStylesRemotePlayer();
		}
	} // setAnimationFromMovementStyles
	
	public void setAnimationFromMovementStylesRemotePlayer()
	{
		if (!avatar) {
			return;
		}
		if (!animatorObject) {
			animatorObject = avatar.GetComponentInChildren<Animator>();
			if (!animatorObject) {
				return;
			}
		}
		
		eMovementStyle desiredMovementStyle = lowerMovementStyle;

		// Upper body wins only on strictly higher priority. A tie goes to the lower-body style.
		if ( moveStyleToChoices[upperMovementStyle].priority > moveStyleToChoices[lowerMovementStyle].priority) {
			desiredMovementStyle = upperMovementStyle;
		}
		
		// The animator is driven only when the chosen style changes, so a looping clip isn't
		// restarted every frame.
		if (desiredMovementStyle != _currentMovementStyle) {
			_currentMovementStyle = desiredMovementStyle;
			AnimationChoices movementStyleChoices = moveStyleToChoices[desiredMovementStyle];
			// The seed depends only on uid and the scenario seed, so the same player and style
			// give the same choice on every machine.
			AnimationChoice specificAnimation = movementStyleChoices.getRandomChoice((uid + (int)(Scenario.Singleton.seed)) & int.MaxValue);
			//when the animation repeats, should create a new seed here.
			if (debug_text_script.d_player) {
				Debug.Log ("uid=" + uid + " Switch movement state to " + desiredMovementStyle 
						+ "  Key " + movementStyleChoices.animationKey 
						+ "  animation " + specificAnimation.animationName 
						+" Int: " + animatorObject.GetInteger("DesiredStateInt")
						+" ==> " + specificAnimation.mecanimStateNumber);
			}
			animatorObject.SetInteger("DesiredStateInt", specificAnimation.mecanimStateNumber);
		}
	}//setAnimationFromMovementStatesRemote

	public void setAnimationFromMovementStylesLocalPlayer() {
		if (! avatar) { return; }

		// fparms and animatorObject are cached after the first successful lookup.
		// DestroyGameObject clears animatorObject so it is looked up again.
		if (! fparms) {
			Transform t = FPArmsManager.Instance.gameObject.transform;
			if (t) {
				fparms = t.gameObject;
				if (! fparms) { 
					return; 
				}
			} else { return; }
		}

		if (! animatorObject) {
			animatorObject = fparms.GetComponent<Animator>();
			if (!animatorObject) {
				return;
			}
		}

		eMovementStyle desiredMovementStyle = lowerMovementStyle;
		
		// Same choice rule as the remote path, but driving the first-person arms animator.
		if ( moveStyleToChoices[upperMovementStyle].priority > moveStyleToChoices[lowerMovementStyle].priority) {
			desiredMovementStyle = upperMovementStyle;
		}

		if (desiredMovementStyle != _currentMovementStyle) {
			_currentMovementStyle = desiredMovementStyle;
			AnimationChoices movementStyleChoices = moveStyleToChoices[desiredMovementStyle];
			AnimationChoice specificAnimation = movementStyleChoices.getRandomChoice((uid + (int)(Scenario.Singleton.seed)) & int.MaxValue);
			//when the animation repeats, should create a new seed here.
			if (debug_text_script.d_player) {
				Debug.Log ("Switch movement state to " + desiredMovementStyle 
					+ "  Key " + movementStyleChoices.animationKey 
					+ "  animation " + specificAnimation.animationName 
					+" Int: " + animatorObject.GetInteger("DesiredStateInt")
					+" ==> " + specificAnimation.mecanimStateNumber);
			}
			animatorObject.SetInteger("DesiredStateInt", specificAnimation.mecanimStateNumber);
		}
	} //setAnimationFromMovementStatesLocal

	private bool isAnimationLooping() { // this doesn't work yet; might need to be "least"
		Animator anim = animatorObject;
		if (anim != null)
		{
			AnimatorStateInfo animState = anim.GetCurrentAnimatorStateInfo(0);
			if (animState.loop) { return true; }
		}
		return false;
	}

	public void setLowerBodyMotionFromOverallState()
	{
		// snap out of "falling" into "idle" or "movement" state..(going to need a "climbing" state too!)

		if (lowerMovementStyle == eMovementStyle.eMovementStyle_L_RollOut || 
				lowerMovementStyle == eMovementStyle.eMovementStyle_L_Kick) {
			return; //similarly, let them play out
		}

		if (! avatar) { return; }
		TDLCharacterMotor cc = avatar.GetComponent<TDLCharacterMotor>();
		if (cc == null) { return; }
		if (cc.cClimbing) {
			lowerMovementStyle = eMovementStyle.eMovementStyle_L_Climb;
			return;
		}
		else if (!cc.grounded) {
			lowerMovementStyle = eMovementStyle.eMovementStyle_L_Fall;
			return;
		}
		else if (cc.inputMoveDirection.sqrMagnitude < 0.01f) {
			lowerMovementStyle = eMovementStyle.eMovementStyle_L_Idle;
			return;
		}


		Quaternion inverseRotation = Quaternion.Inverse(avatar.transform.rotation);
		Vector3 headRelativeRequestVector = inverseRotation * cc.inputMoveDirection;
		headRelativeRequestVector.y = 0f;

		// The angle is in degrees from the avatar's facing: 0 is forward, positive is right, ±180
		// is back. The 39–40 overlap is taken by the forward branch first.
		float inputAngle =  Mathf.Atan2(headRelativeRequestVector.x, headRelativeRequestVector.z) * Mathf.Rad2Deg;
		debugMoveAngle = inputAngle; //for debugDrawing

		// Within 40 degrees of forward is walk or sprint, out to 135 degrees is strafe, and beyond
		// that is back-pedal.
		if (Mathf.Abs (inputAngle) < 40) {
			if (cc.sprint) {
				lowerMovementStyle = eMovementStyle.eMovementStyle_L_Sprint;
			} else {
				lowerMovementStyle = eMovementStyle.eMovementStyle_L_Walk;
			}
		} else if (inputAngle > 39 && inputAngle < 135) {
			lowerMovementStyle = eMovementStyle.eMovementStyle_L_StrafeRight;
		} else if (inputAngle < -39  && inputAngle > -135) {
			lowerMovementStyle = eMovementStyle.eMovementStyle_L_StrafeLeft;
		} else { //inputAngle was > 135 || < -135
			lowerMovementStyle = eMovementStyle.eMovementStyle_L_BackPedal;
		}
	}

	private void setHeadBobTargets() {
		if (! avatar) { return; }
		TDLCharacterMotor cc = avatar.GetComponent<TDLCharacterMotor>();
		if (cc == null) { return; }

		// Head-bob amplitude follows current speed, and breath rate rises as stamina drops.
		FreeLookScript.Singleton.setDesiredHeadBobAmplitude(getSpeed());


		//desired breath..
		FreeLookScript.Singleton.setDesiredBreathRate (1.0f - staminaZeroToOne); 
	}


	private void startInfection() {
		if (godMode) { 
			return; 
		}
		// The start value is 0.5 rather than 0 so that processInfectionState's above-0.1 test
		// treats the player as infected.
		this.infectedTimeSec = 0.5f; //seconds.  start of infection
		hasDoneSingleStumble = false;
	}

	private void resetInfection() {
		this.infectedTimeSec = 0f;
		this.infectionRiskZeroToOnehundred = 0.1f;
		hasDoneSingleStumble = false;
	}

	public void addInfectionRiskRaw(float r)
	{
		infectionRiskZeroToOnehundred += r;
		// Risk is kept within 0.1 to 100. 0.1 is also the value resetInfection restores.
		if (infectionRiskZeroToOnehundred > 100.0f) {
			infectionRiskZeroToOnehundred = 100.0f;
		} else if (infectionRiskZeroToOnehundred < 0.1f) {
			infectionRiskZeroToOnehundred = 0.1f;
		}
	}

	public void addInfectionRiskWithMods(float r)
	{
		//%reduce based on armor and items
		float fracFromItems = LocalPlayerManager.p.inventory.getCumulativeEquippedItemAttributeSumFracReduce(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_INFECTION_REDUCTION, -100, 100, 1.0f);
		addInfectionRiskRaw (r * fracFromItems);
	}
};
