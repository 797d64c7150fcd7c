using UnityEngine;

/// <summary>
/// Mouse look for the local player. "Mouse X" turns the body (the player rig); "Mouse Y" sets the
/// pitch (currentPitchDeg, positive looks down), which FreeLookScript applies to the camera joint.
/// While "Free Look" is held the deltas go to FreeLookScript instead, so the head turns and the
/// body keeps its heading.
/// </summary>
public class TDLMouseLook : MonoBehaviour
{
	public static TDLMouseLook Instance = null;

	public float sensitivityX = 5.0f;
	public float sensitivityY = 5.0f;

	// Pitch limits in degrees; minimumY is negative (up), maximumY positive (down).
	public float minimumY = -80.0f;
	public float maximumY = 80.0f;

	public float currentPitchDeg = 0.0f;

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		if (LocalPlayerManager.NoPlayer || !TheDeadLinger.tdl.gameControlsActive)
			return;

		if (cInput.GetKeyUp("Free Look"))
		{
			FreeLookScript.Singleton.cancelMouseFreeLook();
		}

		// A grabbed door, or a carried object being turned, takes the mouse (TDLInputController,
		// TDLCarryObjectSpringScript), so the view stays where it is.
		if (LocalPlayerManager.p.grabedDoorScript != null)
			return;
		if (LocalPlayerManager.p.tdlPlayer.isCarrying && (cInput.GetKey("Rotate Held") || cInput.GetKey("Aim")))
			return;

		float dx = cInput.GetAxisRaw("Mouse X") * sensitivityX;
		float dy = cInput.GetAxisRaw("Mouse Y") * sensitivityY;

		if (cInput.GetKey("Free Look"))
		{
			// Moving the mouse up looks up, which is a negative pitch.
			FreeLookScript.Singleton.takeMouseDeltas(dx, -dy);
			return;
		}

		if (dx != 0.0f)
		{
			Transform body = LocalPlayerManager.p.avatar.transform;
			body.rotation = body.rotation * Quaternion.Euler(0.0f, dx, 0.0f);
		}
		currentPitchDeg = Mathf.Clamp(currentPitchDeg - dy, minimumY, maximumY);
	}
}
