using UnityEngine;
using System;

/// <summary>
/// Singleton for the local player. It holds identity, the cursor target, FOV state and the
/// incremental near-part scan.
/// </summary>
public class LocalPlayerManager : MonoBehaviour {


	private static LocalPlayerManager _singelton;

	public static LocalPlayerManager p
	{
		get { return _singelton;}
	}
	public static bool NoPlayer
	{
		// True until both the manager and its tdlPlayer exist. Check it before touching
		// p.tdlPlayer.
		get { return _singelton == null || _singelton.tdlPlayer == null;}
	}

	[NonSerialized]
	public string gamerTag = "NoName";
	[NonSerialized]
	public ulong steamUid =0;

	//usually the same as tdlPlayer.inventory
	[NonSerialized]
	public PlayerInventory inventory = new PlayerInventory();
	
	public void Awake()
	{
		// A second instance only logs an error and still replaces the singleton.
		if(_singelton!=null)
		{
			DebugConsole.Assert(false, "Multiple LocalPlayerManagers at once??????");
			Debug.LogError("Multiple LocalPlayerManagers at once??????");
		}
		_singelton = this;
		SpiralGenerator.makeCoords();
	}



	//we need our player to have a point of focus on screen, and may also like to know what they are aiming at if that is a usable item, or if the crosshair should be able to lock on to it.
	//target focus will be a continuous variable.
	[NonSerialized]
	public WorldObject cursorTarget;


	//We know that this thing has hp and position, so we don't search every frame to find out for shooting/focus purposes.
	[NonSerialized]
	public Hittable cursorTargetHittable;
	[NonSerialized]
	public Moveable cursorTargetMoveable;
	[NonSerialized]
	public UnityEngine.GameObject cursorTargetGameObject;

	[NonSerialized]
	public bool cursorTargetIsHeadShot;


	//If this player has grabbed a door, this is the script that can inform the local door object to override.
	[NonSerialized]
	public DoorCollisionHandler grabedDoorScript;
	
	//this is where we render all of our players from.
	[NonSerialized]
	public Camera localCamera;

	[NonSerialized]
	public Camera weatherCamera;
	
	
	[NonSerialized]
	public TDLPlayer tdlPlayer;
	[NonSerialized]
	public GameObject avatar;

	
	

	
	
	
	public float weaponFov = 50f;
	
	[TooltipAttribute("A normal scope field of view. (40)")]
	public float scopeFov = 40f;
	[TooltipAttribute("A wider ironsight field of view. (60)")]
	public float ironsightFov = 60f;
	[TooltipAttribute("The usual player's field of view. (85)")]
	public float normalFov = 85f;
	
	[NonSerialized]
	public bool aimDownSights;
	[NonSerialized]
	public bool aimDownSightsIron;
	
	
	private bool lastAimDownSights;
	private bool lastAimDownSightsIron;
	
	
	
	private int nearScanXIdx = 0;
	private int nearScanZIdx = 0;
	private int scenarioBlockDxIdx = 0;
	private int scenarioBlockDzIdx = 0;
	
	
	/// <summary>
	/// Per-call work budget for checkSomeNearParts. Each block lookup costs 0.1, plus whatever
	/// CheckSome reports.
	/// </summary>
	private static readonly float MAX_NEAR_WORK = 60;
	
	
	
	void Start () {
		
			
		
		
	}
	
