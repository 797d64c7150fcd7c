/*
 * Draws a debug overlay on each GUI pass from whichever static d_ toggles are set, plus up to two
 * timed messages. Other code sets the toggles directly or calls the showTemporaryString methods,
 * which need Awake to have stored the instance first. OnGUI appends one section per enabled toggle
 * in a fixed order. It then draws the text twice, a light copy offset by one pixel over a dark
 * one, so the dark copy reads as a shadow. The version text is drawn on every pass, even when the
 * overlay is empty.
 */
using System;
using UnityEngine;

public class debug_text_script : MonoBehaviour
{
	public static debug_text_script Instance = null;

	/// <summary>
	/// Recomputed in every OnGUI call, so a value set from outside does not last.
	/// </summary>
	public static bool debugTextVisible = false;

	public static bool d_pos = false;
	public static bool d_player = false;
	public static bool d_time = false;
	public static bool d_stats = false;
	public static bool d_threads = false;
	public static bool d_net = false;

	/// <summary>
	/// Arguments 0-2 are the position, 3 the heading, 4 the terrain altitude and 5-6 the block's
	/// biome and type; the pattern ######0.00 prints 12.3456 as 12.35.
	/// </summary>
	private readonly string d_pos_format = "Player Position: {0:######0.00} {1:######0.00} {2:######0.00}\n        Heading: {3:###0.0}\n        (terrain calc altitude {4})\n        Biome {5} {6}\n";

	[System.NonSerialized]
	public string temporaryDisplayString = null;
	/// <summary>
	/// Seconds left for the first temporary string; the string is shown only while this stays above
	/// zero.
	/// </summary>
	private float temporaryDisplayStringTimeLeft = 0.0f;
	[System.NonSerialized]
	public string temporaryDisplayString2 = null;
	private float temporaryDisplayStringTimeLeft2 = 0.0f;

	/// <summary>
	/// Replaces any message still showing; a duration of zero or less shows nothing.
	/// </summary>
	public static void showTemporaryString (string s, float duration)
	{
		Instance.temporaryDisplayString = s;
		Instance.temporaryDisplayStringTimeLeft = duration;
	}
	
	public static void showTemporaryString2 (string s, float duration)
	{
		Instance.temporaryDisplayString2 = s;
		Instance.temporaryDisplayStringTimeLeft2 = duration;
	}

	public Rect textAreaRect = new Rect(3,30,900,900);
	public Color textColor = Color.white;
	public Color textColorBack = Color.black;
	public int GuiDepth = 1;

