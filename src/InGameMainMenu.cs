/*
 * Runs the pause-style menu shown during play, with buttons to resume, open settings, disconnect
 * or quit, and a warning that play continues. The single instance registers in Awake, and the
 * static activate and deactivate calls toggle both its GameObject and the visible flag that Update
 * and OnGUI check. Settings hands control to SettingsMenu, and inGameMenusAreOpen reports whether
 * any of the game's menus, this one included, is showing.
 */
using UnityEngine;

public class InGameMainMenu : MonoBehaviour {
	public static InGameMainMenu thisInstance = null;
	
	public static bool visible;
    
	public int GuiDepth = 1;
	
	static public bool inGameMenusAreOpen {
		get {
			// True if any of the six menus' visible flags is set.
			return SettingsMenu.visible ||
				InGameMainMenu.visible ||
				GraphicOptionsMenu.visible ||
				AdvancedGraphicOptionsMenu.visible ||
				AudioOptionsMenu.visible ||
				KeyBindingMenu.visible;
		}
	}

	void Awake () {
		thisInstance = this;
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (!InGameMainMenu.visible) {
            InGameMainMenu.deactivateGUI();
			return;
		}
		
		// Escape closes this menu straight back to play and marks the key consumed so other menus
		// ignore the same release.
		if (!TheDeadLinger.EscapeConsumed && Input.GetKeyUp(KeyCode.Escape)) {
			TheDeadLinger.EscapeConsumed = true;
			SfxScripts.PlaySfx("menu_click");
			InGameMainMenu.deactivateGUI();
		}
	}
	
	//called when the state of the gui changes
    public static void activateGUI() {
		thisInstance.gameObject.SetActive(true);
		InGameMainMenu.visible = true;
    }
	
    public static void deactivateGUI() {
		InGameMainMenu.visible = false;
		thisInstance.gameObject.SetActive(false);
    }

	void OnGUI() {
    	GUI.depth = GuiDepth;
		
		if (!InGameMainMenu.visible) {
			return;
		}
		
		if (TDLMenuCommon.thisInstance.tdlSkin != null) {
			GUI.skin = TDLMenuCommon.thisInstance.tdlSkin;
		}
		
		GUIStyle resizable = new GUIStyle();
		resizable.border = new RectOffset(20, 20, 20, 20);

		TDLMenuCommon.thisInstance.fillMenuBackground(0.5f);

		GUILayout.BeginHorizontal();
		GUILayout.Space(20);

		GUILayout.BeginVertical();

		GUILayout.Space(100);
		
		GUIStyle menuStyle, labelStyle;
		GUIStyle textFieldStyle;
		// The button is still drawn when presses are disallowed, because Button is evaluated
		// before allowButtonPress in each condition.
		bool allowButtonPress = TDLMenuCommon.thisInstance.adjustForPopup(out menuStyle, out labelStyle, out textFieldStyle);

		if (GUILayout.Button("Return to Game", menuStyle) && allowButtonPress) {
            SfxScripts.PlaySfx("menu_click");
            InGameMainMenu.deactivateGUI();
		}
		
		GUILayout.Space(20);
		if (GUILayout.Button("Settings", menuStyle) && allowButtonPress) {
            SfxScripts.PlaySfx("menu_click");
            SettingsMenu.activateGUI();
            InGameMainMenu.deactivateGUI();
		}
		
		GUILayout.Space(20);
		
		if (GUILayout.Button("Disconnect") && allowButtonPress) {
            SfxScripts.PlaySfx("menu_click");
            TDLNetScript.tdlNetScript.DisconnectFromServer();
            InGameMainMenu.deactivateGUI();
		}
		
		if (GUILayout.Button("Quit to desktop") && allowButtonPress) {
            SfxScripts.PlaySfx("menu_click");
            Application.Quit();
		}
		
		GUILayout.BeginHorizontal();

		GUIContent gp = new GUIContent("THE GAME IS NOT PAUSED.");
		Vector2 dims = TDLMenuCommon.thisInstance.tdlStyleMediumRedCentered.CalcSize(gp);
		// An absolute Rect places the warning at a fixed height centred horizontally: on a
		// 1920-wide screen a 400 px label starts at x 760.
		GUI.Label(new Rect(Screen.width / 2 - dims.x / 2, 350, dims.x, dims.y), gp, TDLMenuCommon.thisInstance.tdlStyleMediumRedCentered);
		
		GUILayout.EndHorizontal();
		
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
	}
}