	/// ///////////////////////////////////////////////////////////////////////////////////////////////////////////////
	//Typically called and processed once per frame during the Update function.
	void Update () {
		
		
	
		
		
		//maintain parts adjacent to player
		checkSomeNearParts();
		ensureADSMode(false);
		
		if(tdlPlayer!=null)
			tdlPlayer.ensureInScenarioBlock();
		
		//handles client-side only camera fog settings
		setupCameraFogAndSuch ();
		
		
		
		
		
		
		
	}
	
	
	void setupCameraFogAndSuch()
	{
		RenderSettings.fogColor = UniStormWeatherSystem_C.Instance.fogScript.globalFogColor;
		RenderSettings.fogStartDistance = 30;
		// Fog ends half a block beyond the farthest block ring. For example, farBlockCount 3 gives
		// 3.5 block sizes.
		RenderSettings.fogEndDistance = (SpiralGenerator.farBlockCount * ScenarioBlock.BLOCK_SIZEF) + ScenarioBlock.HALF_BLOCK_SIZEF;
		
	}
	
	static int setFogChoiceByTime_calls = 0;

	private void setFogChoiceByTime( Color morning, Color day, Color evening, Color night )
	{
		
		
		
		setFogChoiceByTime_calls++;
		
		
		
		// The comparisons are strict, so times of exactly 4, 6 or 8 fall through to day.
		if( UniStormWeatherSystem_C.Instance.timeOfDay < 4.0f )
		{
			RenderSettings.fogColor = night;
		}
		else if( UniStormWeatherSystem_C.Instance.timeOfDay > 4.0f && UniStormWeatherSystem_C.Instance.timeOfDay < 6.0f )
		{
			RenderSettings.fogColor = evening;
		}
		else if( UniStormWeatherSystem_C.Instance.timeOfDay > 6.0f && UniStormWeatherSystem_C.Instance.timeOfDay < 8.0f )
		{
			RenderSettings.fogColor = morning;
		}
		else
		{
			RenderSettings.fogColor = day;
		}
	}
	
	
	//This function incrememnts the near scan.
	//return false if we cannot increment any farther because we have scanned the whole area.
	bool incNearScanScenarioBlockIdxs()
	{
		// Walks a 9 by 9 grid of block offsets from -4 to 4, row by row. It returns false after
		// the last cell with both offsets reset to -4. Since both start at 0, the first pass only
		// covers rows from z offset 0 on.
		scenarioBlockDxIdx++;
		if(scenarioBlockDxIdx > MAX_NEAR_SCAN_SCENARIO_BLOCK_IDX)
		{
			scenarioBlockDxIdx = -MAX_NEAR_SCAN_SCENARIO_BLOCK_IDX;
			//increment the next row,jump back
			scenarioBlockDzIdx++;
			if(scenarioBlockDzIdx > MAX_NEAR_SCAN_SCENARIO_BLOCK_IDX)
			{
				//manage the fact that we wrapped around properly.
				scenarioBlockDzIdx = -MAX_NEAR_SCAN_SCENARIO_BLOCK_IDX;
				return false;
			}
		}
		return true;
	}
	
