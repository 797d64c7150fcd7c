using UnityEngine;

/// <summary>
/// A door leaf whose parent transform is the hinge; angles here are degrees around the hinge's
/// local Y, measured from the pose the door had at Start.
/// </summary>
public class DoorCollisionHandler : MonoBehaviour {

    [Tooltip("Default 90 but can be from -180 to 180")]
    public float openAngle = 90;
    [Tooltip("Usually 0")]
    public float closeAngle;
    [Tooltip("The name of the Audio Clip in AudioToolkit")]
    public string doorUnlatchSfxName = "door_unlatch";
    [Tooltip("The name of the Audio Clip in AudioToolkit")]
    public string doorLatchSfxName = "door_latch";
    [Tooltip("The name of the Audio Clip in AudioToolkit")]
    public string doorCreakSfxName = "door_creak";
    [Tooltip("The name of the Audio Clip in AudioToolkit")]
    public string doorImpactSfxName = "door_impact";
    [Tooltip("The name of the Audio Clip in AudioToolkit")]
    public string doorShatterSfxName = "door_shatter";
    [Tooltip("Default 100, when it hits 0 the door is shattered.")]
    public float hitPoints = 100;
    public bool doorLatched = true;
    [Tooltip( "Not yet used." )]
    public bool doorLocked = false;
    /// <summary>
    /// Becomes false when a network packet drives the door and true again on local input or impact,
    /// so only the side that moved it last sends updates.
    /// </summary>
    private bool isLocalOwnedDoor = true;
    private Transform doorHingeTransform;
    private float xAngle = 0;
    private float zAngle = 0;
    /// <summary>
    /// Hinge angle 0 maps to this local Y, so with a start Y of 180, a hinge angle of 90 writes a
    /// local Y of 270.
    /// </summary>
    private float doorZeroAngle; // the angle in local space around Y that represents hinge angle zero. The door may have been moved to fit.
    private float targetHingeAngle;
    private float hingeMoveTime;
    private float hingeElapsedTime;
    private bool isMoving = false;
    private bool hasAddedHinge = false;
    private float currentVelocity;  // all that SmoothDampAngle wants to have passed back to it. It is a reference so will be modified as needed.

    public Vector3 closedDoorVector;
    /// <summary>
    /// Doors mid-swing; a door is listed only while hasAddedHinge is true, so it is never added
    /// twice.
    /// </summary>
    private static System.Collections.Generic.List<DoorCollisionHandler> activeDoors = new System.Collections.Generic.List<DoorCollisionHandler>();
    // basically SendMessage in reverse.
    public static void doFixedUpdateSurrogates() {
        // Iterates over a copy because FixedUpdateSurrogate removes a door from activeDoors when
        // its swing ends, which would break a foreach over the live list.
        System.Collections.Generic.List<DoorCollisionHandler> activeDoorsOnFrame = new System.Collections.Generic.List<DoorCollisionHandler>(activeDoors);
        foreach ( DoorCollisionHandler doorHandler in activeDoorsOnFrame ) {
            doorHandler.FixedUpdateSurrogate();
        }
    }

    // Use this for initialization
    void Start() {
        // Start needs a parent transform; the X and Z kept here are written back unchanged each
        // time hingeAngle is set.
        Vector3 startAngle = this.transform.parent.transform.localEulerAngles;
        this.xAngle = startAngle.x;
        this.zAngle = startAngle.z;
        this.doorZeroAngle = startAngle.y;
        this.doorHingeTransform = this.gameObject.transform.parent.transform;
        closedDoorVector = doorHingeTransform.right;
        // An angle set before Start (a building restoring its door states) is applied now, and
        // a door restored open is not latched.
        this.hingeAngle = this.targetHingeAngle;
        this.doorLatched &= this.isLatchableHingeAngle();

        this.buildingWorldObject = WorldObject.findByGameObject( this.gameObject );
    }

    /// <summary>
    /// Keeps a destroyed door out of the static list so the surrogate pass never calls into it.
    /// </summary>
    void OnDestroy() {
        if ( hasAddedHinge ) {
            hasAddedHinge = false;
            activeDoors.Remove( this );
        }
    }

