using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ZombieGameObject : MonoBehaviour
{
	public enum eZombieTargetType
	{
		eZombieTargetType_None,
		eZombieTargetType_Terrain,
		eZombieTargetType_Obstacle,
		eZombieTargetType_Player,
		eZombieTargetType_Zombie,
		eZombieTargetType_Door,
		eZombieTargetType_WindowBlind,
		eZombieTargetType_Window,
		eZombieTargetType_Board
	};

	public static float DEFAULT_VERT_OFFSET = 0.93f;
	public static float MIN_PLAYER_APPROACH_DIST = 0.75f;
	public static float CLOSE_WAYPOINT_APPROACH = 0.5f;
	public static int   FORE_SCAN_COUNT_UP = 7;
	public static float FORE_SCAN_START = 0.3f;
	public static float FORE_SCAN_SPACE = 0.3f;

	public static bool showGizmos = false;
	public static int zombieRaySolves = 0;
	public static int zombieSends = 0;
	public static bool dumbzeds = false;
	public static bool dumbzedsHold = true;
	public static int zombieDebugUid = 0;

	public static float VAULT_MIN_SETUP	= 0.5f;
	public static float VAULT_MAX_SETUP	= 2.3f;
	public static float VAULT_INDENT		= 0.1f;
	public static float VAULT_FAR_INDENT	= 0.4f;
	public static float VAULT_LEDGE_FAR_RELIEF	= 0.5f;
	public static float VAULT_PLATFORM_MAX_DOWN = 0.3f;
	public static float VAULT_WINDOW_MAX_DOWN = 1.2f;

	public static bool zombieAIOn = true;
	public static bool zombieDrawOn = true;


	private bool			isRendersOn = true;

	private Vector3			zombieSlowVaultLowOffset = new Vector3(0, -1.0f, -0.5f);
	private Vector3			zombieSlowVaultHighOffset = new Vector3(0, -1.62f, -0.5f);
	private Vector3			zombieSlowVaultWindowOffset = new Vector3(0, -1.62f, -0.5f);
	private Vector3			zombieMediumVaultLowOffset = new Vector3(0, -1.6f, -0.5f);
	private Vector3			zombieMediumVaultHighOffset = new Vector3(0, -1.6f, -0.5f);
	private Vector3			zombieMediumVaultWindowOffset = new Vector3(0, -1.6f, -0.5f);
	private Vector3			zombieFastVaultLowOffset = new Vector3(0, -1.6f, -0.5f);
	private Vector3			zombieFastVaultHighOffset = new Vector3(0, -1.6f, -0.5f);
	private Vector3			zombieFastVaultWindowOffset = new Vector3(0, -1.6f, -0.5f);
	private Ray				probeRay;
	private Vector3			lastSightStart;
	private Vector3			lastSightEnd;
	private float			lastSightTime = 0.0f;
	[NonSerialized] public Animator				animatorObject;
	public Vector3			knockbackVector = Vector3.zero;



	private TDLPlayer		nearestPlayer = null;		// cached nearest player
	public Vector3			nearestPlayerVector = Vector3.zero;
	private float			nearestPlayerDistance = 10000;

	private Hittable		inanimateAttackTarget = null;
	private GameObject		inanimateAttackTargetGameObject = null;

	private float			lastObstacleCheckTime = 0;
	private WorldPosition	lastObstacleCheckChangedPosition = new WorldPosition();
	private float			lastObstacleCheckChangedPositionTime = 0;
	private Vector3			ledgeClimbAfterPoint;
	private Vector3  		ledgeClimbPoint;
	private bool			ledgeClimbPointValid = false;
	private float			lastVaultTime = 0;

	[NonSerialized] public Zombie	zombieWorldObject = null;

	public bool				justArrivedAtWaypoint = false;
	public int				lastWaypointId = 0;

	[NonSerialized] public CharacterController				cc = null;			// only owner has this reference.

	/// <summary>
	/// Non-zero start delays the first network send by 1 s.
	/// </summary>
	private float			timeUntilNextSend = 1.0f;	// unconditional 1 sec added in because I can't initialize

	[NonSerialized] public Vector3			desiredVelocity = Vector3.zero;
	[NonSerialized] public Quaternion		desiredFacing = RandomGenerator.Singleton.randomPlanarRotation();
	[NonSerialized] public float			MaxSpeed = 3.0f;

	private bool			lockPosition = false;
	public TDLPlayer		targetPlayer = null;
	public bool				canSeeTargetPlayer = false;
	public bool				targetMovePointValid = false;
	public WorldPosition	targetMovePoint = new WorldPosition();

	public eAIState			aiState = eAIState.Ais_Idle;
	[NonSerialized] public float			stateStartTime = 0;

	public float			nextInterval = RandomGenerator.Singleton.nextFloatInRange(8, 20);
	/// <summary>
	/// Initial decision time is spread 5 to 20 s so zeds do not all decide on the same tick.
	/// </summary>
	public float			timeOfNextDecision = Time.time + RandomGenerator.Singleton.nextFloatInRange(5, 20);
	public eZedPathMode		pathMode = eZedPathMode.eZedPathMode_None;
	public float			movementWatchdogTimeout = 0.0f;
	public float			bestPositionAggroDistance = 0.0f;
	public TDLPlayer		targetThatAttackedYou = null;

	bool					stateFireFlag = false;


	private eAIState		_lastProcessedState = eAIState.Ais_Idle;


	void Awake()
	{
	}

	void Start()
	{
		cc = GetComponent<CharacterController>();
		zombieWorldObject = WorldObject.findByGameObject( gameObject ) as Zombie;
		animatorObject = GetComponentInChildren<Animator>();

		if (zombieWorldObject.zedType == eZombieType.Zed_Medium)
		{
			MaxSpeed = 3.0f;
		}
		else if (zombieWorldObject.zedType == eZombieType.Zed_Slow)
		{
			MaxSpeed = 1.0f;
		}
		else if (zombieWorldObject.zedType == eZombieType.Zed_Fast)
		{
			MaxSpeed = 8.0f;
		}

		// Start repeating processing with different schedules.
		StartCoroutine(zombieLoop());
	}

	void FixedUpdate()
	{
		// Dead zeds keep their last pose; the controller may already be destroyed.
		if (zombieWorldObject == null || zombieAIOn == false || isDead)
		{
			return;
		}

		// The persona's update: the in-building probe, at its own cadence for zombies.
		zombieWorldObject.Update();

		// Beyond 210 m the zed is not moved at all.
		if (nearestPlayerDistance < 210.0f)
		{
			if (zombieWorldObject.isLocalOwnership == false)
			{
				// run my desired velocity only - apply simple gravity and player blocking collidion only
				cc.SimpleMove(desiredVelocity);
				transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredFacing, 180.0f * Time.fixedDeltaTime);
			}
			else
			{
				if (lockPosition == true)
				{
					standStill();
				}
				else
				{
					cc.SimpleMove(desiredVelocity);
				}
				transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredFacing, 180.0f * Time.fixedDeltaTime);
			}
		}
	}

	void OnDrawGizmos()
	{
		if (showGizmos == true && InGameHud.hideHud == false && nearestPlayer != null && nearestPlayerDistance < 50)
		{
			Color saveColor = Gizmos.color;

			// Debug ledge climbing
			if (ledgeClimbPointValid == true)
			{
				Gizmos.color = Color.cyan;
				Gizmos.DrawSphere(ledgeClimbPoint, 0.15f);

				Gizmos.color = Color.yellow;
				Gizmos.DrawCube(probeRay.origin, new Vector3(0.15f, 0.15f, 0.15f));

				Gizmos.color = Color.green;
				Gizmos.DrawLine(probeRay.origin, probeRay.origin + transform.forward * 1.5f);
			}

			// Debug view ray hit timing
			if (Time.time - lastSightTime < 1)
			{
				Gizmos.color = Color.white;
				Gizmos.DrawLine(lastSightStart, lastSightEnd);
			}

			// Debug ai state
			Vector3 iconPos = transform.position + new Vector3(0, 2.2f, 0);

			switch (aiState)
			{
				case eAIState.Ais_Idle:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedIdle.png", true);
					break;
				case eAIState.Ais_Wander:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedWander.png", true);
					break;
				case eAIState.Ais_StraightLineAggro:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedStraightLineAggro.png", true);
					break;
				case eAIState.Ais_PositionAggro:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedPositionAggro.png", true);
					break;
				case eAIState.Ais_WaypointAggro:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedWaypointAggro.png", true);
					break;
				case eAIState.Ais_Alert:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedAlert.png", true);
					break;
				case eAIState.Ais_Attacking:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedAttacking.png", true);
					break;
				case eAIState.Ais_AttackingDoorOrWindow:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedAttackingDoorOrWindow.png", true);
					break;
				case eAIState.Ais_Biting:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedBiting.png", true);
					break;
				case eAIState.Ais_Incubate:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedIncubate.png", true);
					break;
				case eAIState.Ais_Knockbacking:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedKnockbacking.png", true);
					break;
		        case eAIState.Ais_VaultingOverFence:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedVaultLow.png", true);
					break;
				case eAIState.Ais_VaultingToPlatform:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedVaultHigh.png", true);
					break;
				case eAIState.Ais_VaultingWindow:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedVaultWindow.png", true);
					break;
				case eAIState.Ais_Fleeing:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedFleeing.png", true);
					break;
				case eAIState.Ais_Dying:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedDying.png", true);
					break;
				case eAIState.Ais_Dead:
					Gizmos.DrawIcon(iconPos, "TDLGizmos\\ZedDead.png", true);
					break;
			}

			Gizmos.color = saveColor;
		}
	}

	IEnumerator zombieLoop()
	{
		while (true)
		{
			// The interval is recomputed every tick by setupTimingByNearestPlayer; 0.5 s is the
			// default if that step throws.
			yield return new WaitForSeconds(nextInterval);

			// SKIP UPDATE IF AI DISABLED
			if (zombieAIOn == false)
			{
				nextInterval = 1.0f;
				continue;
			}

			// Introduce next interval
			nextInterval = 0.5f;

			// Try to cancel coroutine if connected WorldObject is gone
			if (zombieWorldObject == null)
			{
				break;
			}

			// Update zombie, faster if alert
			try
			{
				// Sink to ground if aiming to go to the green hell
				Vector3 curPos = transform.position;
				// Anything below height 2 is lifted to 1.5 m above the terrain at its position.
				if (curPos.y < 2)
				{
					transform.position = new Vector3(transform.position.x, Scenario.Singleton.altitudeAt(WorldPosition.clientToWorld(transform.position)) + 1.5f, transform.position.z);
				}

				// IF I DONT OWN MYSELF
				if (zombieWorldObject.isLocalOwnership == false)
				{
					setAnimation();
					setupNearestPlayer();
					setupTimingByNearestPlayer();
				}

				// IF I OWN MYSELF
				else
				{
					// Do path selection and setup only if not is a better path
					if (isDead == false)
					{
						setupNearestPlayer();
						setupTimingByNearestPlayer();
						processSightIfCanSeePlayer();
						updateZedGoalMarkerIf();
					}

					// AI STATE PROCESSING
					processAIState();

					// ZOMBIE NETWORK UPDATE PROCESSING						
					processNetIO();
				}
			}
			catch (Exception ex)
			{  
				DebugConsole.LogError("Exception in Zombie processing loop. " + ex.Message);
			}

			// Save position and orientation of zombie
			zombieWorldObject.wp = WorldPosition.clientToWorld(gameObject.transform.position);
			zombieWorldObject.rot = gameObject.transform.rotation;
		}
	}

	void setupNearestPlayer()
	{
		double nearestDist = 1e10;
		nearestPlayer = null;
		nearestPlayerDistance = 10000;

		foreach (KeyValuePair<int, TDLPlayer> playerKvp in TheDeadLinger.tdl.players) 
		{
			TDLPlayer tdlPlayer = playerKvp.Value;
			double tempDist = tdlPlayer.wp.distToSquared( zombieWorldObject.wp );
			if (tempDist < nearestDist)
			{
				nearestPlayer = tdlPlayer;
				nearestDist = tempDist;
			}
		}

		if (nearestPlayer != null)
		{
			nearestPlayerVector = nearestPlayer.wp.DiffLocal( zombieWorldObject.wp );
			nearestPlayerDistance = MathHelpers.planarDistance( nearestPlayerVector );
		}
	}

	void setupTimingByNearestPlayer()
	{
		// Owners near players tick fast (0.3 s under 30 m, 2 s under 90 m, 4 s under 200 m);
		// non-owners tick slower because they only animate.
		if ( nearestPlayerDistance < 30 ) 
		{
			if (zombieWorldObject.isLocalOwnership == false)
			{
				setNextInterval(3);
			}
			else
			{
				setNextInterval(0.3f);
			}
		}
		else if( nearestPlayerDistance < 90 ) 
		{
			if (zombieWorldObject.isLocalOwnership == false)
			{
				setNextInterval(4);
			}
			else
			{
				setNextInterval(2);
			}
		}
		else if( nearestPlayerDistance < 200 ) 
		{
			if (zombieWorldObject.isLocalOwnership == false)
			{
				setNextInterval(6);
			}
			else
			{
				setNextInterval(4);
			}
		}
		else if( nearestPlayerDistance < 300 ) 
		{
			setNextInterval(6);
		}
		else if( nearestPlayerDistance < 500 ) 
		{
			setNextInterval(9);

		}
		else 
		{
			// Far away zombies that I own must not keep moving
			if (zombieWorldObject.isLocalOwnership == true)
			{
				standStill();
			}
			setNextInterval(10);
		}
	}

	void setNextInterval(float iSec)
	{
		// Update rate of repaths
		nextInterval = iSec;

		// Deactivate or activate zombie
		if (nextInterval < 6)
		{
			setInactive();
		}
		else
		{
			setActive();
		}

		// Add some randomness to next interval time
		float randomness = nextInterval * 0.05f;
		if (randomness < 0.05f)
		{
			randomness = 0.05f;
		}
		nextInterval = nextInterval + RandomGenerator.Singleton.nextFloatInRange(-randomness, randomness);
	}

	void turnAndMoveTowardTargetPlayer(bool turn, bool move, float minDistance)
	{
		if (targetPlayer == null || zombieAIOn == false) {
			return;
		}

		turnAndMoveTowardWorldPosition(targetPlayer.wp, turn, move, minDistance);
	}

	void turnAndMoveTowardWorldPosition(WorldPosition w, bool turn, bool move, float minDistance)
	{
		if (zombieAIOn == false) {
			return;
		}

		Vector3 vTarget = w.toClient();
		if (move)
		{
			Vector3 moveTarget = vTarget;
			// Aims at waypoint post height so the direction keeps a vertical part. SimpleMove
			// ignores the vertical part.
			moveTarget.y += WaypointSet.offsetToTopOfWaypointPost;

			// Calc normalized vector from this position to target position
			Vector3 diffNormalized = (moveTarget - transform.position).normalized;

			// Fill out desired player velocity
			Vector3 desiredVelocityTemp = diffNormalized * MaxSpeed;

			// Get distance to target
			float distance = (vTarget - transform.position).magnitude;

			// If wait distance defined and is below, back up
			if (minDistance >= 0 && distance < minDistance)
			{
				// Back up from target
				desiredVelocityTemp *= -0.5f;
			}

			// Set solved desired velocity vector
			desiredVelocity = desiredVelocityTemp;
		}
		if (turn)
		{
			vTarget -= transform.position;
			vTarget.y = 0;
			// Facing is kept when the target is within 0.1 m on the flat, avoiding a degenerate
			// LookRotation.
			if (vTarget.sqrMagnitude > 0.01f)
			{
				vTarget.Normalize();
				desiredFacing = Quaternion.LookRotation(vTarget);
			}
		}
	}

	public void setInactive()
	{
	}

	public void setActive()
	{
	}

	public bool isActive
	{
		get
		{
			// No controller before Start or after death: not active.
			return cc != null && cc.detectCollisions;
		}
	}

	public bool firstTimeInState
	{
		get
		{
			return _lastProcessedState != aiState;
		}
	}


	void updateZedGoalMarkerIf( )
	{
		// CHECK IF I SHOULD BE EXECUTING
		if (Zombie.allZombies.Count != 1 || InGameHud.hideHud == true || showGizmos == false)
		{
			return;
		}

		if (targetMovePointValid == true)
		{
			if (pathMode == eZedPathMode.eZedPathMode_SeekWorldPoint)
			{
				TheDeadLinger.tdl.zombieGoalMarkerPosition.transform.position = targetMovePoint.toClient();
				// Markers not in use are parked at y = -200, out of view.
				TheDeadLinger.tdl.zombieGoalMarkerWaypoint.transform.position = new Vector3(0, -200, 0);
			}
			else if (pathMode == eZedPathMode.eZedPathMode_Waypoints)
			{
				TheDeadLinger.tdl.zombieGoalMarkerWaypoint.transform.position = targetMovePoint.toClient();
				TheDeadLinger.tdl.zombieGoalMarkerPosition.transform.position = new Vector3(0, -200, 0);
			}
			else
			{
				TheDeadLinger.tdl.zombieGoalMarkerPosition.transform.position = new Vector3(0, -200, 0);
				TheDeadLinger.tdl.zombieGoalMarkerWaypoint.transform.position = new Vector3(0, -200, 0);
			}
		}
		else
		{
			TheDeadLinger.tdl.zombieGoalMarkerPosition.transform.position = new Vector3(0, -200, 0);
			TheDeadLinger.tdl.zombieGoalMarkerWaypoint.transform.position = new Vector3(0, -200, 0);
		}
	}

	private void processSightIfCanSeePlayer()
	{
		if (canSeeTargetPlayer == true)
		{
			trySeePlayer();
		}
	}

	void processNetIO()
	{
		// ZOMBIE NET IO, Send for peers if I am server or send for server if Im peer
		timeUntilNextSend -= nextInterval;

		if (timeUntilNextSend <= 0)
		{
			// The next send comes half a second after the next decision.
			timeUntilNextSend = timeOfNextDecision - Time.time + 0.5f;
			zombieSends++;

			// Only the owner sends. The server sends to all others; a client owner sends to the
			// server.
			if (zombieWorldObject.isLocalOwnership == true)
			{
				if (Network.isServer)
				{
					ZombieUpdateNetMsg zMsg = new ZombieUpdateNetMsg(this);
					TheDeadLinger.sendRPC(RPCMode.Others, zMsg, "ZombieUpdateNetMsg(1)");
				}
				else if (Network.isClient)
				{
					ZombieUpdateNetMsg zMsg = new ZombieUpdateNetMsg(this);
					TheDeadLinger.sendRPC(RPCMode.Server, zMsg, "ZombieUpdateNetMsg(2)");
				}
			}
		}
	}

	private void processAIState()
	{
		// Save last processed state
		eAIState lastState = aiState;

		// When dumbzed override state with wander
		if (dumbzeds)
		{
			// Dumbzed mode overrides any state on every tick before it is processed.
			setState(eAIState.Ais_Wander);
		}

		// Fire off activation animation for this state
		if (firstTimeInState)
		{
			// Set animation
			setAnimation();

			// Reset state fire flag
			stateFireFlag = false;
		}

		switch(aiState)
		{
			case eAIState.Ais_Idle:
				doIdle();
				break;
			case eAIState.Ais_Wander:
				doWander();
				break;
			case eAIState.Ais_StraightLineAggro:
				doStraightLineAggro();
				break;
			case eAIState.Ais_PositionAggro:
				doPositionAggro();
				break;
			case eAIState.Ais_WaypointAggro:
				doWaypointAggro();
				break;
			case eAIState.Ais_Alert:
				doAlert();
				break;
			case eAIState.Ais_Attacking:
				doAttacking();
				break;
			case eAIState.Ais_AttackingDoorOrWindow:
				doAttackingDoorOrWindow();
				break;
			case eAIState.Ais_Biting:
				doBiting();
				break;
			case eAIState.Ais_Incubate:
				doIncubate();
				break;
			case eAIState.Ais_Knockbacking:
				doKnockbacking();
				break;
			case eAIState.Ais_VaultingOverFence:
			case eAIState.Ais_VaultingToPlatform:
			case eAIState.Ais_VaultingWindow:
				doVaulting();
				break;
			case eAIState.Ais_Fleeing:
				doFleeing();
				break;
			case eAIState.Ais_Dying:
				doDying();
				break;
			case eAIState.Ais_Dead:
				doDead();
				break;
			default:
				aiState = eAIState.Ais_Idle;
				doIdle();
				break;
		}

		// DEBUGGING LOCAL TAKES OVER STATE
		if (Zombie.allZombies.Count == 1 && InGameHud.hideHud == false)
		{
			string zedInfoStr = 
				"Zed: " + MathHelpers.TDLToString(transform.position) + 
				" grnd=" + Scenario.Singleton.altitudeAt(zombieWorldObject.wp).ToString("##0.00") + 
				" st=" + aiState + (isWaypointState ? "(" + lastWaypointId + ")" : "") + 
				" pth=" + pathMode + 
				" tpos valid=" + targetMovePointValid + 
				" tp=" + ((targetPlayer == null) ? "none" : targetPlayer.uid.ToString()) + 
				" see=" + canSeeTargetPlayer + 
				" inan tg=" + ((inanimateAttackTarget == null) ? ((inanimateAttackTargetGameObject == null) ? "none" : "(g)" + inanimateAttackTargetGameObject.name) : "(w)" + inanimateAttackTarget.entity.entityName);
			DebugConsole.LogTemporary(zedInfoStr);

			DebugConsole.LogTemporary2(" wpt=" + lastWaypointId + " obstck tm=" + (Time.time - lastObstacleCheckTime).ToString("##0.0") + " dpos tm=" + (Time.time - lastObstacleCheckChangedPositionTime).ToString("##0.0") + " animation=" + getAnimationName());
		}

		// Save last processed state
		_lastProcessedState = lastState;
	}

	private bool isWaypointState
	{
		get
		{
			return aiState == eAIState.Ais_WaypointAggro;
		}
	}

	private bool isVaultState
	{
		get
		{
			return (aiState == eAIState.Ais_VaultingToPlatform || aiState == eAIState.Ais_VaultingOverFence || aiState == eAIState.Ais_VaultingWindow);
		}
	}

	public void standStill()
	{
		desiredVelocity = Vector3.zero;
	}

	public void setTargetPlayer(TDLPlayer p)
	{
		targetPlayer = p;
		targetMovePoint = p.wp;
		targetMovePointValid = true;
		setTargetPositionCountdown();
	}

	public void setTargetPoint(WorldPosition twp)
	{
		targetMovePoint = twp;
		targetMovePointValid = true;
		setTargetPositionCountdown();
	}

	public void updateTargetPlayer()
	{
		targetMovePoint = targetPlayer.wp;
		targetMovePointValid = true;
		setTargetPositionCountdown();
	}

	public void setTargetPositionCountdown()
	{
		// Same budget as setupTargetWatchdog, but it always uses the distance to targetPlayer,
		// even when moving toward a waypoint.
		movementWatchdogTimeout = Time.time + (float)(targetPlayer.wp.distTo(zombieWorldObject.wp)) + 4;
	}

	public void clearTargetPlayer()
	{
		targetPlayerSightLost();
		targetPlayer = null;
		targetMovePointValid = false;
	}

	public void targetPlayerSightLost()
	{
		canSeeTargetPlayer = false;
	}

	public void targetPlayerSightGained(TDLPlayer p)
	{
		setTargetPlayer(p);
		canSeeTargetPlayer = true;
	}

	public void targetPlayerHearingGained(TDLPlayer p)
	{
		// IF I have no target, use this
		setTargetPlayer(p);
		canSeeTargetPlayer = false;
	}

	public void setState(eAIState s)
	{
		if (aiState != s)
		{
			// Lower timeUntilNextSend so big latency at last state doesn't accidently transfer
			timeUntilNextSend = Mathf.Min(0.2f, timeUntilNextSend);

			// Reset ledge climb point if was in root motion vault state
			if (isVaultState)
			{
				ledgeClimbPointValid = false;
			}

			stateStartTime = Time.time;
			aiState = s;

			// Every state change unlocks movement and re-enables collision. Vaulting sets them
			// again on entry.
			lockPosition = false;
			if (cc)
			{
				// TURN MY COLLISION DETECTION BACK ON
				cc.enabled = true;
			}
		}
	}

	public float stateAge
	{
		get
		{
			return Time.time - stateStartTime;
		}
	}

	public void forcePathModeRecalc()
	{
		timeOfNextDecision = Time.time;
	}

	public void setAnimation()
	{
		switch (aiState)
		{
			case eAIState.Ais_Idle:
				fadeToAnimation("idle");
				break;
			case eAIState.Ais_Wander:
				fadeToAnimation("walk");
				break;
			case eAIState.Ais_StraightLineAggro:
				fadeToAnimation("walk");
				break;
			case eAIState.Ais_PositionAggro:
				fadeToAnimation("walk");
				break;
			case eAIState.Ais_Alert:
				fadeToAnimation("idle");
				break;
			case eAIState.Ais_Attacking:
				fadeToAnimation("melee");
				break;
			case eAIState.Ais_AttackingDoorOrWindow:
				fadeToAnimation("attack_door");
				break;
			case eAIState.Ais_Biting:
				fadeToAnimation("bite");
				break;
			case eAIState.Ais_Incubate:
				fadeToAnimation("dead");
				break;
			case eAIState.Ais_Knockbacking:
				fadeToAnimation("knockback");
				break;
			case eAIState.Ais_VaultingOverFence:
				fadeToAnimation("vault_over_fence");
				break;
			case eAIState.Ais_VaultingToPlatform:
				fadeToAnimation("vault_up_to_platform");
				break;
			case eAIState.Ais_VaultingWindow:
				fadeToAnimation("vault_window");
				break;
			case eAIState.Ais_Fleeing:
				fadeToAnimation("walk");
				break;
			case eAIState.Ais_Dying:
				fadeToAnimation("die");
				break;
			case eAIState.Ais_Dead:
				fadeToAnimation("die");
				break;
			default:
				fadeToAnimation("idle");
				break;
		}	
	}

	private void fadeToAnimation(string a)
	{
		// A key missing from animationMap maps to Mecanim state 1.
		int newDesiredStateInt = KeyToAnimationDesiredStateInt(a);
		int oldDesiredStateInt = animatorObject.GetInteger("DesiredStateInt");
		// Only writes on change, so re-entering the same animation does not restart it.
		if (oldDesiredStateInt != newDesiredStateInt)
		{
			animatorObject.SetInteger("DesiredStateInt", newDesiredStateInt);
		}
	}

	private int KeyToAnimationDesiredStateInt(string key)
	{
		int res = 1;
		if (zombieWorldObject.entity.animationMap.ContainsKey(key))
		{
			AnimationChoices choices = zombieWorldObject.entity.animationMap[key];
			// Picks a variant seeded by uid, so every peer should pick the same clip for the same
			// zed.
			AnimationChoice elem = choices.getRandomChoice(zombieWorldObject.uid);
			res = elem.mecanimStateNumber;
		}
		return res;
	}

	public void doIdle()
	{
		// IF we are aged, then wander
		if (stateAge > 30)
		{
			setState(eAIState.Ais_Wander);
			return;
		}

		// Check target decisions
		checkTargetDecisions();
	}

	public void doWander()
	{
		// IF we are aged, then go back to idle
		if (stateAge > 10)
		{
			setState(eAIState.Ais_Idle);
			return;
		}

		if (dumbzeds == false)
		{
			checkTargetDecisions();

			// Pick a random direction when starting to wander
			if (firstTimeInState)
			{
				desiredFacing = RandomGenerator.Singleton.randomPlanarRotation();
				// Wanders at half speed in the chosen direction; velocity is only set on entry.
				desiredVelocity = desiredFacing * (Vector3.forward * (MaxSpeed * 0.5f));
			}
		}
		else
		{
			if (dumbzedsHold)
			{
				desiredVelocity = Vector3.zero;
			}
			else
			{
				desiredVelocity = transform.forward * MaxSpeed;
			}
		}
	}

	public void doStraightLineAggro()
	{
		// If we dont have target for straight line aggro then idle
		if (targetPlayer == null || pathMode != eZedPathMode.eZedPathMode_StraightLine)
		{
			setState(eAIState.Ais_Idle);
			return;
		}
		
		// Override frequency around states
		timeUntilNextSend = Mathf.Min(1.0f, timeUntilNextSend);

		// IF TARGET WAS DEAD, LOST INTEREST
		if (targetPlayer.attackable == false)
		{
			clearTargetPlayer();
			setState(eAIState.Ais_Idle);
			return;
		}

		// Probe for obstacles, if something detected then return
		if (processBlockedPathTests() == true)
		{
			return;
		}

		// If attackable, try attacking
		if (tryAttackPlayer() == true)
		{
			return;
		}

		// CHASING HERE
		if (canSeeTargetPlayer == true)
		{
			updateTargetPlayer();
		}

		// Turn and move
		turnAndMoveTowardTargetPlayer(true, true, MIN_PLAYER_APPROACH_DIST);

		// Check target state decision
		checkTargetDecisions();
	}

	public void doPositionAggro()
	{
		if (firstTimeInState)
		{
			setupTargetWatchdog(targetMovePointDistance);
			lastObstacleCheckChangedPositionTime = Time.time;
		}

		// Override frequency around states
		timeUntilNextSend = Mathf.Min(2.0f, timeUntilNextSend);

		// If it isnt clear if I can get to target player, or the aggro watchdog has run out, then give up
		if (targetPlayer == null || pathMode != eZedPathMode.eZedPathMode_SeekWorldPoint || movementWatchdogTimeout < Time.time)
		{
			standStill();
			setState(eAIState.Ais_Wander);
			return;
		}

		// IF TARGET WAS DEAD, LOST INTEREST
		if (targetPlayer.attackable == false)
		{
			clearTargetPlayer();
			setState(eAIState.Ais_Idle);
			return;
		}

		// Probe for obstacles, if something detected then return
		if (processBlockedPathTests() == true)
		{
			return;
		}

		// If attackable, try attacking
		if (tryAttackPlayer() == true)
		{
			return;
		}
		
		// if I can see player then go to straight line
		if (canSeePlayer(targetPlayer, 0.0f, true) > 0)
		{
			setTargetPlayer(targetPlayer);
			pathMode = eZedPathMode.eZedPathMode_StraightLine;
			setState(eAIState.Ais_StraightLineAggro);
			timeOfNextDecision = Time.time;
			return;
		}

		// Turn and move, then if I am sufficiently near the last known player location and havent seen him, then give up and wander
		float computedAggroDistance = targetMovePointDistance;
		// The first tick only records the starting distance; the progress check starts on the next
		// tick.
		if (firstTimeInState)
		{
			bestPositionAggroDistance = computedAggroDistance;
		}
		else
		{
			// EASIER - do watchdog first
			if ((computedAggroDistance < CLOSE_WAYPOINT_APPROACH || computedAggroDistance >= (bestPositionAggroDistance - 0.001f)) && stateAge > 0.5f)
			{
				stateStartTime = Time.time;
				// Resets the state age; setState then moves to Alert, which stands and faces the
				// player for up to 5 s.
				standStill();
				setState(eAIState.Ais_Alert);
				timeOfNextDecision = Time.time;
			}
			else
			{
				bestPositionAggroDistance = computedAggroDistance;
				turnAndMoveTowardWorldPosition(targetMovePoint, true, true, MIN_PLAYER_APPROACH_DIST);
			}
		}

		// Check target state decision
		checkTargetDecisions();
	}

	public void doWaypointAggro()
	{
		DebugConsole.Assert(targetMovePointValid == true, "doWaypointAggro: targetPlayer error.");

		if (firstTimeInState)
		{
			setupTargetWatchdog(targetMovePointDistance);
			lastObstacleCheckChangedPositionTime = Time.time;
		}

		// If it isnt clear if I can get to target player, or the aggro watchdog has run out, then give up
		if (pathMode != eZedPathMode.eZedPathMode_Waypoints || movementWatchdogTimeout < Time.time)
		{
			standStill();
			setState(eAIState.Ais_Wander);
			return;
		}

		// IF TARGET WAS DEAD, LOST INTEREST
		if (targetPlayer.attackable == false)
		{
			clearTargetPlayer();
			setState(eAIState.Ais_Wander);
			return;
		}

		// Probe for obstacles, if something detected then return
		if (processBlockedPathTests() == true)
		{
			return;
		}

		// If attackable, try attacking
		if (tryAttackPlayer() == true)
		{
			return;
		}

		// if I can see player then go to straight line
		if (canSeePlayer(targetPlayer, DEFAULT_VERT_OFFSET, true) > 0)
		{
			setTargetPlayer(targetPlayer);
			pathMode = eZedPathMode.eZedPathMode_StraightLine;
			setState(eAIState.Ais_StraightLineAggro);
			return;
		}

		// Turn and move, then if arrive a waypoint, then try proceding to the next waypoint; if not then give up and wander
		float computedAggroDistance = targetMovePointDistance;
		if (firstTimeInState)
		{
			// A large sentinel, so the first real distance always counts as progress.
			bestPositionAggroDistance = 100000.0f;
		}
		else
		{
			// EASIER - do watchdog first
			if ((computedAggroDistance < CLOSE_WAYPOINT_APPROACH || computedAggroDistance >= (bestPositionAggroDistance - 0.001f)) && stateAge > 0.5f)
			{
				// Try proceding to next waypoint
				if (setNextWaypointInChain())
				{
					// Resets the state age so the 0.5 s grace period applies again to the next
					// leg.
					stateStartTime = Time.time;
					bestPositionAggroDistance = 100000.0f;
					setupTargetWatchdog(targetMovePointDistance);
					return;
				}
				else
				{
					stateStartTime = Time.time;
					// Forces checkTargetDecisions below to rebuild the waypoint path at once.
					justArrivedAtWaypoint = true;
					bestPositionAggroDistance = 100000.0f;
					standStill();
					forcePathModeRecalc();
				}
			}
			else
			{
				bestPositionAggroDistance = computedAggroDistance;
				// -1 disables backing off, so the zed walks right up to waypoints.
				turnAndMoveTowardWorldPosition(targetMovePoint, true, true, -1.0f);
			}
		}

		// Check target state decision
		checkTargetDecisions();
	}

	public void doAlert()
	{
		standStill();

		// Turn to face player
		turnAndMoveTowardTargetPlayer(true, false, MIN_PLAYER_APPROACH_DIST);

		// Check target state decision
		checkTargetDecisions();

		// If I am aged, go idle
		if (stateAge > 5)
		{
			setState(eAIState.Ais_Idle);
		}
	}

	public void doAttacking()
	{
		// Override frequency around states
		timeUntilNextSend = Mathf.Min(0.2f, timeUntilNextSend);

		// If time has passed delay from animation start, but still less than animation length, and has not fired off hit, then hit
		if (stateFireFlag == false && stateAge > 0.75f)
		{
			// FIRE OFF PAIN
			targetPlayer.takeZombieAttack(this);

			// Set fired flag - never fire during this state again
			stateFireFlag = true;
		}

		// IF I am older than animation duration, or target was lost (from outside state control), then clear and switch
		if (animationHasFinished(1.0f) == true || targetPlayer.attackable == false)
		{
			clearTargetPlayer();
			setState(eAIState.Ais_Alert);
			forcePathModeRecalc();
		}
	}

	public void doAttackingDoorOrWindow()
	{
		// Override frequency around states
		timeUntilNextSend = Mathf.Min(2.0f, timeUntilNextSend);

		// If time has passed delay from animation start, but still less than animation length, and has not fired off hit, then hit
		if (stateAge > 1 && stateFireFlag == false)
		{
			if (inanimateAttackTarget != null)
			{
				// Doors and windows take 10 damage per swing, once per state entry.
				inanimateAttackTarget.takeDamage(10, 0, eDamageType.eDamageType_Blunt, zombieWorldObject, false);
			}
			else if (inanimateAttackTargetGameObject != null)
			{
				ReplaceableCollisionHandler replaceable = inanimateAttackTargetGameObject.GetComponent<ReplaceableCollisionHandler>();

				if (replaceable != null)
				{
					replaceable.takeImpact(10.0f);
				}
				else
				{
					DoorCollisionHandler door = inanimateAttackTargetGameObject.GetComponent<DoorCollisionHandler>();
					door.takeImpact(Vector3.zero, Vector3.zero, 0, 10.0f);
				}
			}
			
			// Set fired flag, never fire during this state again
			stateFireFlag = true;
		}

		// IF I am older than animation duration, then clear and switch
		if (animationHasFinished(1.0f) == true)
		{
			setState(eAIState.Ais_Idle);
		}
	}

	public void doBiting()
	{
		// Override frequency around states
		timeUntilNextSend = Mathf.Min(0.2f, timeUntilNextSend);

		// If time has passed delay from animation start, but still less than animation length, and has not fired off hit, then hit
		if (stateFireFlag == false && stateAge > 0.75f)
		{
			// The bite only deals damage if the player is still within 3 m on the flat when it
			// lands.
			if (targetPlayerPositionDistance <= 3.0f)
			{
				// FIRE OFF PAIN
				targetPlayer.takeZombieBite(this);
			}

			// Set fired flag
			stateFireFlag = true;
		}

		// IF I am older than animation duration, or target was lost (from outside state control), then clear and switch
		if (animationHasFinished(1.0f) == true || targetPlayer.attackable == false)
		{
			clearTargetPlayer();
			setState(eAIState.Ais_Idle);
		}
	}

	public void doIncubate()
	{
		// IF we are aged, then go idle
		if (stateAge > 30)
		{
			setState(eAIState.Ais_Idle);
		}
	}

	public void doKnockbacking()
	{
		// Override frequency around states
		timeUntilNextSend = Mathf.Min(0.2f, timeUntilNextSend);

		// Once animation finished, revert back to default
		float zeroTime = 0.5f;
		if (animationHasFinished(zeroTime))
		{
			standStill();
			setState(eAIState.Ais_Idle);
			setTargetPlayerIfAttackerValid();
		}
		else
		{
			desiredVelocity = knockbackVector * 1.0f;
		}
	}

	public void doVaulting()
	{
		// Override frequency around states
		timeUntilNextSend = Mathf.Min(0.8f, timeUntilNextSend);

		DebugConsole.Assert(ledgeClimbPointValid == true, "Vault AI state with no ledge climb point.");

		// Keep active while vaulting
		lastObstacleCheckChangedPositionTime = Time.time;

		if (firstTimeInState)
		{
			// Initial animation setup, make sure zombie is at ledge climb point, lock so arrival position remains stationary, and turn off collision detection                    
			transform.position = ledgeClimbPoint;
			zombieWorldObject.wp = WorldPosition.clientToWorld(ledgeClimbPoint);
			lockPosition = true;
			cc.enabled = false;
		}

		// At end of this state cleanup; movement during the animation is root motion based
		if (animationHasFinished(3.0f))
		{
			// CLEANUP AND SET TO IDLE - VERY IMPORTANT NOT TO LET THIS RUN OVER OTHER ANIMATION TIMING
			setState(eAIState.Ais_Idle);
			// Placed 0.3 m above the landing point so SimpleMove's gravity settles it instead of
			// starting inside the surface.
			transform.position = ledgeClimbAfterPoint + new Vector3(0, 0.3f, 0);
			zombieWorldObject.wp = WorldPosition.clientToWorld(transform.position);
			// Zero distance leaves 4 s to make progress after landing.
			setupTargetWatchdog(0);
			forcePathModeRecalc();
		}
	}

	public void doFleeing()
	{
		if (stateAge > 20)
		{
			setState(eAIState.Ais_Idle);
		}
	}

	public void doDying()
	{
		// Override frequency around states
		timeUntilNextSend = Mathf.Min(0.5f, timeUntilNextSend);

		// Just wait until animation finished, then go to dead
		if (animationHasFinished(1.0f))
		{
			setState(eAIState.Ais_Dead);
		}
	}

	public void doDead()
	{
		// Make sure we are not moving (should already be )
		standStill();

		// Skip render if distance from player camera is too far away
		if ( (LocalPlayerManager.p.localCamera.transform.position - transform.position).sqrMagnitude > 400.0f)
		{
			// Disable visible zombies with renderers
			if (isRendersOn == true)
			{
				isRendersOn = false;

				Renderer[] renderers = GetComponentsInChildren<Renderer>();
				foreach (Renderer currentRenderer in renderers)
				{
					currentRenderer.enabled = false;
				}
			}
		}
		else
		{
			// Enable visible zombies with renderers
			if (isRendersOn == false)
			{
				isRendersOn = true;

				Renderer[] renderers = GetComponentsInChildren<Renderer>();
				foreach (Renderer currentRenderer in renderers)
				{
					currentRenderer.enabled = true;
				}
			}
		}

		// Remove zed from the world some time after death
		if (stateAge > 30.0f)
		{
			// stateFireFlag guards against removing the world object twice, since the loop keeps
			// ticking until the object is gone.
			if (stateFireFlag == false)
			{
				stateFireFlag = true;

				// Delete zed
				WorldObject.removeFromWorld(zombieWorldObject);
			}
		}
	}

	void setupTargetWatchdog(float dist)
	{
		// Allows 1 s per metre plus 4 s. Example: a point 12 m away gives up after 16 s.
		movementWatchdogTimeout = Time.time + dist + 4;
	}

	float getAnimationDuration()
	{
		Animator anim = animatorObject;
		if (anim != null)
		{
			// During a transition the incoming clip's length is used, since that is what the new
			// state plays.
			AnimationInfo[] clipInfos = anim.GetCurrentAnimationClipState(0);
			if (anim.IsInTransition(0))
			{
				clipInfos = anim.GetNextAnimationClipState(0);
			}

			if (clipInfos.Length > 0)
			{
				return clipInfos[0].clip.length;
			}
		}
		// With no animator or clip, 1 s is assumed.
		return 1.0f;
	}

	bool getAnimationIsDone()
	{
		Animator anim = animatorObject;
		if (anim != null)
		{
			float normTime = anim.GetCurrentAnimatorStateInfo(0).normalizedTime;

			if (normTime < 0.95f)
			{
				return false;
			}
		}
		// With no animator, animations always count as done, so states end by minTime alone.
		return true;
	}

	bool isAnimationLooping()
	{
		Animator anim = animatorObject;
		if (anim != null)
		{
			AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
			if (stateInfo.loop)
			{
				return true;
			}
		}
		return false;
	}

	bool animationHasFinished(float minTime)
	{
		// Finished means older than minTime and either at least 95% through the current clip, or
		// past twice the clip length as a fallback if the animator never reports done.
		return stateAge > minTime && (stateAge > getAnimationDuration() * 2.0f || getAnimationIsDone());
	}

	string getAnimationName()
	{
		Animator anim = animatorObject;
		if (anim != null)
		{
			AnimationInfo[] clipInfos = anim.GetCurrentAnimationClipState(0);

			// IF IN TRANSITION THEN ANIMATION NAME COMES FROM NEXT ANIMATION
			if (anim.IsInTransition(0))
			{
				clipInfos = anim.GetNextAnimationClipState(0);
			}

			if (clipInfos.Length == 1)
			{
				return clipInfos[0].clip.name;
			}
			else if (clipInfos.Length > 1)
			{
				string combined = "[";
				for (int i = 0; i < clipInfos.Length; i++)
				{
					if (i > 0)
					{
						combined += ", ";
					}
					combined += clipInfos[i].clip.name;
				}
				combined += "]";

				return combined;
			}
		}
		return "unknown";
	}

	public void beginDie()
	{
		clearTargetPlayer();
		standStill();
		setState(eAIState.Ais_Dying);
		timeOfNextDecision = Time.time;

		// TURN OFF RIGIDBODY WHICH COULD PROPEL ME LIKE A ROCKET
		if (rigidbody)
		{
			rigidbody.useGravity = false;
		}

		if (cc)
		{
			// DONT NEED CHARACTER CONTROLLER CPU ONCE I AM DEAD
			Destroy(cc);
			cc = null;
		}

		// Fire off hit to nearest player
		if (nearestPlayer != null && nearestPlayerDistance < 4.0f)
		{
			nearestPlayer.addInfectionRiskWithMods(1.5f);
		}

		lockPosition = true;
	}

	private bool processBlockedPathTests()
	{
		const float obstacleCheckRate = 0.25f;
		// Negative limit lets a check run right away if the clock went backwards since the last
		// one, so a large stored time cannot stall the probing.
		const float obstacleCheckNegLimit = -0.1f;
		// Checks are throttled to one every 0.25 s, whatever the AI tick rate.
		if (Time.time - lastObstacleCheckTime < obstacleCheckRate && Time.time - lastObstacleCheckTime > obstacleCheckNegLimit)
		{
			return false;
		}

		lastObstacleCheckTime = Time.time;

		// Squared distance, so a move of more than 0.5 m on the flat counts as progress and resets
		// the stuck timer.
		const double obstacleCheckTolerance = 0.5 * 0.5;
		// A stored time more than 10 s in the future is treated as stale and reset, the same as
		// real movement.
		if (lastObstacleCheckChangedPosition.distFlatToSquared(zombieWorldObject.wp) > obstacleCheckTolerance || lastObstacleCheckChangedPositionTime > Time.time + 10)
		{
			lastObstacleCheckChangedPosition = zombieWorldObject.wp;
			lastObstacleCheckChangedPositionTime = Time.time;
			return false;
		}
		else if (nextInterval < 2.0f && Time.time - lastObstacleCheckChangedPositionTime > 0.8f && Mathf.Abs(Quaternion.Angle(desiredFacing, transform.rotation)) < 5)
		{
			// Let the zed sit for a bit before considering an obstacle
			lastObstacleCheckChangedPositionTime = Time.time;
			return probeInFrontForObstacles();
		}

		return false;
	}

	private bool hasTarget
	{
		get
		{
			return targetPlayer != null || targetMovePointValid == true;
		}
	}

	private void checkTargetDecisions()
	{
		// DO NOT ALTER FROM SCRIPT KNOCKBACK
		if (aiState == eAIState.Ais_Knockbacking)
		{
			return;
		}

		// If I havent aged out of making target decisions, just return
		if (timeOfNextDecision > Time.time)
		{
			return;
		}

		// Make other decisions relative to distances from players
		if (nearestPlayerDistance > 50.0f)
		{
			timeOfNextDecision = Time.time + 5f;
		}
		else
		{
			timeOfNextDecision = Time.time + 0.25f;
		}

		// IF I AM DEAD NO NEED TO PROCESS TARGET DECISIONS
		if (isDead)
		{
			// IF DEAD CLEAR MY TARGET OR ELSE STATE IDLE AT END OF THIS RETURNS TO AGGRO
			clearTargetPlayer();
			return;
		}

		// Do acquisition targeting (if no target exists)
		if (hasTarget == false)
		{
			acquireTarget();
		}

		// Find closest waypoint from target, and closest waypoint from me
		if (hasTarget == true)
		{
			// Waypoint paths are only rebuilt on entry or on arrival at a waypoint. Recomputing
			// mid-leg would keep retargeting the nearest waypoint.
			if (firstTimeInState == true || justArrivedAtWaypoint || aiState != eAIState.Ais_WaypointAggro)
			{
				setBestPathToTarget();
			}
		}

		// Clear justArrived flag - either the next waypoint logic will be processed by doState right after, or it wont, and we wont have adjacent route make by chance
		justArrivedAtWaypoint = false;

		setAiStateByPathMode();
	}

	private void setAiStateByPathMode()
	{
		if (pathMode == eZedPathMode.eZedPathMode_SeekWorldPoint)
		{
			setState(eAIState.Ais_PositionAggro);
		}
		else if (pathMode == eZedPathMode.eZedPathMode_StraightLine)
		{
			setState(eAIState.Ais_StraightLineAggro);
		}
		else if (pathMode == eZedPathMode.eZedPathMode_Waypoints)
		{
			setState(eAIState.Ais_WaypointAggro);
		}
	}

	private void acquireTarget()
	{
		// FIRST SEE PLAYER
		if (trySeePlayer() == true)
		{
			return;
		}

		// SECOND HEAR PLAYER
		if (tryHearPlayer() == true)
		{
			return;
		}

		// ELSE - make sure I have no target
		clearTargetPlayer();
	}

	private void setBestPathToTarget()
	{
		// FIRST PREFERENCE IS DIRECT LINE
		if ((targetPlayer != null && targetPlayer.isOnSameAltitude( zombieWorldObject ) && hasClearLineOfSight( targetPlayer )) || 
			(targetPlayer.isNotInBuilding && zombieWorldObject.isNotInBuilding))
		{
			pathMode = eZedPathMode.eZedPathMode_StraightLine;
			setTargetPlayer(targetPlayer);
		}
		else
		{
			// SECOND PREFERENCE IS WAYPOINTS
			if (setupWaypointToTarget() == true)
			{
				pathMode = eZedPathMode.eZedPathMode_Waypoints;
			}
			else
			{
				// THIRD PREFERENCE IS CHASE, COULD BE IN OTHER SIDE OF IMPASSABLE STRUCTURE
				if (targetMovePointValid == true)
				{
					pathMode = eZedPathMode.eZedPathMode_SeekWorldPoint;
				}
				else
				{
					pathMode = eZedPathMode.eZedPathMode_None;
					clearTargetPlayer();
				}
			}
		}
	}

	private bool setupWaypointToTarget()
	{
		// lastWaypointId is cleared first, so any failure below leaves it at 0 and
		// setNextWaypointInChain then refuses to advance.
		int saveLastWaypointId = lastWaypointId;
		lastWaypointId = 0;

		if (targetPlayer.isInBuildingWaypointZone)
		{
			Building  targetBuilding  = WorldObject.findWorldObjectByUid( targetPlayer.currentBuildingWaypointZoneUid ) as Building;

			if (targetBuilding != null)
			{
				// Find waypoint nearest to me that is same building, but not next to last computed waypoint
				WaypointData targetNearestWaypoint = targetBuilding.entity.waypointSet.findNearestWaypoint( targetPlayer.wp, targetBuilding, 0, false);
				// The zed's nearest waypoint excludes the one it last used (true flag), so it does
				// not pick the waypoint it just left.
				WaypointData zedNearestWaypoint = targetBuilding.entity.waypointSet.findNearestWaypoint( zombieWorldObject.wp, targetBuilding, saveLastWaypointId, true );

				if (zedNearestWaypoint != null && targetNearestWaypoint != null)
				{
					// SKIP: If we just got to a waypoint and the two waypoints are different, then let the zed position move first, or pathing will change
					// too much loopty & loops and the zombies will have strange movement patterns
					if (justArrivedAtWaypoint == true)
					{
						if (zedNearestWaypoint.routesToOtherWaypoints.ContainsKey(targetNearestWaypoint.uniqueId) == true)
						{
							int alreadyFoundNextWaypointInChain = zedNearestWaypoint.routesToOtherWaypoints[targetNearestWaypoint.uniqueId];
							zedNearestWaypoint = targetBuilding.entity.waypointSet.waypoints[alreadyFoundNextWaypointInChain];
						}
					}

					// FIND POSITION OF THIS WAYPOINT
					WorldPosition wp = targetBuilding.toWorldCoords(zedNearestWaypoint.position);
					lastWaypointId = zedNearestWaypoint.uniqueId;

					// MOVE TOWARD WAYPOINT
					setTargetPoint(wp);

					return true;
				}					
				else
				{
					return false;
				}
			}
		}

		// ELSE
		return false;
	}

	private bool setNextWaypointInChain()
	{
		// Waypoint ids of 0 or less mean no current waypoint.
		if (lastWaypointId <= 0 || targetPlayer == null)
		{
			return false;
		}

		if (targetPlayer.isInBuildingWaypointZone)
		{
			Building  targetBuilding  = WorldObject.findWorldObjectByUid( targetPlayer.currentBuildingWaypointZoneUid ) as Building;

			if (targetBuilding != null)
			{
				// Find waypoint nearest to the target in the same building
				WaypointData nearestWaypointToTarget = targetBuilding.entity.waypointSet.findNearestWaypoint( targetPlayer.wp, targetBuilding, 0, false );

				if (nearestWaypointToTarget == null)
				{
					return false;
				}

				// Done yet?
				if (nearestWaypointToTarget.uniqueId == lastWaypointId)
				{
					return false;
				}

				WaypointData waypointZedIsNow = targetBuilding.entity.waypointSet.waypoints[ lastWaypointId ];
				if (waypointZedIsNow.routesToOtherWaypoints.ContainsKey(nearestWaypointToTarget.uniqueId))
				{
					int nextPointInChain = waypointZedIsNow.routesToOtherWaypoints[nearestWaypointToTarget.uniqueId];

					// A route entry of 0 or less means no next hop.
					if (nextPointInChain > 0)
					{
						WaypointData nextWaypoint = targetBuilding.entity.waypointSet.waypoints[nextPointInChain];

						// FIND POSITION OF THIS WAYPOINT
						WorldPosition wp = targetBuilding.toWorldCoords(nextWaypoint.position);
						lastWaypointId = nextWaypoint.uniqueId;

						// MOVE TOWARD WAYPOINT
						setTargetPoint(wp);

						return true;
					}
				}
				else
				{
					return false;
				}
			}
		}

		// ELSE
		return false;
	}

	private float targetPlayerPositionDistance
	{
		get
		{
			Vector3 pos = targetPlayer.wp.toClient() - transform.position;
			pos.y = 0;
			return pos.magnitude;
		}
	}

	private float targetMovePointDistance
	{
		get
		{
			Vector3 pos = targetMovePoint.toClient() - transform.position;
			pos.y = 0;
			return pos.magnitude;
		}
	}

	private TDLPlayer findMostVisiblePlayer()
	{
		float bestVisibleScore = 0;
		TDLPlayer bestPlayer = null;

		foreach (KeyValuePair<int, TDLPlayer> playerKvp in TheDeadLinger.tdl.players) 
		{
			TDLPlayer tdlPlayer = playerKvp.Value;

			// Players without an avatar have no transform for the gizmo line and are skipped.
			if (tdlPlayer.avatar == null)
			{
				continue;
			}

			float tempVisibleScore = canSeePlayer(tdlPlayer, DEFAULT_VERT_OFFSET, false);

			// Sight is computed before the attackable check, so non-attackable players still count
			// toward zombieRaySolves.
			if (tdlPlayer.attackable == true)
			{
				// Strictly greater than 0 is required, so a player who is fully blocked or behind
				// the zed is never picked.
				if (tempVisibleScore > bestVisibleScore)
				{
					bestVisibleScore = tempVisibleScore;
					bestPlayer = tdlPlayer;

					// save vector for drawgizmos
					lastSightStart = transform.position;
					lastSightStart.y += 1.9f;
					lastSightEnd = tdlPlayer.avatar.transform.position;
					lastSightEnd.y += 0.9f;
				}
			}
		}

		if (bestPlayer != null)
		{
			lastSightTime = Time.time;
		}
		return bestPlayer;
	}

	private TDLPlayer findMostNoisyPlayer()
	{
		float bestNoiseScore = 0;
		TDLPlayer bestPlayer = null;

		foreach (KeyValuePair<int, TDLPlayer> playerKvp in TheDeadLinger.tdl.players) 
		{
			TDLPlayer tdlPlayer = playerKvp.Value;

			if (tdlPlayer.attackable == false)
			{
				continue;
			}

			// Players at noise 0.1 or less are never heard, whatever the distance.
			if (tdlPlayer.noiseLevel <= 0.1f)
			{
				continue;
			}

			float tempNoiseScore = canHearPlayer(tdlPlayer);

			if (tempNoiseScore > bestNoiseScore)
			{
				bestNoiseScore = tempNoiseScore;
				bestPlayer = tdlPlayer;
			}
		}

		return bestPlayer;
	}

	private bool hasClearLineOfSight(TDLPlayer p)
	{
		// Clear sight needs both rays, 0.5 m below and 0.5 m above the zed origin, unblocked.
		// Facing is still required because ignoreFacing is false.
		return canSeePlayer(p, -0.5f, false) > 0 && canSeePlayer(p, 0.5f, false) > 0;
	}

	private float canSeePlayer(TDLPlayer p, float vertOffset, bool ignoreFacing)
	{
		if (p == null || p.avatar == null)
		{
			return 0;
		}

		if (isDead)
		{
			return 0;
		}

		bool solution;
		bool interveningWindow;
		eZombieTargetType type;
		WorldObject worldObject = null;
		GameObject gameObject = null;
		float distance = 10000;

		Vector3 p1 = transform.position;
		Vector3 p2 = p.wp.toClient();
		Vector3 diff = p2 - p1;
		Vector3 dir = diff.normalized;

		// Cos between characters forward and direction to player
		float cosBetweenForwardDirection = Vector3.Dot(transform.forward, dir);
		if (ignoreFacing == true)
		{
			cosBetweenForwardDirection = 1;
		}

		// Not facing
		if (cosBetweenForwardDirection <= 0.001f)
		{
			return 0;
		}

		Vector3 playerOrigin = transform.position + new Vector3(0, vertOffset, 0);
		Ray ray = new Ray(playerOrigin, dir);

		// The target player is passed as ignoreThis so their own collider does not count as
		// blocking the ray to them.
		solution = solveVectorObstacles(ray, diff.magnitude, true, p, out type, out distance, out worldObject, out gameObject, out interveningWindow);
		zombieRaySolves += 1;

		// Obstacles block line of sight, an intervening window halves it
		float score = cosBetweenForwardDirection;
		if (solution == true)
		{
			score = 0;
		}
		else if (interveningWindow == true)
		{
			// Example: a player 60 degrees off seen through a window scores 0.5 * 0.5 = 0.25.
			score *= 0.5f;
		}
		return score;
	}

	private float canHearPlayer(TDLPlayer p)
	{
		// What if I am standing on top of player, then log would go to infinite resistance 
		float dist = (float)p.wp.distTo(zombieWorldObject.wp);
		if (dist < 0.1f)
		{
			return 1.0f;
		}

		// Check intensity vs distance to source
		float score = p.noiseLevel / dist;

		// Clamp
		if (score > 1)
		{
			score = 1;
		}
		else if (score < 0)
		{
			score = 0;
		}

		// 0 = not heard, 1 = heard
		return score;
	}

	private bool trySeePlayer()
	{
		// IF I AM DEAD NO SEEING ALLOWED
		if (isDead)
		{
			return false;
		}

		// Look for player with satisfactory sight and facing
		TDLPlayer p = findMostVisiblePlayer();

		// If found return it, else cache none
		if (p != null)
		{
			targetPlayerSightGained(p);
			return true;
		}

		targetPlayerSightLost();
		return false;
	}

	private bool tryHearPlayer()
	{
		// IF I AM DEAD NO HEARING ALLOWED
		if (isDead)
		{
			return false;
		}

		// Look for noisy player within select radius
		TDLPlayer p = findMostNoisyPlayer();

		// If found return as target, else cache none
		if (p != null)
		{
			targetPlayerHearingGained(p);
			return true;
		}

		return false;
	}

	private bool tryAttackPlayer()
	{
		// IF I AM DEAD - DONT INITIATE ATTACK
		if (isDead)
		{
			return false;
		}

		// If we arent within 2 meters of target player, then false
		if (targetPlayer == null || targetPlayerPositionDistance > 2.0f || targetPlayer.attackable == false)
		{
			return false;
		}

		// If not within max attack altitude, return false
		Vector3 targetPos = targetPlayer.wp.toClient();
		if (Mathf.Abs(targetPos.y - transform.position.y) > 1.5f)
		{
			return false;
		}

		// If distance is close, try attacking
		Vector3 p1 = transform.position;
		Vector3 p2 = targetPlayer.wp.toClient();
		Vector3 diff = p2 - p1;
		diff.y = 0;
		Vector3 dir = diff.normalized;

		// If we are nearly aligned in the correct facing, then attack
		float score = Vector3.Dot(transform.forward, dir);
		// Only attacks within about 37 degrees of facing (cos above 0.8). Otherwise the chase
		// keeps turning the zed first.
		if (score > 0.8f)
		{
			this.standStill();

			// SMALL CHANCE TO BITE INSTEAD
			if (RandomGenerator.Singleton.percent(10) == true)
			{
				setState(eAIState.Ais_Biting);
			}
			else
			{
				setState(eAIState.Ais_Attacking);
			}

			return true;
		}

		return false;
	}

	public bool isDead
	{
		get
		{
			// Dying counts as dead, so sight, hearing and attacks stop as soon as the death
			// animation starts.
			return (aiState == eAIState.Ais_Dead || aiState == eAIState.Ais_Dying);
		}
	}

	public void takeKnockback(float knockBackMeters, eDamageType t, WorldObject attacker)
	{
		if (isDead)
		{
			return;
		}

		standStill();
		setState(eAIState.Ais_Knockbacking);
		rememberAttackerForLaterAggro(attacker);
		// calcKnockbackVector runs after setState. doKnockbacking then applies it as velocity each
		// tick until the animation ends.
		knockbackVector = zombieWorldObject.calcKnockbackVector(knockBackMeters, attacker);
	}

	public void rememberAttackerForLaterAggro(WorldObject attacker)
	{
		// Only the first attacking player is remembered; later attackers do not replace it.
		if (attacker is TDLPlayer && targetThatAttackedYou == null)
		{
			targetThatAttackedYou = attacker as TDLPlayer;
		}
	}

	public void setTargetPlayerIfAttackerValid()
	{
		if (targetThatAttackedYou != null)
		{
			setTargetPlayer( targetThatAttackedYou );
		}
	}

	// Try to find anything in the direction that I am facing
	public bool probeInFrontForObstacles()
	{
		// No inanimate attack target
		inanimateAttackTarget = null;
		inanimateAttackTargetGameObject = null;
		ledgeClimbPointValid = false;

		Vector3 p1;
		Vector3 p2;
		Vector3 diff;
		Vector3 dir;
		bool pickWindows = false;
		bool interveningWindow;

		// Results
		eZombieTargetType type;
		WorldObject worldObject;
		GameObject gameObject;
		float distance;
		bool solution;

		// Obstacle Found
		eZombieTargetType foundType = eZombieTargetType.eZombieTargetType_None;
		float foundDistance = 100;
		WorldObject foundWorldObject = null;
		GameObject foundGameObject = null;

		// Loop through heights, up to and including last
		for (int i = 0; i < FORE_SCAN_COUNT_UP; i++)
		{
			p1 = transform.position + new Vector3(0, FORE_SCAN_START + (FORE_SCAN_SPACE * i), 0);
			p2 = transform.position + (transform.forward * 2.0f) + new Vector3(0, FORE_SCAN_START + (FORE_SCAN_SPACE * i), 0);
			diff = p2 - p1;
			dir = diff.normalized;
			Ray ray = new Ray(p1, dir);

			// pickWindows is false, so windows count as solid obstacles here rather than
			// see-through.
			solution = solveVectorObstacles(ray, 2.0f, pickWindows, null, out type, out distance, out worldObject, out gameObject, out interveningWindow);
			zombieRaySolves += 1;

			// targetPrecedence keeps the later enum value. Across all heights, a Board hit beats a
			// Window, a Window beats a Door, and so on. Terrain is ranked but never stored, so
			// ground hits alone leave foundType at None.
			if (solution == true && targetPrecedence(foundType, type) == type)
			{
				if (type != eZombieTargetType.eZombieTargetType_Terrain)
				{
					foundType = type;
					foundDistance = distance;
					foundWorldObject = worldObject;
					foundGameObject = gameObject;
				}
			}
		}

		// IF WE GOT HERE THE PROBES WERE ALL OBSTACLE FREE
		if (foundType == eZombieTargetType.eZombieTargetType_None)
		{
			return false;
		}

		// IF WE WERE PROBING A BOARD, THE FALLBACK IS TO SWITCH TO NAILED ENTITY ATTACK STATE
		if (foundWorldObject != null && foundType == eZombieTargetType.eZombieTargetType_Board)
		{
			setState(eAIState.Ais_AttackingDoorOrWindow);

			// Convert board to as hittable as inanimate attack target
			inanimateAttackTarget = foundWorldObject as Hittable;
			return true;
		}

		// IF WE WERE PROBING A DOOR OR WINDOW, THE FALLBACK IS TO SWITCH TO DOOR / WINDOW ATTACK STATE
		if (foundGameObject != null)
		{
			if (foundType == eZombieTargetType.eZombieTargetType_Door || 
				foundType == eZombieTargetType.eZombieTargetType_Window ||
				foundType == eZombieTargetType.eZombieTargetType_WindowBlind)
			{
				setState(eAIState.Ais_AttackingDoorOrWindow);

				// Save as GameObject as inanimate attack target
				inanimateAttackTargetGameObject = foundGameObject;
				return true;
			}
		}

		// IF WE COULD VAULT, TRY TO CLIMB ONTO PLATFORM OR INTO WINDOW OR OVER FENCE
		if (lastVaultTime + 13.0f < Time.time || lastVaultTime > Time.time + 10.0f)
		{
			// The ray starts VAULT_MAX_SETUP (2.3 m) up, just past the obstacle face (hit distance
			// plus 0.1 m), and casts straight down to find the top surface.
			p1 = transform.position + transform.forward * (foundDistance + VAULT_INDENT) + transform.up * VAULT_MAX_SETUP;
			Ray ray = new Ray(p1, Vector3.down);

			solution = solveVectorObstacles(ray, VAULT_MAX_SETUP, false, null, out type, out distance, out worldObject, out gameObject, out interveningWindow);
			zombieRaySolves += 1;

			// Height of the top surface above the feet. Example: the down ray hits after 1.3 m, so
			// 2.3 - 1.3 = 1.0 m, which is above the 0.5 m minimum. A hit at 2.0 m gives 0.3 m and
			// is too low to vault.
			float possibleJumpHeight = VAULT_MAX_SETUP - distance;
			if (solution == true && possibleJumpHeight > VAULT_MIN_SETUP && this.isClimbOnAble(type))
			{
				ledgeClimbPoint = p1 + Vector3.down * distance;

				// THERE IS A DOWN vector + UP & LATERAL COLLISION SAFCHK IN ANIMATION
				probeRay = new Ray(ledgeClimbPoint + new Vector3(0, 0.2f, 0) - transform.forward * 0.3f, transform.forward);
				solution = solveVectorObstacles(probeRay, 1.5f, false, null, out type, out distance, out worldObject, out gameObject, out interveningWindow);
				zombieRaySolves += 1;

				probeRay = new Ray(ledgeClimbPoint + new Vector3(0, 0.5f, 0) - transform.forward * 0.3f, transform.forward);
				// The results are OR-ed, so a hit on either ray blocks the vault.
				solution |= solveVectorObstacles(probeRay, 1.5f, false, null, out type, out distance, out worldObject, out gameObject, out interveningWindow);
				zombieRaySolves += 1;

				if (solution == false)
				{
					// The landing probe starts 0.4 m beyond the ledge, 0.5 m above it, and reaches
					// 3.3 m down. This allows for a drop on the far side.
					p1 = ledgeClimbPoint + transform.forward * VAULT_FAR_INDENT + new Vector3(0, 0.5f, 0);
					ray = new Ray(p1, Vector3.down);
					solution = solveVectorObstacles(ray, VAULT_MAX_SETUP + 1.0f, false, null, out type, out distance, out worldObject, out gameObject, out interveningWindow);
					zombieRaySolves += 1;

					if (solution == true && this.isLandOnAble(type))
					{
						ledgeClimbAfterPoint = p1 + Vector3.down * distance;

						// This is measured against VAULT_MAX_SETUP even though the landing ray
						// starts at ledge height plus 0.5 m. Only the difference from
						// possibleJumpHeight is used below.
						float climbAfterHeight = VAULT_MAX_SETUP - distance;

						lastVaultTime = Time.time;

						// GOOD TO CLIMB, CHOOSE STATE
						ledgeClimbPointValid = true;

						// Drop after the climb decides the vault type
						float climbAfterFudge = possibleJumpHeight - climbAfterHeight;
						if (climbAfterFudge > VAULT_WINDOW_MAX_DOWN)
						{
							// setState must come before the offset lookup, because
							// aiStateAndZombieTypeToVaultOffset picks by the new aiState.
							setState(eAIState.Ais_VaultingWindow);
							// The per-type offset is rotated into the zed's facing. It moves the
							// start point back and down so the root-motion animation lines up with
							// the ledge.
							ledgeClimbPoint = ledgeClimbPoint + transform.rotation * aiStateAndZombieTypeToVaultOffset();
							return true;
						}
						else if (climbAfterFudge > VAULT_PLATFORM_MAX_DOWN)
						{
							setState(eAIState.Ais_VaultingOverFence);
							ledgeClimbPoint = ledgeClimbPoint + transform.rotation * aiStateAndZombieTypeToVaultOffset();
							return true;
						}
						else
						{
							setState(eAIState.Ais_VaultingToPlatform);
							ledgeClimbPoint = ledgeClimbPoint + transform.rotation * aiStateAndZombieTypeToVaultOffset();
							return true;
						}
					}
				}
			}
		}

		return false;
	}





	/// <summary>
	/// Terrain is excluded here but allowed in isLandOnAble. A zed can drop onto ground but cannot
	/// vault onto a ground bump.
	/// </summary>
	private bool isClimbOnAble(eZombieTargetType t)
	{
		// I can't climb onto these
		if (t == eZombieTargetType.eZombieTargetType_None ||
		    t == eZombieTargetType.eZombieTargetType_Door ||
		    t == eZombieTargetType.eZombieTargetType_Player ||
			t == eZombieTargetType.eZombieTargetType_Zombie ||
			t == eZombieTargetType.eZombieTargetType_Terrain ||
		    t == eZombieTargetType.eZombieTargetType_Window)
		{
		    return false;
		}
		else
		{
			// I can climb onto these
			return true;
		}
	}




	private bool isLandOnAble(eZombieTargetType t)
	{
		// I can't land onto these
		if (t == eZombieTargetType.eZombieTargetType_None ||
		    t == eZombieTargetType.eZombieTargetType_Door ||
		    t == eZombieTargetType.eZombieTargetType_Player ||
			t == eZombieTargetType.eZombieTargetType_Zombie ||
		    t == eZombieTargetType.eZombieTargetType_Window)
		{
		    return false;
		}
		else
		{
			// I can land onto these
			return true;
		}
	}

	/// <summary>
	/// Relies on enum declaration order: Board &gt; Window &gt; WindowBlind &gt; Door &gt; Zombie
	/// &gt; Player &gt; Obstacle &gt; Terrain &gt; None. Reordering eZombieTargetType changes which
	/// obstacle a probe reacts to.
	/// </summary>
	private eZombieTargetType targetPrecedence(eZombieTargetType a, eZombieTargetType b)
	{
		// SO FAR HIGH OBJECT PRECEDENCE IS CORRECT
		if (a >= b)
		{
			return a;
		}

		return b;
	}

	public bool solveVectorObstacles(
		Ray ray, 
		float maxDistance, 
		bool throughWindows, 
		WorldObject ignoreThis, 
		out eZombieTargetType targetType, 
		out float dist, 
		out WorldObject wo, 
		out GameObject go,
		out bool interveningWindow)
	{
		const string bboxTag = "bbox";
		const string windowTag = "Window";
		const string windowBlindTag = "WindowBlinds";
		const string doorTag = "Door";
		targetType = eZombieTargetType.eZombieTargetType_None;
		wo = null;
		go = null;
		// If nothing is hit, dist stays at maxDistance, which callers such as the vault test rely
		// on.
		dist = maxDistance;		// Cant exeed max distance
		RaycastHit[] hits;
		interveningWindow = false;
		// Only hits nearer than the nearest blocking obstacle found so far are considered.
		// RaycastAll returns hits in no guaranteed order, so this keeps the nearest blocker
		// whatever the order.
		float distToTopObstacle = maxDistance;
		// Starts beyond maxDistance so that no window seen means no intervening window.
		float distToTopWindow = maxDistance + 1.0f;
		float distToItemInQuestion;

		hits = Physics.RaycastAll( ray, maxDistance);

		foreach (RaycastHit hit in hits)
		{
			// Colliders tagged bbox are skipped entirely and never block.
			if (hit.collider.gameObject.tag == bboxTag)
			{
				continue;
			}

			distToItemInQuestion  = hit.distance;

			// Is there anything at all you want to process
			if (distToItemInQuestion >= distToTopObstacle)
			{
				continue;
			}

			// Is there a realtime world object on top of it?
			if (hit.collider is TerrainCollider)
			{
				targetType = eZombieTargetType.eZombieTargetType_Terrain;
				dist = distToTopObstacle = distToItemInQuestion;
				
				go = null;
				wo = null;
				continue;
			}
			else if (hit.collider.gameObject.tag == windowTag)
			{
				// When seeing through windows, a window only records its distance and never
				// becomes the result or shortens distToTopObstacle.
				if (throughWindows == true)
				{
					// Window in the way, but we think we can see through them - mark as not really in the way so we can jump up over them
					if (distToItemInQuestion < distToTopWindow)
					{
						distToTopWindow = distToItemInQuestion;
					}
				}
				else
				{
					targetType = eZombieTargetType.eZombieTargetType_Window;
					dist = distToTopObstacle = distToItemInQuestion;
					
					go = hit.collider.gameObject;
					wo = null;
				}

				continue;
			}
			else if (hit.collider.gameObject.tag == windowBlindTag)
			{
				targetType = eZombieTargetType.eZombieTargetType_WindowBlind;
				
				go = hit.collider.gameObject;
				wo = null;

				dist = distToTopObstacle = distToItemInQuestion;
				continue;
			}
			else if (hit.collider.gameObject.tag == doorTag)
			{
				targetType = eZombieTargetType.eZombieTargetType_Door;
				
				go = hit.collider.gameObject;
				wo = null;

				dist = distToTopObstacle = distToItemInQuestion;
				continue;
			}
			else if (hit.collider.gameObject.transform.parent != null && hit.collider.gameObject.transform.parent.gameObject.tag == doorTag)
			{
				targetType = eZombieTargetType.eZombieTargetType_Door;
				
				go = hit.collider.gameObject.transform.parent.gameObject;
				wo = null;

				dist = distToTopObstacle = distToItemInQuestion;
				continue;
			}
				
			
			// IS OUR OBJECT OF INTEREST IN THE WAY?
			wo = WorldObject.findByGameObject( hit.collider.gameObject );

			// The zed itself and the caller's ignoreThis (the player being looked at) never block.
			if (wo != null && wo != zombieWorldObject && wo != ignoreThis)				// Might want a list so we can ignore more than one
			{
				// Only WorldObjects with an avatar shorten the search distance. A player without
				// an avatar sets the type but not the distance.
				if (wo.avatar != null)
				{
					dist = distToTopObstacle = distToItemInQuestion;
					go = null;
				}

				// NOW FIND WHAT"S IN THE WAY
				if (wo.entity.isPlayer)
				{
					targetType = eZombieTargetType.eZombieTargetType_Player;
				}
				else if (wo.avatar != null)
				{
					// Is this an open window? If not then it is a window but with no mesh that lets us actually see it thru the window
					if (wo.entity.isWindow == true)
					{
						if (throughWindows == true)
						{
							// Window in the way, but we think we can see through them - mark as not really in the way so we can jump up over them
							if (distToItemInQuestion < distToTopWindow)
							{
								distToTopWindow = distToItemInQuestion;
							}
						}
						else
						{
							targetType = eZombieTargetType.eZombieTargetType_Window;
						}
					}
					else if (wo.entity.isDoor == true)
					{
						targetType = eZombieTargetType.eZombieTargetType_Door;
					}
					else if (wo.entity.isWindowBlind == true)
					{
						targetType = eZombieTargetType.eZombieTargetType_WindowBlind;
					}
					else if (wo.entity.nailable == true)
					{
						targetType = eZombieTargetType.eZombieTargetType_Board;
					}
					else if (wo.entity.isZombie == true)
					{
						targetType = eZombieTargetType.eZombieTargetType_Zombie;
					}
					else
					{
						targetType = eZombieTargetType.eZombieTargetType_Obstacle;
					}
				}
			}
		}

		// Handle intervening window
		if (distToTopWindow < distToTopObstacle)
		{
			interveningWindow = true;
		}

		// A terrain hit also returns true. Callers that care about terrain check the type.
		return (targetType != eZombieTargetType.eZombieTargetType_None);
	}

	private Vector3 aiStateAndZombieTypeToVaultOffset()
	{
		if (zombieWorldObject.entity.zedClass == eZombieType.Zed_Medium)
		{
			if (aiState == eAIState.Ais_VaultingOverFence)
			{
				return zombieMediumVaultLowOffset;
			}
			else if (aiState == eAIState.Ais_VaultingToPlatform)
			{
				return zombieMediumVaultHighOffset;
			}
			else
			{
				return zombieMediumVaultWindowOffset;
			}
		}
		else if (zombieWorldObject.entity.zedClass == eZombieType.Zed_Slow)
		{
			if (aiState == eAIState.Ais_VaultingOverFence)
			{
				return zombieSlowVaultLowOffset;
			}
			else if (aiState == eAIState.Ais_VaultingToPlatform)
			{
				return zombieSlowVaultHighOffset;
			}
			else
			{
				return zombieSlowVaultWindowOffset;
			}
		}
		else
		{
			if (aiState == eAIState.Ais_VaultingOverFence)
			{
				return zombieFastVaultLowOffset;
			}
			else if (aiState == eAIState.Ais_VaultingToPlatform)
			{
				return zombieFastVaultHighOffset;
			}
			else
			{
				return zombieFastVaultWindowOffset;
			}
		}
	}
}
