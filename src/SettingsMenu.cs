/*
 * Draws the settings hub, which opens the graphics, audio or key binding menus, and returns to
 * whichever menu opened it. TheDeadLinger.tdl.isInGame decides whether that is MainMenu or
 * InGameMainMenu. The same check is used for the Back button and for Escape, which Update handles.
 */
using UnityEngine;

using System.Runtime.Serialization.Formatters.Binary;

public class SettingsMenu : MonoBehaviour {

	public int GuiDepth = 1;
    public static bool visible = false;

	public static SettingsMenu thisInstance = null;

	public static void activateGUI()
	{
		thisInstance.gameObject.SetActive(true);
		visible = true;
	}

	public static void deactivateGUI()
	{
		visible = false;
		thisInstance.gameObject.SetActive(false);
	}
	
	private void Awake()
	{
		thisInstance = this;
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	void Update () 
	{
		if (!visible) {
			deactivateGUI();
			return;
		}

		// EscapeConsumed is set so that other code reading the flag this frame skips the same key
		// press.
		if (!TheDeadLinger.EscapeConsumed && Input.GetKeyUp (KeyCode.Escape)) {
			TheDeadLinger.EscapeConsumed = true;

			// This menu closes before the next one opens, so only one menu stays visible.
			deactivateGUI();

			SfxScripts.PlaySfx("menu_click");
			
			if (!TheDeadLinger.tdl.isInGame) {
				MainMenu.activateGUI ();
			} else {
				InGameMainMenu.activateGUI();
			}
		}

	}
	
	void OnGUI() 
	{
		GUI.depth = GuiDepth;

		if (!visible)
			return;

		if (TDLMenuCommon.thisInstance.tdlSkin != null) {
			GUI.skin = TDLMenuCommon.thisInstance.tdlSkin;
		}

		GUIStyle style = new GUIStyle();
		style.border = new RectOffset(20,20,20,20);

		// In game the background is drawn at half opacity so the scene shows through. Outside the
		// game it is opaque.
		TDLMenuCommon.thisInstance.fillMenuBackground(TheDeadLinger.tdl.isInGame?.5f:1.0f);
		
		GUILayout.BeginHorizontal();
		
		GUILayout.Space(20);
		
		GUILayout.BeginVertical();

		GUILayout.Space(100);
		
		GUIStyle but;
		GUIStyle lab;
		GUIStyle txt;
		// Buttons drawn with the returned styles turn grey while an overlay is open, and
		// allowUserInput gates every click below.
		bool allowUserInput = TDLMenuCommon.thisInstance.adjustForPopup(out but,out lab,out txt);

		GUILayout.Label("Settings",lab);

		GUILayout.Space(20);

		if (GUILayout.Button("Graphics", but)) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");

				GraphicOptionsMenu.activateGUI();
				deactivateGUI();
			}
		}
		if (GUILayout.Button("Audio", but)) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");
				
				AudioOptionsMenu.activateGUI();
				deactivateGUI();
			}
		}
		if (GUILayout.Button("Key Bindings")) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");
				
				KeyBindingMenu.activateGUI();
				deactivateGUI();
			}
		}
		GUILayout.Space(20);
		if (GUILayout.Button("Back", but)) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");
				
				if (!TheDeadLinger.tdl.isInGame) {
					MainMenu.activateGUI();
				} else {
					InGameMainMenu.activateGUI();
				}
				deactivateGUI();
			}
		}

		GUILayout.EndVertical();
		
		GUILayout.EndHorizontal();
	}
}