    private void FixedUpdateSurrogate() {
        if ( isMoving ) {
            this.hingeElapsedTime += Time.fixedDeltaTime;
            // Once the 0.5 second swing time runs out the angle snaps to the target, the door
            // leaves the active list and the latch is rechecked.
            if ( this.hingeElapsedTime >= this.hingeMoveTime ) {
                this.hingeAngle = targetHingeAngle;
                this.isMoving = false;
                if ( this.hasAddedHinge ) {
                    hasAddedHinge = false;
                    activeDoors.Remove( this );
                }
                this.currentVelocity = 0;
                updateLatchState();
            } else {
                // The smooth time shrinks as the swing goes on, so the door closes in on the
                // target faster near the end.
                this.hingeAngle = Mathf.SmoothDampAngle( this.hingeAngle, this.targetHingeAngle, ref this.currentVelocity, this.hingeElapsedTime / this.hingeMoveTime );
            }

            // Sends the target angle each fixed step while moving: the server sends to everyone
            // else, a client sends to the server.
            if ( buildingWorldObject && this.isLocalOwnedDoor ) {
                if ( Network.isServer ) {
                    DoorUpdateNetMsg doorMsg = new DoorUpdateNetMsg( buildingWorldObject.uid, doorIdx, targetHingeAngle, false );
                    TheDeadLinger.sendRPC( RPCMode.Others, doorMsg, "DoorCollisionHandler(1)" );
                } else if ( Network.isClient ) {
                    DoorUpdateNetMsg doorMsg = new DoorUpdateNetMsg( buildingWorldObject.uid, doorIdx, targetHingeAngle, false );
                    TheDeadLinger.sendRPC( RPCMode.Server, doorMsg, "DoorCollisionHandler(2)" );
                }
            }
        }
    }

    /// <summary>
    /// Closed within 2 degrees either way counts as latchable, so with closeAngle 0 any angle from
    /// -2 to 2 (or 358 to 362, as the hinge angle may read) latches.
    /// </summary>
    public bool isLatchableHingeAngle() {
        // within 2 degrees.
        return Mathf.Abs( Mathf.DeltaAngle( closeAngle, hingeAngle ) ) < 2;
    }

    // make sure we're in latch state if we're near the closed angle.
    public void updateLatchState() {
        if ( isLatchableHingeAngle() ) {
            setLatchedIf( true );
        } else {
            setLatchedIf( false );
        }
    }

    /// <summary>
    /// Does nothing when the state is unchanged, so the latch or unlatch sound plays only on a real
    /// change.
    /// </summary>
    public void setLatchedIf( bool latched ) {
        if ( this.doorLatched == latched ) {
            return;
        }
        this.doorLatched = latched;
        if ( this.doorLatched ) {
            SfxScripts.PlaySfx( doorLatchSfxName );
        } else {
            SfxScripts.PlaySfx( doorUnlatchSfxName );
        }
    }

    /// <summary>
    /// A packet sets the angle at once with no swing, ending any local one, and the latch follows
    /// it. The door stops sending its own updates until local input or an impact takes it back.
    /// </summary>
    public void updateDoorFromPacket( float targetHingeDeg, bool forceHingeAngle ) {
        this.isLocalOwnedDoor = false;
        if (this.doorHingeTransform == null) {
            return;
        }
        this.hingeAngle = targetHingeDeg;
        this.isMoving = false;
        if ( this.hasAddedHinge ) {
            hasAddedHinge = false;
            activeDoors.Remove( this );
        }
        updateLatchState();
    }

    public void toggleDoor() {
        if ( isLatchableHingeAngle() ) {
            this.setTargetHingeAngle( this.openAngle );
        } else {
            this.setTargetHingeAngle( this.closeAngle );
        }
    }

