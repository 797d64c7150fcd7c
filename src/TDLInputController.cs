/*
 * Reads the local player's input through cInput each frame and turns it into movement, crouch,
 * jump and sprint requests on the character motor. When no menu covers the game, it also resolves
 * what the camera points at and runs fire, aim, grab, kick and reload actions against it. Update
 * drives everything: it returns early while game controls are inactive, builds a direction vector,
 * and forces an early network send when a movement-related key changes. It then refreshes the
 * shared cursor-target fields on the local player manager before calling the per-key handlers,
 * which read and overwrite those same fields. Primary fire tries gun, hammer, sledge, axe and
 * other melee in turn before falling back to dropping or punching. A grab press is handled across
 * down, hold and up calls that share justDropped, isGraspingDoor and grabKeyHoldTime.
 */
using System;
using UnityEngine;

[AddComponentMenu("Character/TDL Character Motor")]
[RequireComponent(typeof(CharacterController))]
public class TDLInputController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to the latest instance; sendNext dereferences it, so it must not be called
	/// before any Awake has run.
	/// </summary>
	public static TDLInputController Singleton;

	[NonSerialized]
	public TDLCharacterMotor motor;

	/// <summary>
	/// Toggled by the Auto Run key, cleared whenever a move key is held, and copied to the motor
	/// each frame; Awake resets it to false.
	/// </summary>
	private bool autoRun = true;

	[NonSerialized]
	public float fireKeyHoldTime = 0.0f;

	[NonSerialized]
	public float grabKeyHoldTime = 0.0f;

	private float sendDelay = 0.0f;

	/// <summary>
	/// Scales raw mouse deltas, after look sensitivity is applied, before they move a grasped door.
	/// </summary>
	public float mouseToDoorMult = 2.0f;

	/// <summary>
	/// Set when a grab press dropped a carried item, so the hold and release of that same press do
	/// nothing more.
	/// </summary>
	private bool justDropped = false;

	/// <summary>
	/// True from a grab press on a door until its release, when checkGrabUp also clears the door
	/// reference.
	/// </summary>
	private bool isGraspingDoor = false;

	/// <summary>
	/// Zeroes the singleton motor's send timer; Update calls it on any edge of a move, crouch,
	/// auto-run or jump key.
	/// </summary>
	public static void sendNext()
	{
		if (Singleton.motor != null)
		{
			Singleton.motor.sendTimer = 0.0f;
		}
	}

	void Awake()
	{
		Singleton = this;
		// Requires a TDLCharacterMotor on the same GameObject; isCrouched and Update use motor
		// without null checks.
		motor = GetComponent<TDLCharacterMotor>();
        autoRun = false;
	}

	public bool isCrouched
	{
		get
		{
			return motor.crouched;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// While controls are inactive, any attached rigidbody has gravity switched off and no
		// input is read this frame; nothing in this class turns gravity back on.
		if (!TheDeadLinger.tdl.gameControlsActive)
		{
			if (rigidbody && rigidbody.useGravity)
			{
				rigidbody.useGravity = false;
			}
			return;
		}

        bool sprint = cInput.GetKey("Sprint");

        // ---- Directional input

        Vector3 directional_movement;
        float axis_forward = 0.0f;

        // Forward beats backward and left beats right when both are held, so each axis is -1, 0 or
        // 1.
        if (cInput.GetKey("Move Forward"))
        {
            axis_forward = 1.0f;
        }
        else if (cInput.GetKey("Move Backward"))
        {
            axis_forward = -1.0f;
        }
        
        float axis_right = 0.0f;

        if (cInput.GetKey("Move Left"))
        {
            axis_right = -1.0f;
        }
        else if (cInput.GetKey("Move Right"))
        {
            axis_right = 1.0f;
        }

		// Dizziness
		if (LocalPlayerManager.p.tdlPlayer.isDizzy)
		{
			// Dizziness inverts both axes, e.g. holding forward moves the player backward.
			axis_forward *= -1;
			axis_right *= -1;
		}

        directional_movement = new Vector3(axis_right, 0.0f, axis_forward);

        // Auto-run replaces the key direction with straight ahead; a move key held this frame
        // clears autoRun only further down, so that one frame still moves forward.
        if (autoRun)
        {
			directional_movement = new Vector3(0.0f, 0.0f, 1.0f);
        }

        // An open backpack dialog cancels all movement, auto-run included.
        if (BackpackPopupDialog.visible)
        {
            directional_movement = Vector3.zero;
        }

        // ---- Other input

        if (cInput.GetKeyDown("Auto Run"))
        {
            // The toggle comes after the direction was chosen, so movement changes next frame,
            // though motor.autoRun below receives the new value at once.
            autoRun = !autoRun;
        }

        if (cInput.GetKeyDown("Toggle Crouch"))
        {
            motor.crouched = !motor.crouched;
        }

        // ---- Do some immediacy overrides

        if (cInput.GetKey("Move Forward") || cInput.GetKey("Move Backward") || cInput.GetKey("Move Left") || cInput.GetKey("Move Right"))
        {
            autoRun = false;
        }

        // ---- Let's run some network stuff

        if (cInput.GetKeyDown("Move Forward") || 
            cInput.GetKeyDown("Move Backward") || 
            cInput.GetKeyDown("Move Left") || 
            cInput.GetKeyDown("Move Right") || 

            cInput.GetKeyUp("Move Forward") || 
            cInput.GetKeyUp("Move Backward") || 
            cInput.GetKeyUp("Move Left") || 
            cInput.GetKeyUp("Move Right") || 

            cInput.GetKeyDown("Toggle Crouch") ||
            cInput.GetKeyDown("Auto Run") ||
            cInput.GetButtonDown("Jump") ||
            cInput.GetButtonUp("Jump"))
        {
            // A press or release of any move key, a crouch or auto-run toggle, or either jump edge
            // zeroes the motor's send timer.
            sendNext();
        }

        // ---- Backpack override - change item sets ----

        if (Input.GetKeyDown("1") || Input.GetKeyDown("2"))
        {
            // Keys 1 and 2 are read directly from Input, not through cInput mappings, and switch
            // the backpack item set whether or not the dialog is visible.
            BackpackPopupDialog.thisInstance.changeItemSet();
        }

        // ---- Instigate the directional input

        if (directional_movement != Vector3.zero)
        {
            // Convert to a normalized vector.
            float tempMag = directional_movement.magnitude;
            // Keyboard axes give a magnitude of 1 or about 1.414; normalising, clamping to 1 and
            // squaring leaves a unit vector in both cases, e.g. (1,0,1) becomes (0.707,0,0.707).
            directional_movement /= tempMag;

            // Take the min of magnitude and 1.
            tempMag = Mathf.Min(1.0f, tempMag);

            // apply a curve.

            tempMag *= tempMag;

            // rescale.
            directional_movement *= tempMag;
        }

        // The local-space direction is rotated into world space by this transform's rotation
        // before the motor sees it.
        motor.inputMoveDirection = transform.rotation * directional_movement;
        // Jump is passed as the held state every frame, not as an edge.
        motor.inputJump = cInput.GetButton("Jump");
        
		// Fly toggling exists only while ReleaseMode is false, and it mirrors the new state onto
		// the player's flyMode.
		if (!TheDeadLinger.ReleaseMode)
		{
			if (cInput.GetButtonDown("Fly"))
			{
				// toggle fly
				motor.inputFly = !motor.inputFly;
				LocalPlayerManager.p.tdlPlayer.flyMode = motor.inputFly;
				if (motor.inputFly)
				{
					DebugConsole.Log("Fly On");
				}
				else
				{
					DebugConsole.Log("Fly Off");
				}
			}
		}

        motor.autoRun = autoRun;
		motor.sprint = sprint;

		// Make sure we don't fall through the world.
		if (transform.position.y < Scenario.Singleton.altitudeAt(LocalPlayerManager.p.tdlPlayer.wp) - 2f)
		{
			// More than 2 below the terrain altitude at the player's world position snaps the body
			// to 2 above it; e.g. altitude 10 and y 7.5 moves y to 12.
			Vector3 pos = new Vector3(transform.position.x,
			                          Scenario.Singleton.altitudeAt(LocalPlayerManager.p.tdlPlayer.wp) + 2,
			                          transform.position.z);
			transform.position = pos;
		}

        // ------ Play game ------

		if (!TDLMenuCommon.thisInstance.isPoppedOver() &&
            !LocalPlayerManager.p.tdlPlayer.isActing &&
            LocalPlayerManager.p.tdlPlayer.inGameVisible &&
            LocalPlayerManager.p.localCamera)
		{
			// Both typed targets are cleared first, so no stale hittable or moveable survives when
			// the probe hits nothing or a different kind of object.
			LocalPlayerManager.p.cursorTargetHittable = null;
			LocalPlayerManager.p.cursorTargetMoveable = null;

            float cursor_raylength;
			// A forward probe of 3 from the camera fills the shared cursor target, head-shot flag
			// and hit GameObject that every handler below reads.
			LocalPlayerManager.p.cursorTarget = Persona.solveForwardObject(3, LocalPlayerManager.p.localCamera.transform, LocalPlayerManager.p.tdlPlayer, out cursor_raylength, out LocalPlayerManager.p.cursorTargetIsHeadShot, out LocalPlayerManager.p.cursorTargetGameObject);
			if (LocalPlayerManager.p.cursorTarget != null)
			{
				if (LocalPlayerManager.p.cursorTarget.isHittable)
				{
					// Each cast is filled only when the target reports that capability, so either
					// one can be null while cursorTarget is set.
					LocalPlayerManager.p.cursorTargetHittable = LocalPlayerManager.p.cursorTarget as Hittable;
				}

				if (LocalPlayerManager.p.cursorTarget.isMoveable)
				{
					LocalPlayerManager.p.cursorTargetMoveable = LocalPlayerManager.p.cursorTarget as Moveable;
				}
			}


			// On the press frame both the down handler and the hold handler run.
			if (cInput.GetKeyDown("Primary Fire"))
			{
				checkPrimaryFireDown();
			}

			if (cInput.GetKey("Primary Fire"))
			{
				checkPrimaryFireHold();
			}

			if (cInput.GetKeyUp("Primary Fire"))
			{
				checkPrimaryFireUp();
			}
			
			if (cInput.GetKeyDown("Aim"))
			{
				checkAimDown();
			}

			if (cInput.GetKey("Aim"))
			{
				checkAimHold();
			}

			if (cInput.GetKeyUp("Aim"))
			{
				checkAimUp();
			}
			
			if (cInput.GetKeyDown("Grab"))
			{
				checkGrabDown();
			}

			if (cInput.GetKey("Grab"))
			{
				checkGrabHold();
			}
			
			if (cInput.GetKeyUp("Grab"))
			{
				checkGrabUp();
			}
			
			if (cInput.GetKeyDown("Kick"))
			{
				checkKickDown();
			}
			
			if (cInput.GetKeyDown("Reload"))
			{
				checkReloadDown();
			}

			if (cInput.GetKeyDown("Ironsights"))
			{
				// Forced iron sights flip only while a scoped gun is equipped.
				if (LocalPlayerManager.p.inventory.isEquippedGunScopped)
				{
					LocalPlayerManager.p.aimDownSightsIron = !LocalPlayerManager.p.aimDownSightsIron;
					DebugConsole.Log("Force Iron Sights: " + LocalPlayerManager.p.aimDownSightsIron);
				}
			}
		}
	}

	public void reorigin()
	{
		// Moves this transform to the player's world position converted to client coordinates by
		// toClient.
		transform.position = LocalPlayerManager.p.tdlPlayer.wp.toClient();
	}

    /// <summary>
    /// Handles one fire press by trying each equipped tool in priority order; the gun branch always
    /// ends the method, while hammer, sledge, axe and melee return only when they acted, otherwise
    /// letting later branches run.
    /// </summary>
    private void checkPrimaryFireDown()
    {
		TDLPlayer p = LocalPlayerManager.p.tdlPlayer;
		PlayerInventory inv = LocalPlayerManager.p.inventory;

		// Reset even when the press is ignored just below.
		fireKeyHoldTime = 0.0f;
		if (LocalPlayerManager.p.tdlPlayer.isActing || TDLMenuCommon.thisInstance.isPoppedOver())
		{
			return;
		}
		
		// Let's test the primary fire action, depending on equipped item.
		PlayerInventoryItem tdlItem = inv.getEquippedGun();
		if (tdlItem != null)
		{		// ---- Gun ----
            DebugConsole.Log("Shoot");

            // Determine fire or reload-in.
            if (inv.fireGunIf(tdlItem))
            {
                // A successful fireGunIf starts a 0.1 s one-hand shooting action.
                p.beginActing(0.1f, eMovementStyle.eMovementStyle_U_OneHandRightShoot);

                // Fire.
                LocalPlayerManager.p.cursorTargetHittable = null;
                LocalPlayerManager.p.cursorTargetMoveable = null;

                float cursor_raylength;
                // The shot re-probes over 500 rather than the per-frame 3, so the shared cursor
                // fields now describe the shot's target.
                LocalPlayerManager.p.cursorTarget = Persona.solveForwardObject(500, LocalPlayerManager.p.localCamera.transform, LocalPlayerManager.p.tdlPlayer, out cursor_raylength, out LocalPlayerManager.p.cursorTargetIsHeadShot, out LocalPlayerManager.p.cursorTargetGameObject);
                if (LocalPlayerManager.p.cursorTarget != null)
                {
                    if (LocalPlayerManager.p.cursorTarget.isHittable)
                    {
                        LocalPlayerManager.p.cursorTargetHittable = LocalPlayerManager.p.cursorTarget as Hittable;
                    }

                    if (LocalPlayerManager.p.cursorTarget.isMoveable)
                    {
                        LocalPlayerManager.p.cursorTargetMoveable = LocalPlayerManager.p.cursorTarget as Moveable;
                    }
                }

                SfxScripts.PlaySfx(tdlItem, "fire");
                // Zombies hear the shot. addNoise takes metres; 50 m is the range in which they decide fastest.
                p.addNoise(50);

                if (LocalPlayerManager.p.cursorTarget != null)
                {
                    DebugConsole.Log("Shoot at " + LocalPlayerManager.p.cursorTarget.entity.entityName + " #" + LocalPlayerManager.p.cursorTarget.uid);

                    // Players and zombies get their own damage rules; only other Hittable targets
                    // reach the generic branch, with full damage and a knockback default of 100.
                    if (LocalPlayerManager.p.cursorTarget is TDLPlayer)
                    {
                        // Players take full projectile damage on a head shot and half elsewhere,
                        // e.g. 40 becomes 20 on a body hit.
                        float damage = tdlItem.lootEntry.projectileDamage;
                        if (!LocalPlayerManager.p.cursorTargetIsHeadShot)
                        {
                            damage = damage * 0.5f;
                        }

                        TDLPlayer target = LocalPlayerManager.p.cursorTarget as TDLPlayer;
                        target.takeDamage(damage, tdlItem.lootEntry.getFloatAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_PRIMARY_PROJECTILE_KNOCKBACK, 0.1f), eDamageType.eDamageType_Projectile, p, false);
                    }
                    else if (LocalPlayerManager.p.cursorTarget is Zombie)
                    {
                        // Zombies ignore the weapon's damage value: a head shot deals 1000 and any
                        // other hit deals 0.01.
                        float damage = 0.01f;
                        if (LocalPlayerManager.p.cursorTargetIsHeadShot)
                        {
                            damage = 1000;
                        }

                        Zombie target = LocalPlayerManager.p.cursorTarget as Zombie;
                        target.takeDamage(damage, tdlItem.lootEntry.getFloatAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_PRIMARY_PROJECTILE_KNOCKBACK, 0.1f), eDamageType.eDamageType_Projectile, p, false);
                    }
                    else if (LocalPlayerManager.p.cursorTarget is Hittable)
                    {
                        (LocalPlayerManager.p.cursorTarget as Hittable).takeDamage(tdlItem.lootEntry.projectileDamage, tdlItem.lootEntry.getFloatAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_PRIMARY_PROJECTILE_KNOCKBACK, 100), eDamageType.eDamageType_Projectile, LocalPlayerManager.p.tdlPlayer, false);
                    }
                }
                else
                {
                    // Can add effect here for hitting nothing.
                }
            }
            else
            {
				// This will either be a magazine swap or reload or just "click".
                if (inv.reloadSingleShotIf())
                {
                    // When reloadSingleShotIf succeeds, this starts a 1 s reload action with its
                    // sound; otherwise only a 0.1 s action runs, with a dry click.
                    p.beginActing(1.0f, eMovementStyle.eMovementStyle_U_TwoHandReload);

					SfxScripts.PlaySfx(tdlItem, "reload");
                } 
				else
				{
					p.beginActing(0.1f, eMovementStyle.eMovementStyle_U_TwoHandReload);

					SfxScripts.PlaySfx(tdlItem, "click");
				}
            }

            // A gun press never falls through to the melee branches, whatever happened above.
            return;
        }

		// ---- Hammer ----
		tdlItem = inv.getEquippedHammer();
		// The hammer acts only with something under the cursor: it nails a carried object onto it,
		// or otherwise tries to unnail the target.
		if (tdlItem != null && LocalPlayerManager.p.cursorTarget)
		{
			p.beginActing(1.0f, eMovementStyle.eMovementStyle_U_OneHandRightHammer);

			if (LocalPlayerManager.p.tdlPlayer.carryObject)
			{
				DebugConsole.Log("Nail " + LocalPlayerManager.p.tdlPlayer.carryObject.entity.entityName
					+ " to " + LocalPlayerManager.p.cursorTarget.entity.entityName + " #" + LocalPlayerManager.p.cursorTarget.uid);
			}
			else
			{
				DebugConsole.Log("Un-Nail " + LocalPlayerManager.p.cursorTarget.entity.entityName + " #" + LocalPlayerManager.p.cursorTarget.uid);
			}

			// If nailing does nothing, the press goes on to the sledge, axe and melee checks with
			// the hammer action already started.
			if (tryNailing())
			{
				return;
			}

			// Drop to Sledge Hammer
		}

		// ---- Sledge Hammer ----
		tdlItem = inv.getEquippedSledgeHammer();
		if (tdlItem != null)
		{
			p.beginActing(1.0f, eMovementStyle.eMovementStyle_U_OneHandRightHammer);

			// Only a carried object can be pounded; without one this branch just starts the action
			// and falls through.
			if (LocalPlayerManager.p.tdlPlayer.carryObject)
			{
				DebugConsole.Log("Pound " + LocalPlayerManager.p.tdlPlayer.carryObject.entity.entityName + " with sledge.");

				if (tryFencposting())
				{
					return;
				}
			}
		}

		// ---- Axe ----
		tdlItem = inv.getEquippedAxe();
		if (tdlItem != null)
		{
            FPArmsManager.initiateHammer();
			p.beginActing(1.0f, eMovementStyle.eMovementStyle_U_OneHandRightHammer);

			// A tree entity under the cursor that is Hittable takes the axe's wood-cutting damage
			// directly.
			if (LocalPlayerManager.p.cursorTarget != null && (LocalPlayerManager.p.cursorTarget.entity.isTree) && (LocalPlayerManager.p.cursorTarget is Hittable))
			{
				DebugConsole.Log("Chop " + LocalPlayerManager.p.cursorTarget.entity.entityName + " #" + LocalPlayerManager.p.cursorTarget.uid);

				SfxScripts.PlaySfx("axe_chop");

				(LocalPlayerManager.p.cursorTarget as Hittable).takeDamage(
                        tdlItem.lootEntry.meleeCutWood,
						tdlItem.lootEntry.getFloatAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_PRIMARY_MELEE_KNOCKBACK, 0.1f), eDamageType.eDamageType_Sharp, p, false);
				return;
			}
			else
			{
				// Otherwise a probe of 3, starting 0.85 above the player's position and running
				// along the avatar's facing, looks for a terrain tree record.
				float forwardRayLength = 100;
				TreeRec trec = null;
				ScenarioBlock block = null;
				bool gotOne = LocalPlayerManager.p.tdlPlayer.solveSpecialTree(3, LocalPlayerManager.p.tdlPlayer.wp.toClient() + new Vector3(0, 0.85f, 0), LocalPlayerManager.p.avatar.transform.forward, out forwardRayLength, out trec, out block);
				if (gotOne)
				{
					// Each chop subtracts the cut value from the record; e.g. damage 30 with cut
					// 12 takes three chops to reach 0 or below.
					trec.damage -= tdlItem.lootEntry.meleeCutWood;

					SfxScripts.PlaySfx("axe_chop");

					DebugConsole.Log("Chop terrain tree instance, damage=" + trec.damage);
					if (trec.damage <= 0.0f)
					{
						SfxScripts.PlaySfx("tree_fall_large");

						// Felling is applied locally first, then sent to all other peers only when
						// acting as client or server.
						block.CutDownTreeRec(trec);

						if (Network.isClient || Network.isServer)
						{
							TreeChopNetMsg t = new TreeChopNetMsg(trec.truid);
							TheDeadLinger.sendRPC(RPCMode.Others, t, "TreeChopNetMsg");
						}
					}
					// Any terrain-tree hit ends the press, felled or not; a miss falls through to
					// the melee check.
					return;
				}
			}
		}

		// ---- Other Melee Item ----
		tdlItem = inv.getEquippedMeleeWeapon();
		if (tdlItem != null)
		{
			p.beginActing(1.0f, eMovementStyle.eMovementStyle_U_OneHandRightHammer);

			if (MeleeWeaponAttackTarget(tdlItem))
			{
				return;
			}
		}

		// ---- Other ----
		if (LocalPlayerManager.p.tdlPlayer.isCarrying)
		{
			// Drop held item.
			LocalPlayerManager.p.tdlPlayer.endCarry(true);
		}
		else
		{
			// Punch
			p.beginActing(0.7f, eMovementStyle.eMovementStyle_U_OneHandRightPunch);

			// A punch deals 10 damage with 0.1 knockback after a 0.7 s action and costs 0.05
			// stamina.
			PunchOrKickTarget(10f, 0.1f);
			LocalPlayerManager.p.tdlPlayer.removeStamina(0.05f);
		}
	}

	private void checkPrimaryFireHold()
	{
	}

	private void checkPrimaryFireUp()
	{
		fireKeyHoldTime = 0.0f;
	}

	/// <summary>
	/// One grab press chooses, in priority order, grasping a door under the cursor, dropping a
	/// carried item, or picking up a carriable target that is not nailed.
	/// </summary>
	private void checkGrabDown()
	{
		DebugConsole.Log("Grab Down");

		TDLPlayer p = LocalPlayerManager.p.tdlPlayer;

        justDropped = false;
		grabKeyHoldTime = 0.0f;

        if (LocalPlayerManager.p.cursorTargetGameObject != null && LocalPlayerManager.p.cursorTargetGameObject.GetComponent<DoorCollisionHandler>() != null)
        {
            isGraspingDoor = true;
            LocalPlayerManager.p.grabedDoorScript = LocalPlayerManager.p.cursorTargetGameObject.GetComponent<DoorCollisionHandler>();
        }
        else if (p.isCarrying)
        {
            DebugConsole.Log("Drop held item.");
            LocalPlayerManager.p.tdlPlayer.endCarry(false);
            justDropped = true;
        }
        else if (LocalPlayerManager.p.cursorTargetMoveable != null && LocalPlayerManager.p.cursorTargetMoveable.canBeCarried && !LocalPlayerManager.p.cursorTargetMoveable.isNailed)
        {
            DebugConsole.Log("Carry item.");
            LocalPlayerManager.p.tdlPlayer.beginCarry();
            DebugConsole.Log("isCarrying=" + LocalPlayerManager.p.tdlPlayer.isCarrying);
        }

        TheDeadLinger.tdl.setCursorIf();
	}
	
	private void checkGrabHold()
	{
        // A press that dropped an item does no hold work, so hold time stays 0 until release.
        if (justDropped)
        {
            return;
        }

		grabKeyHoldTime += Time.deltaTime;
		DebugConsole.Log("Grab Hold: grabKeyHoldTime=" + grabKeyHoldTime);
        DebugConsole.Log("isCarrying=" + LocalPlayerManager.p.tdlPlayer.isCarrying);

        // While a door is held, each frame's raw mouse movement times look sensitivity times
        // mouseToDoorMult moves it; e.g. raw 0.5, sensitivity 4 and multiplier 2 give 4.
        if (LocalPlayerManager.p.grabedDoorScript != null)
        {
            float mouse_x = cInput.GetAxisRaw("Mouse X") * TDLMouseLook.Instance.sensitivityX * mouseToDoorMult;
            float mouse_y = cInput.GetAxisRaw("Mouse Y") * TDLMouseLook.Instance.sensitivityY * mouseToDoorMult;

            LocalPlayerManager.p.grabedDoorScript.moveByMouseDeltas(mouse_x, mouse_y);
        }

        TheDeadLinger.tdl.setCursorIf();
	}

	private void checkGrabUp()
	{
		DebugConsole.Log("Grab Up: justDropped=" + justDropped + " grabKeyHoldTime=" + grabKeyHoldTime);
        DebugConsole.Log("isCarrying=" + LocalPlayerManager.p.tdlPlayer.isCarrying);

        // Releasing a door ends the grasp and skips the inventory check entirely.
        if (isGraspingDoor)
        {
            isGraspingDoor = false;
            LocalPlayerManager.p.grabedDoorScript = null;
            grabKeyHoldTime = 0.0f;
            return;
        }

		if (justDropped)
		{
			justDropped = false;
		}
		else
		{
			TDLPlayer p = LocalPlayerManager.p.tdlPlayer;
			// A release under 0.5 s while carrying stores the item; a longer hold keeps carrying
			// it. The pickup press counts too, so a single quick tap on a carriable picks it up
			// and stores it.
			if (LocalPlayerManager.p.tdlPlayer.isCarrying && grabKeyHoldTime < 0.5f)
			{
				DebugConsole.Log("Item grab to inventory.");
				p.takeInventoryTarget();
			}
		}

		grabKeyHoldTime = 0.0f;
		TheDeadLinger.tdl.setCursorIf();
	}

	private void checkAimDown()
	{
		// Aim changes sight mode only with a scoped gun equipped.
		if (LocalPlayerManager.p.inventory.isEquippedGunScopped)
		{
			LocalPlayerManager.p.toggleSightMode();
		}
	}
	
	private void checkAimHold()
	{
	}
	
	private void checkAimUp()
	{
	}

	/// <summary>
	/// A kick is a 1.5 s action dealing 20 damage with knockback 1 for 0.05 stamina, twice a
	/// punch's damage and ten times its knockback.
	/// </summary>
	private void checkKickDown()
	{
		TDLPlayer p = LocalPlayerManager.p.tdlPlayer;
		p.beginActing(1.5f, eMovementStyle.eMovementStyle_L_Kick);

		PunchOrKickTarget(20f, 1f);
		LocalPlayerManager.p.tdlPlayer.removeStamina(0.05f);
	}

	/// <summary>
	/// With the backpack dialog enabled the key starts a reload task when allowed; otherwise it
	/// racks the bolt when a magazine can be swapped.
	/// </summary>
	private void checkReloadDown()
	{
		TDLPlayer p = LocalPlayerManager.p.tdlPlayer;

        if (BackpackPopupDialog.thisInstance.enabled)
        {
            if (LocalPlayerManager.p.inventory.canReload)
            {
                p.beginReloadTask();
            }
        }
        else
        {
            if (LocalPlayerManager.p.inventory.canSwapMagazine())
            {
                p.beginRackbolt();
            }
        }
	}
	
	/// <summary>
	/// Applies an empty-hand hit to the cursor GameObject, testing door, replaceable object,
	/// Hittable entity, then draggable or carriable entity; only the first match is hit, and no
	/// target means nothing happens.
	/// </summary>
	private void PunchOrKickTarget(float damage, float knockBackMeters)
	{
		GameObject target = LocalPlayerManager.p.cursorTargetGameObject;

		if (target == null)
		{
			return;
		}

		WorldObject entity = LocalPlayerManager.p.cursorTarget;

		// Check for door.

		if (target.GetComponent<DoorCollisionHandler>() != null)
		{
			GameObject avatar = LocalPlayerManager.p.avatar;

			// Doors receive the avatar's position and a push of 5 along its facing, plus the
			// knockback and damage given.
			target.GetComponent<DoorCollisionHandler>().takeImpact(avatar.transform.position, avatar.transform.forward * 5f, knockBackMeters, damage);
		}
		else if (target.GetComponent<ReplaceableCollisionHandler>())
		{
			target.GetComponent<ReplaceableCollisionHandler>().takeImpact(damage);
		}
		else if (entity is Hittable)
		{
			DebugConsole.Log("Kick or Punch at " + entity.entity.entityName + " #" + entity.uid);

			TDLPlayer p = LocalPlayerManager.p.tdlPlayer;
			entity.takeDamage(damage, knockBackMeters, eDamageType.eDamageType_EmptyHand, p, false);
		}
		else if (entity.entity.drag || entity.entity.carry)
		{
			DebugConsole.Log("Kick or Punch at " + entity.entity.entityName + " #" + entity.uid);

			if (entity.isMoveable)
			{
				(entity as Moveable).takeLocalOwnership();
			}

			// The force is this transform's forward times knockback times 10, e.g. a kick's
			// knockback of 1 gives 10.
			if (target.rigidbody != null)
			{
				target.rigidbody.AddForce(transform.forward * knockBackMeters * 10);
			}
		}
	}

	/// <summary>
	/// Uses the same target order as PunchOrKickTarget, but with fixed door and replaceable impacts
	/// and damage from the item; returns true when something was hit so the fire press stops, and
	/// false when there is no cursor GameObject or nothing matches.
	/// </summary>
	private bool MeleeWeaponAttackTarget(PlayerInventoryItem i)
	{
		GameObject target = LocalPlayerManager.p.cursorTargetGameObject;

		if (target == null)
		{
			return false;
		}

		WorldObject entity = LocalPlayerManager.p.cursorTarget;

		// Check for door.

		if (target.GetComponent<DoorCollisionHandler>() != null)
		{
			GameObject avatar = LocalPlayerManager.p.avatar;

			target.GetComponent<DoorCollisionHandler>().takeImpact(avatar.transform.position, avatar.transform.forward * 5f, 1, 10);

			return true;
		}
		else if (target.GetComponent<ReplaceableCollisionHandler>())
        {
            target.GetComponent<ReplaceableCollisionHandler>().takeImpact(10);

			return true;
        }
		else if (entity is Hittable)
		{
			DebugConsole.Log("Melee Weapon attack at " + entity.entity.entityName + " #" + entity.uid);

			// Damage falls back from melee attack damage to primary, then secondary melee damage,
			// and finally 10; a zero attribute counts as missing.
			float damage = i.lootEntry.getFloatAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_MELEE_ATTACK_DAMAGE, 0.0f);
			if (damage == 0.0f)
			{
				damage = i.lootEntry.getFloatAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_PRIMARY_MELEE_DAMAGE, 0.0f);
			}

			if (damage == 0.0f)
			{
				damage = i.lootEntry.getFloatAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_SECONDARY_MELEE_DAMAGE, 0.0f);
			}

			if (damage == 0.0f)
			{
				damage = 10f;
			}
			
			if (entity.isZombie)
			{
				float raylength;
				// Zombies are re-probed over 2 to refresh the head-shot flag, which also
				// overwrites the shared cursor fields; a body hit keeps 1%, e.g. 50 becomes 0.5.
				LocalPlayerManager.p.cursorTarget = Persona.solveForwardObject(2, LocalPlayerManager.p.localCamera.transform, LocalPlayerManager.p.tdlPlayer, out raylength, out LocalPlayerManager.p.cursorTargetIsHeadShot, out LocalPlayerManager.p.cursorTargetGameObject);
				if (!LocalPlayerManager.p.cursorTargetIsHeadShot)
				{
					damage *= 0.01f;
				}
			}
			
			float knockback = i.lootEntry.getFloatAttribute(eItemAttributeCode.ITEM_ATTRIBUTE_CODE_PRIMARY_MELEE_KNOCKBACK, 1f);
			TDLPlayer p = LocalPlayerManager.p.tdlPlayer;
			(entity as Hittable).takeDamage(damage, knockback, eDamageType.eDamageType_EmptyHand, p, false);

			return true;
		}
		else if (entity.entity.drag || entity.entity.carry)
		{
			DebugConsole.Log("Melee Weapon attack at " + entity.entity.entityName + " #" + entity.uid);

			if (entity.isMoveable)
			{
				(entity as Moveable).takeLocalOwnership();
			}

			if (target.rigidbody != null)
			{
				// This push ignores knockback: a fixed 10 along this transform's forward.
				target.rigidbody.AddForce(transform.forward * 10);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Nails the carried object when isInPositionToBeNailed accepts it against the avatar's forward
	/// with tolerance 0.1, or unnails a nailed cursor target when nothing is carried; returns false
	/// otherwise so the fire press continues.
	/// </summary>
	private bool tryNailing()
	{
		Moveable m = LocalPlayerManager.p.tdlPlayer.carryObject;

		if (m && m.entity.nailable && m.isInPositionToBeNailed(LocalPlayerManager.p.tdlPlayer.avatar.transform.forward,
		                                                       0.1f /* WithinXDegrees */))
		{
			m.takeLocalOwnership();
			
			// Pose is saved before endCarry and written back afterwards, so the object is nailed
			// at the position and rotation it had while carried.
			WorldPosition p = m.wp;
			Quaternion r = m.rot;
            LocalPlayerManager.p.tdlPlayer.endCarry();
			m.wp = p;
			m.rot = r;
			
			m.nail();
			
			return true;
		}
		else if (!m && LocalPlayerManager.p.cursorTargetMoveable && LocalPlayerManager.p.cursorTargetMoveable.isNailed)
		{
			LocalPlayerManager.p.cursorTargetMoveable.unnail();
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Drives a carried post into the ground when it lines up with the avatar's down vector; the
	/// only caller invokes it while carrying.
	/// </summary>
	private bool tryFencposting()
	{
		Moveable m = LocalPlayerManager.p.tdlPlayer.carryObject;
		m.takeLocalOwnership();
		
		if (m.entity.post && m.isInPositionToBeFenceposted(-LocalPlayerManager.p.tdlPlayer.avatar.transform.up,
		                                                                      0.1f /* WithinXDegrees */))
		{
			// The stamina cost scales with frame time, e.g. 0.016 s costs 0.0008.
			LocalPlayerManager.p.tdlPlayer.removeStamina(Time.deltaTime * 0.05f);

			WorldPosition p = m.wp;
			Quaternion r = m.rot;
            LocalPlayerManager.p.tdlPlayer.endCarry();
			m.wp = p;
            m.rot = r;

            // Height becomes the terrain altitude at the held position plus 0.8 times the
            // collider's lowest world y; e.g. altitude 10 and min y 2 give 11.6.
            m.wp.y = Scenario.Singleton.altitudeAt(p) + 0.8f * m.avatar.collider.bounds.min.y;
            m.fencepost();
			
			return true;
		}
		return false;
	}
}
