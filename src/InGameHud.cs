/*
 * Draws the in-game overlay and drives camera field-of-view changes. Update ages damage chevrons
 * and eases the local and weather cameras toward a target angle set by setFovGradual; OnGUI then
 * draws the chevrons, a compass with grid coordinates, an optional input readout and the centre
 * cursor chosen by SetCursor. Chevrons live in a shared list that makeChevron appends to,
 * updateChevrons prunes and drawChevrons renders around the screen centre. The single instance
 * registers itself in Awake for static access.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGameHud : MonoBehaviour {
	
	/// <summary>
	/// One damage indicator: angle is the world heading in degrees it points toward, and timeLeft
	/// counts down from 2 seconds until removal.
	/// </summary>
	public class ChevronRecord {
		public float angle;
		public float timeLeft;
		public Texture chevronImage;
	};
	
	public enum eChevronStyle {
		eChevronStyle_1, 
		eChevronStyle_2, 
		eChevronStyle_3, 
		eChevronStyle_4, 
		eChevronStyle_Bite_1
	};

	public static InGameHud thisInstance = null;
	public static bool hideHud;
	public static bool hideFPArms;
	
	public int maxAttackInd = 8;

	private float targetFovSecondsLeft;

	public Texture2D menuCursor;
	public Texture2D carryCursor;
	public Texture2D dragCursor;
	public Texture2D crosshairCursor;
	public Texture2D doorCursor;
	public Texture2D scopeCircle;
	public Texture2D scopeCursor;
	public Texture2D scopeTacticalCursor;

	public GUIStyle compassFore;
	public GUIStyle compassBack;

	// Damage indicators stuf
	[System.NonSerialized]
	public List<ChevronRecord> chevrons = new List<ChevronRecord>();
	
	public Texture2D damage1;
	public Texture2D damage2;
	public Texture2D damage3;
	public Texture2D damage4;
	public Texture2D damage5;
	public Texture2D bite1;
	
	public GUIStyle guiStyle;
	
	[System.NonSerialized]
	public eCursorStyle cursorStyle;

	private float targetFov = 90.0f;
	private float targetFovSeconds = 0.2f;
    
	public int GuiDepth = 1;
	
	private float mouseDownDelay;
	private float mouseUpDelay;
	public static bool debugClicks = false;

	//hideFlags aren't set to HideInHierarchy so we can test the script
	public void Awake() {
		thisInstance = this;
	}
	
	// Use this for initialization
	void Start() {
		SetCursor(eCursorStyle.CursorStyle_Menu);
	}
	
	// Update is called once per frame
	void Update() {
		updateChevrons();

		if (targetFovSecondsLeft > 0.0f) {
			targetFovSecondsLeft -= Time.deltaTime;
			if (targetFovSecondsLeft < 0.0f) {
				targetFovSecondsLeft = 0.0f;
			}
			// Guards the division by targetFovSeconds below.
			if (targetFovSeconds == 0) {
				_setFovImmediate(targetFov);
			} else {
				// Each step blends from the camera's present angle, not the starting one: from 90
				// toward 60 over 0.2 s, a 0.05 s frame leaves 0.15 s (75%) giving 82.5, the next
				// gives 60 + 22.5 × 0.5 = 71.25, and at zero time left the result is exactly 60.
				float diff = LocalPlayerManager.p.localCamera.fieldOfView - targetFov;
				float pctLeft = targetFovSecondsLeft / targetFovSeconds;
				diff = targetFov + (diff * pctLeft);
				_setFovImmediate(diff);
			}
		} 
	}
	
	void OnGUI() {
		if (hideHud) {
			return;
		}

    	GUI.depth = GuiDepth;

		float indHw = 40;
		float indHh = indHw / 2;

		float crosshairSizeTotal = 8;
		float croshairSize = crosshairSizeTotal / 2;

		// Damage indicator crap below
		drawChevrons();
		// Damage indicator crap above

		if (TheDeadLinger.tdl.isInGame && LocalPlayerManager.p.localCamera != null) {
			// World position is reduced to 100-unit grid cells and floored, so 250 becomes 2 and
			// -50 becomes -1; the X shown is the negated z cell and Y is the x cell.
			int wpx = (int)Mathf.Floor((float)(LocalPlayerManager.p.tdlPlayer.wp.x / 100.0));
			int wpz = (int)Mathf.Floor((float)(LocalPlayerManager.p.tdlPlayer.wp.z / 100.0));

        	string heading = MathHelpers.compassHeadingName(LocalPlayerManager.p.localCamera.transform.rotation.eulerAngles.y);
			string compassString = string.Format("X:{0:######0} | Y:{1:######0}\n         {2}", -wpz, wpx, heading);

			// The back style is drawn one pixel right and down first so the front text sits on a
			// shadow.
			GUI.Label(new Rect(Screen.width - 150 + 1, 21, 200, 100), compassString, compassBack);
			GUI.Label(new Rect(Screen.width - 150, 20, 200, 100), compassString, compassFore);
			
			if (debugClicks) {
				string nm = "Grab";
				if (cInput.GetKeyDown(nm)) {
					// These timers keep each edge flag reading true for about half a second after
					// the press or release so it can be seen on screen.
					mouseDownDelay = 0.5f;
				}
				
				if (cInput.GetKeyUp(nm)) {
					mouseUpDelay = 0.5f;
				}
				
				string msg = "" + nm + ": down=" + (mouseDownDelay > 0 ? "true" : "false") + " hold=" + cInput.GetKey(nm) + " up=" + (mouseUpDelay > 0 ? "true" : "false");
				GUI.Label(new Rect(Screen.width - 550, 60, 200, 100), msg, compassFore);
				
				if (mouseDownDelay > 0) {
					mouseDownDelay -= Time.deltaTime;
				} else {
					mouseDownDelay = 0;
				}
				
				if (mouseUpDelay > 0) {
					mouseUpDelay -= Time.deltaTime;
				} else {
					mouseUpDelay = 0;
				}
			}
		}

		switch (cursorStyle) {
		case eCursorStyle.CursorStyle_Menu:
			// Icon cursors are 40 px squares centred on the screen; the crosshair is an 8 px
			// square.
			GUI.DrawTexture(new Rect(Screen.width / 2 - indHh, Screen.height / 2 - indHh, indHw, indHw), menuCursor);
			break;
		case eCursorStyle.CursorStyle_None:
			break;
		case eCursorStyle.CursorStyle_Crosshair:
			GUI.DrawTexture(new Rect(Screen.width / 2 - croshairSize, Screen.height / 2 - croshairSize, crosshairSizeTotal, crosshairSizeTotal), crosshairCursor);
			break;
		case eCursorStyle.CursorStyle_Drag:
			GUI.DrawTexture(new Rect(Screen.width / 2 - indHh, Screen.height / 2 - indHh, indHw, indHw), dragCursor);
			break;
		case eCursorStyle.CursorStyle_Door:
			GUI.DrawTexture(new Rect(Screen.width / 2 - indHh, Screen.height / 2 - indHh, indHw, indHw), doorCursor);
			break;
		case eCursorStyle.CursorStyle_Carry:
			GUI.DrawTexture(new Rect(Screen.width / 2 - indHh, Screen.height / 2 - indHh, indHw, indHw), carryCursor);
			break;
		case eCursorStyle.CursorStyle_Scope:
			drawScope(scopeCursor);
			break;
		case eCursorStyle.CursorStyle_ScopeTactical:
			drawScope(scopeTacticalCursor);
			break;
		}
	}
	
	void drawScope(Texture2D reticle) {
		// Don't draw if we're aiming iron sights
		if (LocalPlayerManager.p.aimDownSightsIron) {
			return;
		}

		int width = Screen.width;
		int height = Screen.height;
		Rect screenRect = new Rect(0, 0, width, height);

		// The scope circle and reticle are both stretched over the whole screen, reticle on top.
		GUI.DrawTexture(screenRect, scopeCircle, ScaleMode.StretchToFill);
		GUI.DrawTexture(screenRect, reticle, ScaleMode.StretchToFill);
	}
	
	// hide Cursors and use Crosshair instead
	public void SetCursor(eCursorStyle c) {
		// Repeating the current style returns early, so the cursor settings are only touched on a
		// change.
		if (cursorStyle == c) {
			return;
		}
		
		cursorStyle = c;
		switch (c) {
		case eCursorStyle.CursorStyle_None:
			Screen.showCursor = false;
			break;
		case eCursorStyle.CursorStyle_Menu:
			Screen.showCursor = true;
			break;
		case eCursorStyle.CursorStyle_Drag:
			Screen.showCursor = false;
			break;
		case eCursorStyle.CursorStyle_Door:
			Screen.showCursor = false;
			break;
		case eCursorStyle.CursorStyle_Carry:
			Screen.showCursor = false;
			break;
		case eCursorStyle.CursorStyle_Crosshair:
			Screen.showCursor = false;
			break;
		case eCursorStyle.CursorStyle_Scope:
		case eCursorStyle.CursorStyle_ScopeTactical:
			Screen.showCursor = false;
			break;
		default:
			Screen.showCursor = true;
			break;
		}
		
		// The system cursor is locked whenever it is hidden, leaving it free only for the menu
		// style and the default case.
		Screen.lockCursor = !Screen.showCursor;
	}
	
	public void _setFovImmediate(float fov) {
		// Both cameras take the same angle so the weather view stays aligned with the player view.
		LocalPlayerManager.p.localCamera.fieldOfView = fov;
		LocalPlayerManager.p.weatherCamera.fieldOfView = fov;
	}
	
	public void setFovGradual(float fov, float seconds) {
		this.targetFov = fov;
		this.targetFovSeconds = seconds;
		this.targetFovSecondsLeft = seconds;
	}
	
	public void makeChevron(bool isBite, float angleDeg) {
		ChevronRecord rec = new ChevronRecord();
		rec.angle = angleDeg;
		rec.timeLeft = 2.0f;
		if (isBite) {
			rec.chevronImage = bite1;
		} else {
			int rnd = RandomGenerator.Singleton.nextInRange(0, 5);
			if (rnd == 0) {
				rec.chevronImage = damage1;
			} else if (rnd == 1) {
				rec.chevronImage = damage2;
			} else if (rnd == 2) {
				rec.chevronImage = damage3;
			} else if (rnd == 3) {
				rec.chevronImage = damage4;
			} else if (rnd == 4) {
				rec.chevronImage = damage5;
			}
		}

		// Trimming happens before the add, so the list can hold maxAttackInd + 1 entries: with the
		// default 8, a ninth add trims nothing and yields 9, and the tenth trims back to 8 then
		// adds.
		while (chevrons.Count > maxAttackInd) {
			chevrons.RemoveAt(0);
		}	

		chevrons.Add(rec);
	}
	
	void updateChevrons() {
		// Iterating a copy lets expired records be removed from chevrons without breaking the
		// enumeration.
		List<ChevronRecord> newChevs = new List<ChevronRecord>(chevrons);
		foreach (ChevronRecord rec in newChevs) {
			rec.timeLeft -= Time.deltaTime;
			if (rec.timeLeft <= 0.0f) {
				chevrons.Remove(rec);
			}
		}
	}
	
	void drawChevrons() {
		if ((chevrons.Count == 0) || (LocalPlayerManager.p == null) || LocalPlayerManager.p.localCamera == null) {
			return;
		}

		Matrix4x4 saveMatrix = GUI.matrix;
		Vector2 rotationCenterPx = new Vector2(Screen.width / 2, Screen.height / 2);
	
		float MAX_CHEV_DISTANCE = 0.40f;
		// Chevrons sit 40% of the smaller screen side above centre, so 1920x1080 puts them 432 px
		// out.
		float chevDistance = Mathf.Min(Screen.width, Screen.height) * MAX_CHEV_DISTANCE;

		float cameraHeading = LocalPlayerManager.p.localCamera.transform.rotation.eulerAngles.y;
		foreach (ChevronRecord rec in chevrons) {
			// The saved matrix is restored before each rotation so angles don't add up across
			// chevrons.
			GUI.matrix = saveMatrix;
	        // Rotating by source heading minus camera heading points the chevron toward the hit
	        // relative to where the player faces.
	        GUIUtility.RotateAroundPivot(rec.angle - cameraHeading, rotationCenterPx);
			float alpha = 1.0f;
			if (rec.timeLeft < 0.8f) {
				// The last 0.8 s fade out linearly: 0.4 s left gives alpha 0.5.
				alpha = rec.timeLeft / 0.8f;
				if (alpha > 1.0f) {
					alpha = 1.0f;
				} else if (alpha < 0.0f) {
					alpha = 0.0f;
				}
				GUI.color = new Color(1.0f, 1.0f, 1.0f, alpha);
			} else {
				GUI.color = Color.white;
			}
			GUI.DrawTexture(new Rect(Screen.width / 2 - (rec.chevronImage.width / 2), 
						Screen.height / 2 - chevDistance - (rec.chevronImage.height / 2), 
						rec.chevronImage.width, 
						rec.chevronImage.height), 
						rec.chevronImage);
		}
		// Colour and matrix are reset so later GUI drawing is not tinted or rotated.
		GUI.color = Color.white;
		GUI.matrix = saveMatrix;
	}
}