    public void takeImpact( Vector3 hitPoint, Vector3 impactorVelocity, float impactorRelativeMass, float damage ) {
        this.isLocalOwnedDoor = true;
        // A latched door, or a hit with zero relative mass, takes damage and never swings;
        // reaching 0 hit points plays the shatter sound, deactivates the door and ends its swing.
        if (this.doorLatched || impactorRelativeMass == 0) {
            this.hitPoints -= damage;
            if ( this.hitPoints <= 0 ) {
                SfxScripts.PlaySfx( this.doorShatterSfxName );
                this.gameObject.SetActive( false );
                if ( hasAddedHinge ) {
                    hasAddedHinge = false;
                    activeDoors.Remove( this );
                }
            }
        } else {
            // The sign of the cross product's Y tells which way to swing, and a hit aims 90
            // degrees that way, clamped later to the door range.
            Vector3 doorVector = this.doorHingeTransform.right;
            Vector3 spinVector = Vector3.Cross( impactorVelocity, doorVector );
            float spinDir = Mathf.Sign( spinVector.y );
            float deg = this.hingeAngle + spinDir * 90;
            // Wraps the angle into -180 to 180 so the range clamp compares like with like.
            deg = Mathf.DeltaAngle( 0, deg );
            this.setTargetHingeAngle( deg );
            SfxScripts.PlaySfx( this.doorImpactSfxName );
        }
    }

    public float hingeAngle {
        get {
            if (this.doorHingeTransform != null) {
                // Euler Y comes back as 0 to 360, so this can differ from the set value by 360;
                // callers wrap with DeltaAngle before clamping.
                return this.doorHingeTransform.localEulerAngles.y - doorZeroAngle;
            }
            return this.targetHingeAngle;
        }
        set {
            if (this.doorHingeTransform != null) {
                this.doorHingeTransform.localEulerAngles = new Vector3(xAngle, value + doorZeroAngle, zAngle);
            } else {
                this.targetHingeAngle = value;  // kept until Start finds the hinge
            }
        }
    }

    /// <summary>
    /// The sign of openAngle picks the clamp direction: with openAngle -90 and closeAngle 0, a
    /// target of 30 becomes 0 and a target of -120 becomes -90.
    /// </summary>
    public void setTargetHingeAngle( float deg ) {
        // clamp to door range.
        if ( this.openAngle > 0 ) {
            if ( deg < this.closeAngle ) {
                deg = this.closeAngle;
            } else if (deg > this.openAngle) {
                deg = this.openAngle;
            }
        } else {
            if ( deg > this.closeAngle ) {
                deg = this.closeAngle;
            } else if (deg < this.openAngle) {
                deg = this.openAngle;
            }
        }
        // Already at the target: snap to it and stop, so a toggle at the end of the range starts
        // no empty swing.
        if ( Mathf.Approximately( deg, this.hingeAngle ) ) {
            this.hingeAngle = deg;  // snap to fit if we're close, mostly for the toggle.
            this.isMoving = false;
            if ( this.hasAddedHinge ) {
                hasAddedHinge = false;
                activeDoors.Remove( this );
            }
            return;
        }
        // Any real movement first unlatches the door, which plays the unlatch sound.
        if ( this.doorLatched ) {
            this.setLatchedIf( false );
        }
        this.isMoving = true;
        if ( !hasAddedHinge ) {
            hasAddedHinge = true;
            activeDoors.Add(this);
        }
        // Every new target restarts a full 0.5 second swing from the current angle.
        this.hingeMoveTime = 0.5f;
        this.hingeElapsedTime = 0;
        this.targetHingeAngle = deg;
    }

    public void moveByMouseDeltas( float mdx, float mdy ) {
        this.isLocalOwnedDoor = true;
        // Without a local avatar there is no facing to turn the mouse motion by, so input is
        // ignored.
        if ( !LocalPlayerManager.p.avatar ) return;

        this.setLatchedIf( false );

        Vector3 mv = new Vector3( mdx, 0, mdy );
        mv = LocalPlayerManager.p.avatar.transform.rotation * mv;    // make it relative to camera.
        mv.y = 0;

        Vector3 doorVector = this.doorHingeTransform.right;
        Vector3 spinVector = Vector3.Cross( mv, doorVector );
        float spinDir = Mathf.Sign( spinVector.y );
        // Mouse motion maps one to one onto degrees, so a delta of (3, 4) turns the door 5
        // degrees.
        float deg = this.hingeAngle + spinDir * (Mathf.Sqrt( mdx * mdx + mdy * mdy )) * 1; // open with just mouse (mv.magnitude);
        deg = Mathf.DeltaAngle( 0, deg );
        this.setTargetHingeAngle( deg );
    }

    [System.NonSerialized]
    public WorldObject buildingWorldObject = null;
    [System.NonSerialized]
    public int doorIdx = 0;
}
