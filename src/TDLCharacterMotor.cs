using System;
using UnityEngine;

/// <summary>
/// The motor of the local player rig (the game's take on the Standard Assets CharacterMotor).
/// TDLInputController fills the input fields each frame; the motor turns them into a velocity,
/// adds gravity, moves the CharacterController and keeps the body on the terrain
/// (Scenario.altitudeAt). It also keeps the local TDLPlayer's position and rotation in step with
/// the rig and sends them to the peers when sendTimer runs out.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class TDLCharacterMotor : MonoBehaviour
{
	public class TDLCharacterMotorMovement
	{
		public float maxForwardSpeed = 4.0f;
		public float maxSidewaysSpeed = 3.0f;
		public float maxBackwardsSpeed = 2.5f;
		public float sprintMultiplier = 1.75f;
		public float crouchMultiplier = 0.5f;
		public float flySpeed = 15.0f;
		public float debugFastMultiplier = 5.0f;

		// How fast the horizontal velocity follows the input, on the ground and in the air.
		public float maxGroundAcceleration = 30.0f;
		public float maxAirAcceleration = 5.0f;

		public float gravity = 9.81f;
		public float maxFallSpeed = 30.0f;
		public float jumpHeight = 1.0f;

		// The current velocity in metres per second (client space).
		[NonSerialized]
		public Vector3 velocity = Vector3.zero;
	}

	// The local player's rig; WorldObject and TDLPlayer use it as the local player's avatar.
	public static GameObject GlobalTDLPlayerControllerGameObject = null;

	public TDLCharacterMotorMovement movement = new TDLCharacterMotorMovement();

	// Height of the rig's origin above its feet.
	public float feetBelowOrigin = 1.0f;
	// When walking down a slope the body follows the ground down to this far in one frame.
	public float stepDown = 0.3f;
	// Seconds between position updates to the peers.
	public float sendInterval = 0.25f;

	// ---- input, set by TDLInputController
	[NonSerialized]
	public Vector3 inputMoveDirection = Vector3.zero;	// world direction, length 0..1
	[NonSerialized]
	public bool inputJump = false;
	[NonSerialized]
	public bool inputFly = false;
	[NonSerialized]
	public bool autoRun = false;		// TDLInputController already turns auto-run into forward input
	[NonSerialized]
	public bool sprint = false;
	[NonSerialized]
	public bool crouched = false;

	// ---- state
	[NonSerialized]
	public bool grounded = false;
	[NonSerialized]
	public bool cClimbing = false;		// no climbable surfaces in this motor, so it stays false
	// Gravity is off while this is set: in fly mode, and for a dead body (TDLPlayer.startDie) until
	// the player has control again.
	[NonSerialized]
	public bool ungroundedDueToFlyMode = false;
	[NonSerialized]
	public bool DebugFastSpeeds = false;
	// Counts down to the next position update; TDLInputController.sendNext zeroes it.
	[NonSerialized]
	public float sendTimer = 0.0f;

	private CharacterController controller;
	private bool lastInputJump = false;

	void Awake()
	{
		GlobalTDLPlayerControllerGameObject = gameObject;
	}

	void Start()
	{
		controller = GetComponent<CharacterController>();
	}

	void Update()
	{
		if (LocalPlayerManager.NoPlayer)
			return;

		TDLPlayer p = LocalPlayerManager.p.tdlPlayer;
		float dt = Time.deltaTime;

		if (inputFly)
		{
			ungroundedDueToFlyMode = true;
		}
		else if (ungroundedDueToFlyMode && p.inGameVisible)
		{
			ungroundedDueToFlyMode = false;
		}

		// Input is only taken while the game has the controls (TDLInputController stops updating
		// it under a menu or the backpack screen).
		bool canControl = TheDeadLinger.tdl.gameControlsActive;
		Vector3 desired = canControl ? desiredHorizontalVelocity() : Vector3.zero;
		bool jumpPressed = canControl && inputJump && !lastInputJump;
		lastInputJump = inputJump;

		Vector3 v = movement.velocity;
		if (ungroundedDueToFlyMode)
		{
			v = desired;
			if (canControl && inputJump)
				v.y = movement.flySpeed * (DebugFastSpeeds ? movement.debugFastMultiplier : 1.0f);
			else if (canControl && crouched)
				v.y = -movement.flySpeed * (DebugFastSpeeds ? movement.debugFastMultiplier : 1.0f);
		}
		else
		{
			Vector3 h = new Vector3(v.x, 0.0f, v.z);
			Vector3 change = desired - h;
			float maxChange = (grounded ? movement.maxGroundAcceleration : movement.maxAirAcceleration) * dt;
			if (change.magnitude > maxChange)
				change = change.normalized * maxChange;
			h += change;

			float vy = v.y;
			if (grounded && jumpPressed)
			{
				vy = Mathf.Sqrt(2.0f * movement.jumpHeight * movement.gravity);
				grounded = false;
			}
			vy = Mathf.Max(vy - movement.gravity * dt, -movement.maxFallSpeed);
			v = new Vector3(h.x, vy, h.z);
		}

		CollisionFlags flags = controller.Move(v * dt);

		// The ground: what the controller stands on, or the terrain height. Below the terrain the
		// body is put back on top; just above it with nothing under it, when walking down a slope,
		// the body follows it down.
		float groundY = Scenario.Singleton.altitudeAt(WorldPosition.clientToWorld(transform.position)) + feetBelowOrigin;
		Vector3 pos = transform.position;
		bool wasGrounded = grounded;
		grounded = false;
		if (pos.y <= groundY || (wasGrounded && !ungroundedDueToFlyMode && v.y <= 0.0f && (flags & CollisionFlags.Below) == 0 && pos.y - groundY < stepDown))
		{
			pos.y = groundY;
			transform.position = pos;
			grounded = !ungroundedDueToFlyMode;
		}
		else if ((flags & CollisionFlags.Below) != 0 && v.y <= 0.0f)
		{
			grounded = !ungroundedDueToFlyMode;
		}
		if (grounded && v.y < 0.0f)
			v.y = 0.0f;
		movement.velocity = v;

		// The local player's world object follows the rig.
		p.wp = WorldPosition.clientToWorld(transform.position);
		p.rot = transform.rotation;

		sendTimer -= dt;
		if (sendTimer <= 0.0f)
		{
			sendTimer = sendInterval;
			if (Network.isServer)
			{
				TheDeadLinger.sendRPC(RPCMode.Others, new PlayerUpdateNetMsg(p), "PlayerUpdateNetMsg(1)");
			}
			else if (Network.isClient)
			{
				TheDeadLinger.sendRPC(RPCMode.Server, new PlayerUpdateNetMsg(p), "PlayerUpdateNetMsg(2)");
			}
		}
	}

	/// <summary>
	/// The input direction scaled by the speed for where it points relative to the body (forward,
	/// sideways or back), then by sprint, crouch, fly and the debug fast mode.
	/// </summary>
	private Vector3 desiredHorizontalVelocity()
	{
		Vector3 dir = new Vector3(inputMoveDirection.x, 0.0f, inputMoveDirection.z);
		if (dir.sqrMagnitude < 0.0001f)
			return Vector3.zero;

		Vector3 local = Quaternion.Inverse(transform.rotation) * dir;
		float speed;
		if (ungroundedDueToFlyMode)
			speed = movement.flySpeed;
		else if (local.z < 0.0f && -local.z >= Mathf.Abs(local.x))
			speed = movement.maxBackwardsSpeed;
		else if (Mathf.Abs(local.x) > local.z)
			speed = movement.maxSidewaysSpeed;
		else
			speed = movement.maxForwardSpeed * (sprint ? movement.sprintMultiplier : 1.0f);

		if (crouched && !ungroundedDueToFlyMode)
			speed *= movement.crouchMultiplier;
		if (DebugFastSpeeds)
			speed *= movement.debugFastMultiplier;

		return dir * speed;
	}
}
