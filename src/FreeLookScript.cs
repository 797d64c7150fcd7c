using UnityEngine;

/// <summary>
/// Drives the camera joint from free-look yaw and pitch offsets, head bob, breathing, a forward
/// roll and a dizzy yaw drift.
/// </summary>
public class FreeLookScript : MonoBehaviour 
{

	//this object is the position in space where rotation occurs. 
	public GameObject FreeLookJoint;
	
	//manages mouse motions where they allow looking around.
	private float freeLookYaw = 0.0f;
	private float freeLookPitch = 0.0f;
	private float freeLookRoll = 0;

	public float CameraHeightAboveWaist = 0.74f;

	public bool lockFreeLook =false;
	public float MaxFreeLookYawDegrees = 130f;
	private Quaternion playerRotationAtLock;
	
	//variables to deal with bobbing.
	public float MaxVertBobDist = 0.05f;
	public float MaxHorizBobDist = 0.05f;
	public float HeadBobVertHz = 2f;
	public float HeadBobHorizHz = 1f;
	public float HeadBobVertPhaseDeg = 90f;
	private float bobDx,bobDy,bobDz;
	//how much bobbing right now?
	public float walkIntensity = 1f;
	public float walkSpeed = 1f;
	private float bobIntensity = 0.0f;
	//what will it change to be over time?
	private float desiredBobIntensity = 0.0f;


	//add some breathing - amplitudes will be distinguishable per profile
	public float MaxBreathVertDist = 0.1f;
	public float BreathingHz = 1.8f;
	private float bobVertPhaseAngleRad = 0;
	private float bobHorizPhaseAngleRad = 0;
	private float breathPhaseAngleRad = 0;
	private float breathIntensity = 1.0f;
	private float desiredBreathIntensity = 1.0f;
	private float rollTimeDuration = 0.5f;
	private float rollTimer = 0.0f;
	
	private float dizzyTimer = 0.0f;
	private float currentDizzyYawDeg = 0.0f;
	public float DizzyYawDeg = 5.0f;
	
	public static FreeLookScript Singleton = null;

	public void startForwardRoll()
	{
		rollTimer = rollTimeDuration;
	}

	public void setDesiredHeadBobAmplitude(float moveMetersPerSec)
	{
		// Full bob intensity of 1 at 4 m/s. For example, 2 m/s gives 0.5.
		desiredBobIntensity = moveMetersPerSec/4f;
	}
	public void setDesiredBreathRate(float hb)
	{
		desiredBreathIntensity= hb;
	}
	public void setDizzyTimer(float sec)
	{
		//doesn't wash out azimuth rad blur.
		if(dizzyTimer >= sec) return;

		dizzyTimer = sec;
		TDLRadialBlur.StartDizzySpell(sec);
	}
	public bool isDoingDizzy
	{
		get { return (dizzyTimer>0);}
	}

	/// <summary>
	/// Takes the mouse deltas.
	/// </summary>
	/// <param name="dx">Dx.</param>
	/// <param name="dy">Dy.</param>
	public void takeMouseDeltas(float dx, float dy)
	{
		if(!lockFreeLook)
		{
			// The first delta seeds pitch from the avatar's facing. For example, forward.y 0.5
			// gives about 26.6 degrees.
			lockFreeLook = true;
			if(LocalPlayerManager.p.avatar)
			{
				freeLookPitch = Mathf.Atan(LocalPlayerManager.p.avatar.transform.forward.y) * Mathf.Rad2Deg;
			}
		}
		freeLookYaw += dx;
		// Yaw stays within plus or minus MaxFreeLookYawDegrees. Pitch is clamped later in
		// setFreeLookJointTransform.
		if(freeLookYaw > MaxFreeLookYawDegrees)
		{
			freeLookYaw = MaxFreeLookYawDegrees;
		}
		else if(freeLookYaw < -MaxFreeLookYawDegrees)
		{
			freeLookYaw = -MaxFreeLookYawDegrees;
		}
		freeLookPitch += dy;
	}

	public void cancelMouseFreeLook()
	{
		lockFreeLook = false;
	}
	
	void Awake()
	{
		Singleton = this;
	}
		
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(LocalPlayerManager.p.tdlPlayer == null)
			return;

		if(rollTimer >0)
		{
			rollTimer-= Time.deltaTime;
		}

		if(dizzyTimer > 0)
		{
			dizzyTimer -= Time.deltaTime;
			currentDizzyYawDeg+= Time.deltaTime * DizzyYawDeg;
		}