	static readonly int MAX_NEAR_SCAN_SCENARIO_BLOCK_IDX = 4;
	//scan a few pieces near us and see if they need re-physicing.
	public void checkSomeNearParts()
	{
		if(tdlPlayer == null || tdlPlayer.ownerBlock == null)
			return;
		
		float wor = 0;
		// Scan indices persist across frames, so each call resumes where the last stopped. A
		// completed 9 by 9 pass returns early even with budget left.
		while(wor < MAX_NEAR_WORK)
		{
			ScenarioBlock scn = Scenario.Singleton.findScenarioBlock(tdlPlayer.ownerBlock.m_x + scenarioBlockDxIdx, tdlPlayer.ownerBlock.m_z + scenarioBlockDzIdx);
			wor+=0.1f;
			//if that's not a real block, just skip on after that;
			while(scn == null)
			{
				wor+=0.1f;
				nearScanXIdx = 0;
				nearScanZIdx = 0;
				if(!incNearScanScenarioBlockIdxs())
				{
					return;
				}
				//we'll just move onto one that is valid.
				scn = Scenario.Singleton.findScenarioBlock(tdlPlayer.ownerBlock.m_x + scenarioBlockDxIdx, tdlPlayer.ownerBlock.m_z + scenarioBlockDzIdx);
			}
			
			
			wor+= scn.nearSmallParts[nearScanZIdx, nearScanXIdx].CheckSome(20);
			
			// Advance to the next part only while this call's work is under 20. Past that, the
			// same part is checked again until the budget of 60 runs out.
			if(wor < 20)
			{
				//go to the next possible thing in the loop.
				nearScanXIdx++;
				//wrap error
				if(nearScanXIdx >= ScenarioBlock.NEAR_BLOCK_COUNT)
				{
					nearScanXIdx = 0;
					nearScanZIdx++;
					if(nearScanZIdx >= ScenarioBlock.NEAR_BLOCK_COUNT)
					{
						nearScanZIdx =0;
						//WRAP AROUND AND DON'T GO ANY FARTHER!
						if(!incNearScanScenarioBlockIdxs())
						{
							return;
						}
					}
				}
			}
		}
	}
	
	
	public void informPartAdded(WorldObject o)
	{
		if(!o.avatar)
		{
			// Instantiate only when not yet shown. Near-flagged entities also need to be within
			// the near-part distance cutoff of the player.
			if(!o.entity.nearFlag || o.wp.distFlatToSquared(p.tdlPlayer.wp) < NearPartList.playerDistCutoffSquared)
			{
				//it can happen if our entity quaternion rotation is zero.
				if( o.rot.x*o.rot.x+ o.rot.y*o.rot.y+ o.rot.z*o.rot.z+ o.rot.w*o.rot.w < 0.01f)
				{
					Debug.Log("Invalid Quaternion.");
				}
				bool interactive = false;
				o.avatar = o.InstantiateGameObject( ref interactive);
			}
		}
		
	}
	public void informPartRemoved(WorldObject o)
	{
		if(o.avatar)
		{
			o.DestroyGameObject();
		}
	}
	
	
	
	public void toggleSightMode()
	{
		aimDownSights = !aimDownSights;
	}
	public void ensureADSMode(bool forceSet)
	{
		//ensure is sort of a lazy function that will skip while method call if it doesn't need changed.
		if(!forceSet &&(lastAimDownSights == aimDownSights && lastAimDownSightsIron == aimDownSightsIron))
			return;
		
		lastAimDownSights = aimDownSights;
		lastAimDownSightsIron = aimDownSightsIron;
		
		
		if(aimDownSights)
		{
			//use the current gun's scope info.
			PlayerInventoryItem cg = inventory.getEquippedGun();
			// Aiming with no equipped gun falls back to the normal FOV.
			if(cg!= null)
			{
				int scp = cg.lootEntry.scope;
				//1 --> casual iron sights or other weapon, 2-> assault / rifle scope, 3 --> high power scope.
				if(aimDownSightsIron || scp < 2)
					InGameHud.thisInstance.setFovGradual(ironsightFov,0.2f);
				else
					InGameHud.thisInstance.setFovGradual(scopeFov,0.3f);
			}
			else
			{
				InGameHud.thisInstance.setFovGradual(normalFov,0.1f);
			}

		}
		else
		{
			InGameHud.thisInstance.setFovGradual(normalFov,0.1f);
		}
	}
	
	
	//when an item is equipped we need to be made aware of it; in our case we only pay attention to the right hand weapon.
	public void itemEquipped(eEquipmentSlotType slot, PlayerInventoryItem item)
	{
		// With no arms manager present, equip events are ignored.
		if(!FPArmsManager.Instance)
			return;
		if(slot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT)
		{
			
			FPArmsManager.Instance.itemEquipped(slot, item);
		}
		
	}
	public void itemUnEquipped(eEquipmentSlotType slot, PlayerInventoryItem item)
	{
		if(!FPArmsManager.Instance)
			return;
		if(slot == eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT)
		{
			FPArmsManager.Instance.itemUnEquipped(slot, item);
		}
		
	}
	
	
}
