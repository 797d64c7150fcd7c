/*
 * Draws the top-level menu with Unity's immediate-mode GUI and routes each button to another
 * menu's static activateGUI, hiding itself afterwards. Every menu here follows one pattern: Awake
 * stores the instance in a static field, activateGUI enables the GameObject and sets the static
 * visible flag, and Update disables the object once visible is false. A click only acts when
 * TDLMenuCommon.adjustForPopup reports that no overlay is showing. Quitting is asynchronous:
 * clicking Quit opens PopupDialog and sets a flag, and Update reads PopupDialog.result once the
 * popup has closed.
 */
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class MainMenu : MonoBehaviour {

	public int GuiDepth = 1;
	/// <summary>
	/// Set in Awake. The static activate and deactivate methods go through it, so they need Awake
	/// to have run first or they fail on null.
	/// </summary>
	public static MainMenu thisInstance = null;

	/// <summary>
	/// Clearing this is enough to hide the menu, because the next Update sees it false and disables
	/// the GameObject.
	/// </summary>
	public static bool visible = false;

	public bool UseZneGifBackground = false;
 
	/// <summary>
	/// Set while a popup is pending. Update checks the profile-name wait first, so at most one wait
	/// is handled per frame.
	/// </summary>
	private static bool waitingOnProfileNamePopup = false;
	private static bool waitingOnQuitPopup = false;

	public static void activateGUI()
	{
		thisInstance.gameObject.SetActive(true);
		visible = true;

		// Stale waits are cleared so that a popup opened elsewhere is not later taken for a quit
		// confirmation.
		waitingOnProfileNamePopup = false;
		waitingOnQuitPopup = false;

		// Returning to the main menu shuts down the running world and drops its terrain data
		// before the menu music starts.
		Scenario.Singleton.deactivateWorld();
		Scenario.Singleton.clearTerrainData();

		SfxScripts.startMenuMusicTracks();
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
		TheDeadLinger.tdl.fastStart.checkAbort();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (!visible) {
			deactivateGUI();
			return;
		}

		// Without the Steam interface, a buttonless message is shown each frame and the game quits
		// once more than 8 seconds have passed since the level loaded. The visible popup also
		// makes adjustForPopup block menu clicks.
		if (SteamScript.SteamInterface == null) {
			PopupDialog.showMessageNoButtons("Steam must be running for The Dead Linger to run.\n\n" + SteamScript.status);

			if (Time.timeSinceLevelLoad > 8) {
				Application.Quit();
			}

			return;
		}

		TheDeadLinger.tdl.fastStart.checkAbort();

		if (waitingOnProfileNamePopup) {
			if (!PopupDialog.visible) {
				waitingOnProfileNamePopup = false;
				// The name is stored only if the user confirmed and typed at least 5 characters.
				// For example, "Bob12" is kept and "Bob1" is dropped. It is then saved through
				// TDLSecurity.
				if (PopupDialog.result == true && PopupDialog.editText.Length > 4) {
					LocalPlayerManager.p.gamerTag = PopupDialog.editText;
					TDLSecurity.saveGamerInfo();
				}
			}
		} else if (waitingOnQuitPopup) {
			if (!PopupDialog.visible) {
				waitingOnQuitPopup = false;
				if (PopupDialog.result == true) {
					Application.Quit();
				}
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

		TheDeadLinger.tdl.fastStart.checkAbort();

		GUIStyle style = new GUIStyle();
		style.border = new RectOffset(20,20,20,20);

		TDLMenuCommon.thisInstance.fillMenuBackground();

		
		GUILayout.BeginHorizontal();
		
		GUILayout.Space(20);
		
		GUILayout.BeginVertical();

		GUILayout.Space(200);

		GUIStyle but;
		GUIStyle lab;
		GUIStyle txt;
		// Returns false while any overlay is up and hands back greyed styles. The buttons are
		// still drawn, but their clicks are ignored.
		bool allowUserInput = TDLMenuCommon.thisInstance.adjustForPopup(out but,out lab,out txt);
		// While the fast-start flag is set, it acts as a Solo click, still subject to
		// allowUserInput.
		if (GUILayout.Button("Solo Mode", but)
		    || TheDeadLinger.tdl.fastStart.getFastStartupFlag()) {

			if (allowUserInput) {

				TheDeadLinger.tdl.isNetworkGameExpected = false;
				
				SfxScripts.PlaySfx("menu_click");
				
				WorldSetupMenu.showWorldSelect(eGamePlayMode.eGamePlayMode_Solo);
				deactivateGUI();
			}
		}
		// In solo-only mode this button is drawn grey and a click does nothing.
		if (GUILayout.Button("Multiplayer", TheDeadLinger.soloModeOnly?TDLMenuCommon.thisInstance.tdlStyleMenuGrey:but)) {
			if (allowUserInput) {
				if (TheDeadLinger.soloModeOnly) {

				} else {
					TheDeadLinger.tdl.isNetworkGameExpected = true;

					SfxScripts.PlaySfx("menu_click");
					
					MultiplayerMenu.activateGUI();
					deactivateGUI();
				}
			}
		}

		if (GUILayout.Button("Delete World", but)) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");
				
				WorldDeleteMenu.showWorldSelect();
				deactivateGUI();
			}
		}
		if (GUILayout.Button("Settings", but)) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");
				
				SettingsMenu.activateGUI();
				deactivateGUI();
			}
		}
		if (GUILayout.Button("Mods and Extras", but)) {
			if (allowUserInput) {
				
				SfxScripts.PlaySfx("menu_click");
			}
		}
		if (GUILayout.Button("Quit", but)) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");

				// The button texts are set after the show call because showMessageOkCancel resets
				// them to Ok and Cancel.
				PopupDialog.showMessageOkCancel("Are you sure you want to exit?");
				PopupDialog.yesButtonText = "Yes";
				PopupDialog.noButtonText = "No";
				waitingOnQuitPopup = true;
			}
		}

		if (!TheDeadLinger.ReleaseMode) {
			if (GUILayout.Button ("Debug Test", but)) {
				if (allowUserInput) {
					
					SfxScripts.PlaySfx ("menu_click");
				}
			}
		}

		GUILayout.EndVertical();
		
		GUILayout.EndHorizontal();

		// Absolute-positioned calls come after the layout groups close, so they do not shift the
		// button column.
		GUI.Label(new Rect(Screen.width-375,130,375,70),LocalPlayerManager.p.gamerTag);
		
		TDLMenuCommon.thisInstance.showTDLName(true);
		TDLMenuCommon.thisInstance.showTDLFooter();
	}
}
