/*
 * Runs the quality-level picker screen, listing Unity's quality names as buttons that apply the
 * chosen level at once. The single instance registers itself in Awake so the static activate and
 * deactivate calls can toggle its GameObject, and visible is the flag those calls, Update and
 * OnGUI share. Escape and the Done button both hand control back to SettingsMenu, while Advanced
 * hands it to AdvancedGraphicOptionsMenu; EscapeConsumed stops other menus from reacting to the
 * same key release.
 */
using UnityEngine;

public class GraphicOptionsMenu : MonoBehaviour {
	public static GraphicOptionsMenu thisInstance = null;
	
	public static bool visible;

	private string[] graphicsOptionNames;
	private string selected;

	public int GuiDepth = 1;
	private Vector2 scrollPos = new Vector2(0, 0);
	private int topScrollPad = 100;
	private int leftScrollPad = 200;

	void Awake () {
		thisInstance = this;
	}

	void Start() {
		this.graphicsOptionNames = QualitySettings.names;
		// The current level index selects its name, so the label matches the active level when the
		// menu first appears.
		this.selected = this.graphicsOptionNames[QualitySettings.GetQualityLevel()];
    }
	
	void Update() {
		// Deactivating the GameObject stops further Update and OnGUI calls, so hiding via the flag
		// alone also shuts the object down on the next frame.
		if (!GraphicOptionsMenu.visible) {
            GraphicOptionsMenu.deactivateGUI();
			return;
		}
		
		if (!TheDeadLinger.EscapeConsumed && Input.GetKeyUp(KeyCode.Escape)) {
			TheDeadLinger.EscapeConsumed = true;
			SfxScripts.PlaySfx("menu_click");
			GraphicOptionsMenu.deactivateGUI();
			SettingsMenu.activateGUI();
			return;
		}
	}
	
	//called when the state of the gui changes
    public static void activateGUI() {
		// Needs Awake to have run, since thisInstance is null until then.
		thisInstance.gameObject.SetActive(true);
		GraphicOptionsMenu.visible = true;
    }
	
    public static void deactivateGUI() {
		GraphicOptionsMenu.visible = false;
		thisInstance.gameObject.SetActive(false);
    }

	void OnGUI() {
    	GUI.depth = GuiDepth;
		
		if (!GraphicOptionsMenu.visible) {
			return;
		}
		
		if (TDLMenuCommon.thisInstance.tdlSkin != null) {
			GUI.skin = TDLMenuCommon.thisInstance.tdlSkin;
		}
		
		GUIStyle resizable = new GUIStyle();
		resizable.border = new RectOffset(20, 20, 20, 20);

		if (TheDeadLinger.tdl.isInGame) {
			TDLMenuCommon.thisInstance.fillMenuBackground(0.5f);
		} else {
			TDLMenuCommon.thisInstance.fillMenuBackground(1.0f);
		}

		GUILayout.BeginHorizontal();
		GUILayout.Space(20);

		GUILayout.BeginVertical();
		GUILayout.Space(10);
		GUILayout.Label("Graphic Options");
		GUILayout.Space(10);
	
		// Only the width and height are used, sizing the scroll view; at 1280x720 that gives 880
		// by 420.
		Rect scrollRect = new Rect(leftScrollPad, topScrollPad, Screen.width - leftScrollPad - 200, Screen.height - topScrollPad - 200);

		GUILayout.BeginHorizontal();
		
		GUILayout.BeginVertical();
		GUILayout.Space(50);
		
		if (GUILayout.Button("Reset")) {
            SfxScripts.PlaySfx("menu_click");
			QualitySettings.SetQualityLevel(1, true);
			this.selected = "Fast";
		}
		GUILayout.Space(50);
		if (GUILayout.Button("Done")) {
            SfxScripts.PlaySfx("menu_click");
            GraphicOptionsMenu.deactivateGUI();
			SettingsMenu.activateGUI();
		}
		GUILayout.Space(50);
		if (GUILayout.Button("Advanced")) {
            SfxScripts.PlaySfx("menu_click");
            // The advanced menu is shown before this one hides, so one of the two is always
            // visible during the switch.
            AdvancedGraphicOptionsMenu.activateGUI();
            GraphicOptionsMenu.deactivateGUI();
		}
		GUILayout.EndVertical();

		GUILayout.BeginVertical();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Setting");
		GUILayout.EndHorizontal();
		
   	    scrollPos = GUILayout.BeginScrollView(scrollPos,
				GUILayout.Width(scrollRect.width),
				GUILayout.Height(scrollRect.height));
		
		for (int i = 0; i  < graphicsOptionNames.Length; ++i) {

    	    GUILayout.BeginVertical();
	    	    GUILayout.Space (10);
	            if (GUILayout.Button(graphicsOptionNames[i], TDLMenuCommon.thisInstance.tdlStyleSmallBlack)) {
					SfxScripts.PlaySfx("menu_click");
					// The loop index is the quality level, as QualitySettings.names lists levels
					// in index order; passing true also applies the costly changes such as
					// anti-aliasing.
					QualitySettings.SetQualityLevel(i, true);
					this.selected = graphicsOptionNames[i];
				}
			GUILayout.EndVertical();
			
		} // for     

		GUILayout.Space(20);
		GUILayout.Label("Quality: " + this.selected, TDLMenuCommon.thisInstance.tdlStyleSmallBlack);
		
        GUILayout.EndScrollView();
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();

		GUILayout.EndVertical();
        GUILayout.EndHorizontal();
	}
}