	void Awake ()
	{
		debug_text_script.Instance = this;
	}
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	void OnGUI () 
	{
		GUI.depth = GuiDepth;
		TDLMenuCommon.thisInstance.showVersion ();
		// Any set toggle or unexpired timer turns the overlay on; otherwise OnGUI returns before
		// building any text.
		debugTextVisible = d_pos || d_time || d_net || d_stats || d_player || d_threads || temporaryDisplayStringTimeLeft > 0.0f || temporaryDisplayStringTimeLeft2 > 0.0f;

		if (debugTextVisible == false)
			return;


		string debugText = string.Empty;
		Color savedColor = GUI.contentColor;
		
		if (d_pos) {
			if (LocalPlayerManager.p.tdlPlayer != null) {
				// The block is looked up from the player's world position, read for its biome and
				// type, and its own ToString is appended after the formatted line.
				ScenarioBlock sb = Scenario.Singleton.findScenarioBlock (LocalPlayerManager.p.tdlPlayer.wp);
				debugText += string.Format (d_pos_format, 
					LocalPlayerManager.p.tdlPlayer.wp.x, LocalPlayerManager.p.tdlPlayer.wp.y, LocalPlayerManager.p.tdlPlayer.wp.z,
					LocalPlayerManager.p.tdlPlayer.rot.eulerAngles.y, Scenario.Singleton.getDebugAltitude (LocalPlayerManager.p.tdlPlayer.wp), sb.vp.m_biome.ToString (), sb.vp.m_type);
				debugText += "ScenarioBlock: " + sb;
			} else {
				debugText += "No Player\n";
			}

			// Applies only inside a building's waypoint zone; the building is found by uid, and
			// the id of the nearest waypoint is listed, or (null) when none is found.
			if (LocalPlayerManager.p.tdlPlayer != null && LocalPlayerManager.p.tdlPlayer.isInBuildingWaypointZone) {
				Building building = WorldObject.findWorldObjectByUid (LocalPlayerManager.p.tdlPlayer.currentBuildingWaypointZoneUid) as Building;
				if (building != null) {
					WaypointData waypoint = building.entity.waypointSet.findNearestWaypoint (LocalPlayerManager.p.tdlPlayer.wp, building, 0, false);
					if (waypoint == null) {
						debugText += " Nearest Waypoint: (null)\n";
					} else {
						debugText += " Nearest Waypoint: " + waypoint.uniqueId + "\n";
					}
				}
			}
        }
        
        if (d_threads && ScenarioBlockThreads.Singleton != null) {
        	debugText += "\nThreads: Backlog " + ScenarioBlockThreads.Singleton.getQueueTotal() + 
        	"  Sum " + ScenarioBlockThreads.Singleton.pushTotal;
		}
		
		if (d_time) {
		  	debugText += "\ntime " + Time.time + "\n";
        }
        
  		if (d_net) {
  			debugText += "\nNetwork:\n";
  			debugText += "   Player Updates: Send=" + PlayerUpdateNetMsg.PlayerUpdateNetMsgSendCount + " Recv=" + PlayerUpdateNetMsg.PlayerUpdateNetMsgReceiveCount + "\n";
  			debugText += "   Zombie Updates: Send=" + ZombieUpdateNetMsg.sends + " Recv=" + ZombieUpdateNetMsg.receives + "\n";
			// Each connection shows its gamer tag when its guid is in playersByNetworkGuid,
			// otherwise [Unknown], followed by its average and last ping.
			foreach (NetworkPlayer np in Network.connections) {
				string tag = "[Unknown]";
				if (TheDeadLinger.tdl.playersByNetworkGuid.ContainsKey(np.guid)) {
					TDLPlayer player = TheDeadLinger.tdl.playersByNetworkGuid[np.guid];
					tag = player.gamerTag;
				}
      			debugText += "   Player " + tag + " Ping=" + Network.GetAveragePing(np) + " (" + Network.GetLastPing(np) + ")\n";
			}
  			debugText += "   NAT: " + Network.natFacilitatorIP + " Proxy: " + Network.proxyIP + "\n";
  			debugText += "   Net Time: " + Network.time + "\n";

  			debugText += "Net Packet Source, Count, and Sum (toggle with d_rpc)\n";
  			// Each key of sendRPCCounts is also read from sendRPCSum to print the count and the
  			// sum side by side.
  			foreach (String s in TheDeadLinger.sendRPCCounts.Keys) {
  				debugText += "  " + s + " " + TheDeadLinger.sendRPCCounts[s] + " " + TheDeadLinger.sendRPCSum[s] + "\n";
  			}
  		}
  		
  		if (d_stats) {
  			int enabledZedCount = 0;
  			// Counts zombies whose avatar has an active ZombieGameObject, and world objects whose
  			// rigidbody is awake.
  			foreach (Zombie z in Zombie.allZombies) {
  				if (z.avatar) {
  					ZombieGameObject zgo = z.avatar.GetComponent<ZombieGameObject>();
  					if ((zgo != null) && (zgo.isActive)) {
  						enabledZedCount++;
  					}

  				}
  			}
  			
  			int physicsCount = 0;
  			foreach (WorldObject wo in WorldObject.all.Values) {
  				if (wo.avatar && wo.avatar.rigidbody && !wo.avatar.rigidbody.IsSleeping()) {
  					physicsCount++;
  				}
  			}
  			
  			debugText += "\nStats: World Objects " + WorldObject.all.Count +
  			",  Game Objects " + WorldObject.globalGameObjectCount + " Active Physics Objects: " + physicsCount +
  			"\n,  Zombies " + Zombie.allZombies.Count + ",  enabled Zeds " + enabledZedCount + "\n";
  			debugText += "   Houses " + BuildingContentGen.houseCount + "\n";
  			debugText += "   Zombie Rays " + ZombieGameObject.zombieRaySolves + "\n";
  		}

  		if (d_player && LocalPlayerManager.p.tdlPlayer != null) {
			// Hunger and stamina are scaled to percent, so 0.42 shows as "42.0".
			debugText += "Player: HP=" + LocalPlayerManager.p.tdlPlayer.hitPoints.ToString("##0.0") +
					"  Hunger=" + (LocalPlayerManager.p.tdlPlayer.hungerZeroToOne * 100.0f).ToString("##0.0") +
					"  Stamina=" + (LocalPlayerManager.p.tdlPlayer.staminaZeroToOne * 100.0f).ToString("##0.0") +
					"  Infect Prob=" + LocalPlayerManager.p.tdlPlayer.infectionRiskZeroToOnehundred.ToString("##0.0") +
  					" Time=" + LocalPlayerManager.p.tdlPlayer.infectedTimeSec.ToString("##0.0");
  			debugText += "\n Upper: " + LocalPlayerManager.p.tdlPlayer.upperMovementStyle + " Lower: " + LocalPlayerManager.p.tdlPlayer.lowerMovementStyle;
  			debugText += " Move Angle: " + LocalPlayerManager.p.tdlPlayer.debugMoveAngle + " Speed: " + LocalPlayerManager.p.tdlPlayer.getSpeed () + " Velocity: " + LocalPlayerManager.p.tdlPlayer.getVelocity ();
  			debugText += "\n";
  		}
		
		if (temporaryDisplayStringTimeLeft > 0.0f) {
			// The timer counts down in OnGUI, which can run more than once per frame, so only the
			// Repaint pass, which comes once a frame, counts.
			if (Event.current.type == EventType.Repaint)
				temporaryDisplayStringTimeLeft -= Time.deltaTime;
		  	debugText += temporaryDisplayString + "\n";
		}

		// The second slot works like the first, so two messages with different durations can show
		// together.
		if (temporaryDisplayStringTimeLeft2 > 0.0f) {
			if (Event.current.type == EventType.Repaint)
				temporaryDisplayStringTimeLeft2 -= Time.deltaTime;
		  	debugText += temporaryDisplayString2 + "\n";
		}

		// The dark copy is drawn at the rect itself and the light copy one pixel right and down;
		// restoring the saved color keeps later GUI code unaffected.
		GUI.contentColor = textColorBack;
		GUI.Label (textAreaRect, debugText);
		
		GUI.contentColor = textColor;
		Rect t = new Rect(textAreaRect.x +1, textAreaRect.y +1, textAreaRect.width, textAreaRect.height);
		GUI.Label (t, debugText);
		GUI.contentColor = savedColor;

	}
}