		if( LocalPlayerManager.p.tdlPlayer.lowerMovementStyle == eMovementStyle.eMovementStyle_L_Climb ||
		   LocalPlayerManager.p.tdlPlayer.lowerMovementStyle == eMovementStyle.eMovementStyle_L_JumpStart||
		   LocalPlayerManager.p.tdlPlayer.lowerMovementStyle == eMovementStyle.eMovementStyle_L_JumpEnd||
		   LocalPlayerManager.p.tdlPlayer.lowerMovementStyle == eMovementStyle.eMovementStyle_L_Fall ||
		   LocalPlayerManager.p.tdlPlayer.lowerMovementStyle == eMovementStyle.eMovementStyle_L_Climb ||
		   LocalPlayerManager.p.tdlPlayer.flyMode
		   )
		{
			//dx and dz are currently controlled by the animations.
			bobDy = 0;
			bobDx = 0;

		}
		else
		{
			// Phase advances in proportion to bob intensity, so standing still freezes the bob
			// cycle instead of resetting it.
			bobVertPhaseAngleRad+= Time.deltaTime * bobIntensity * HeadBobVertHz * Mathf.PI * 2;
			bobHorizPhaseAngleRad += Time.deltaTime * bobIntensity * HeadBobHorizHz * Mathf.PI * 2;

			// Unlike the bob phases this has no 2π factor, so 1.8 advances 1.8 radians per second
			// at intensity 1.
			breathPhaseAngleRad += Time.deltaTime * BreathingHz * breathIntensity;
			bobDy = bobIntensity * Mathf.Sin (bobVertPhaseAngleRad+ HeadBobVertPhaseDeg * Mathf.Deg2Rad) * MaxVertBobDist + breathIntensity * Mathf.Sin(breathPhaseAngleRad) * MaxBreathVertDist;

			bobDx = bobIntensity * Mathf.Sin (bobHorizPhaseAngleRad) * MaxHorizBobDist;
		}






		if(!lockFreeLook)
		{
			//do slow drifting homing to zero.
			freeLookPitch = Mathf.MoveTowardsAngle(freeLookPitch, 0, Time.deltaTime * 500f);
			freeLookYaw = Mathf.MoveTowardsAngle(freeLookYaw, 0, Time.deltaTime * 500f);
			freeLookRoll = Mathf.MoveTowardsAngle(freeLookRoll,0, Time.deltaTime * 500f);
		}



		//moves towards with a bit of a delay.
		bobIntensity = (bobIntensity + (desiredBobIntensity-bobIntensity) * Time.deltaTime * 3f);
		//we want to smooth this individually rather than change them all at once.
		breathIntensity =(breathIntensity + (desiredBreathIntensity -breathIntensity) * Time.deltaTime * 3f);


		//if dizzy
		currentDizzyYawDeg = currentDizzyYawDeg  + (-currentDizzyYawDeg)* Time.deltaTime * 3f;
		


	}

	public void LateUpdate()
	{
		// Running in LateUpdate places the joint after every script's Update has set this frame's
		// values.
		setFreeLookJointTransform();

		//these things must happen after post-render.

		if(FPArmsManager.Instance.ArmsCamera && FPArmsManager.Instance.ArmsCamera.fieldOfView != LocalPlayerManager.p.weaponFov)
		{
			FPArmsManager.Instance.ArmsCamera.fieldOfView = LocalPlayerManager.p.weaponFov;
		}

	}

	//A special interface point where the player entity can see where the camera jig is, so that the 3p bones can match it,
	//which will look more organic (ie make the gun point in the proper direction and stuff)

	void setFreeLookJointTransform()
	{

		//roll is a rarely used variable absent additional behaviors that set non-zero.
		float roll = 0;
		if(rollTimer>0)
		{
			// Roll sweeps 0 to 360 degrees linearly over rollTimeDuration. With 0.25 s left of 0.5
			// s it is 180.
			roll = (rollTimeDuration - rollTimer) *360f/rollTimeDuration;
		}

		//distortion of decay between minimum/maximum y angle limits by yaw.
		float p = freeLookPitch+TDLMouseLook.Instance.currentPitchDeg;
		float mn =TDLMouseLook.Instance.minimumY;
		// The lower pitch limit shrinks with yaw: halved at 35 degrees and zero at 70 degrees or
		// more.
		float yawFrac = Mathf.Clamp01 (Mathf.Abs (freeLookYaw)/70f);
		//we lose our minimum y decrement capability as we circle around left or right - not the most precise clamp but it'll do.

		mn *= (1-yawFrac);

		if(p > TDLMouseLook.Instance.maximumY) //mn is a negative number but we wanna check it's magnitude
		{
			p = TDLMouseLook.Instance.maximumY;
		}
		else if(-p < mn)
		{
			p = -mn;
		}

		// Store back only the clamped offset, so freeLookPitch cannot build up past the limits.
		freeLookPitch = p - TDLMouseLook.Instance.currentPitchDeg;
		
		
		
		float crouchHeight = 0;
		//special case correction for when crouched.
		if(TDLInputController.Singleton.isCrouched)
		{
			//in which case the zero point is a little bit lower
			crouchHeight = -0.5f;
		}
		
		FreeLookJoint.transform.localRotation = Quaternion.Euler (p+roll, freeLookYaw+currentDizzyYawDeg, freeLookRoll);
		FreeLookJoint.transform.localPosition = new Vector3(bobDx, CameraHeightAboveWaist + bobDy+crouchHeight, bobDz);
	}
}
