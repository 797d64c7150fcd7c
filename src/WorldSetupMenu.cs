/*
 * Lets the player create a new world from a name and seed, or reopen a saved one, and then starts
 * it solo or as a network host depending on the mode given to showWorldSelect. Solo play switches
 * to the loading screen at once. Hosting launches the server and waits for OnServerInitialized to
 * make the same switch. With the fast-start debug flag on, the menu fills in a debug name and
 * seed, then creates the world without a click while no game is running.
 */
using System;
using System.IO;
using UnityEngine;

public class WorldSetupMenu : MonoBehaviour {

public int GuiDepth = 1;

/// <summary>
/// Set by showWorldSelect; it decides whether Create and saved-world clicks go to HostGame or
/// SoloGame.
/// </summary>
eGamePlayMode gamePlayMode;
string newScenarioName = "World";
string newSeed = string.Empty;
public static bool visible = false;

Vector2 worldListPos = new Vector2 ();
string[] worldNames;

// statics
private static WorldSetupMenu thisInstance = null;

	public static void activateGUI () {
		thisInstance.gameObject.SetActive(true);
		visible = true;
		if (TheDeadLinger.tdl.fastStart.getFastStartupFlag()) {
			// Adding the tick count gives each fast-start world a new name, so the name-in-use
			// check does not block repeated runs.
			thisInstance.newScenarioName = "Debug" + DateTime.Now.Ticks;
			thisInstance.newSeed = TheDeadLinger.tdl.fastStart.fastDebugSeed;
		}
	}
	
	public static void deactivateGUI () {
		visible = false;
		thisInstance.gameObject.SetActive(false);
	}

	public static void showWorldSelect (eGamePlayMode m) {
		thisInstance.gamePlayMode = m;

		Directory.CreateDirectory(FileOperations.getWorldStoragePathPrefix());
		string[] fullpath = Directory.GetDirectories(FileOperations.getWorldStoragePathPrefix());

		thisInstance.worldNames = new string[fullpath.Length];

		// trim path
		int index = 0;
		foreach (string s in fullpath) {
			thisInstance.worldNames[index] = Path.GetFileName(s);
			index++;
		}		
		
		activateGUI();
	}

	void Awake () {
		WorldSetupMenu.thisInstance = this;
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if (!visible) {
			deactivateGUI ();
			return;
		}
		
		TDLMenuCommon.updateMenuBackgroundAnimation();
	}

	void OnGUI ()
	{	
		GUI.depth = GuiDepth;
		
		if (!visible) {
			return;
		}
		
		if (TDLMenuCommon.thisInstance.tdlSkin != null) {
			GUI.skin = TDLMenuCommon.thisInstance.tdlSkin;
		}
		GUIStyle borderStyle = new GUIStyle ();
		borderStyle.border = new RectOffset (20, 20, 20, 20);

		GUIStyle buttonStyle;
		GUIStyle labelStyle;
		GUIStyle textFieldStyle;

		bool isEnabled = TDLMenuCommon.thisInstance.adjustForPopup (out buttonStyle, out labelStyle, out textFieldStyle);

		TDLMenuCommon.thisInstance.fillMenuBackground ();

		GUILayout.BeginHorizontal ();
		GUILayout.Space (20);
		
		GUILayout.BeginVertical ();
		
		GUILayout.Space (100);
		
		GUILayout.BeginHorizontal ();
		GUILayout.Label ("Create New World", labelStyle);
		GUILayout.EndHorizontal ();
		
		GUILayout.BeginHorizontal ();
		GUILayout.Label ("Name", labelStyle);
		GUILayout.Space (5);
		newScenarioName = GUILayout.TextField (newScenarioName, GUILayout.Width (300));
		// Slashes are stripped because the name becomes a folder under the world storage path.
		newScenarioName = TDLMenuCommon.sanitize(newScenarioName, "/\\");
		GUILayout.FlexibleSpace ();
		GUILayout.EndHorizontal ();
	
		GUILayout.BeginHorizontal ();
		GUILayout.Label ("Seed", labelStyle);
		GUILayout.Space (5);
		newSeed = GUILayout.TextField (newSeed, GUILayout.Width (300));
		// Caps the seed at 255 characters; longer input is cut to its first 255.
		if (newSeed.Length > 255) {
			newSeed = newSeed.Substring (0, 255);
		}

		GUILayout.FlexibleSpace ();
		GUILayout.EndHorizontal ();
	
		GUILayout.BeginHorizontal ();
		GUILayout.Space (150);
		// The second branch is true on every GUI pass while fast start is on and no game is
		// running, with no click needed; the inner isEnabled check still gates it.
		if ((GUILayout.Button ("Create", buttonStyle) && isEnabled)
			|| ((TheDeadLinger.tdl.fastStart.getFastStartupFlag ()) && TheDeadLinger.tdl.isInGame == false)
		) {
 
			if (isEnabled) {
				SfxScripts.PlaySfx ("menu_click");
			string testPath = FileOperations.getWorldStoragePathPrefix () + "/" + newScenarioName;
		        // An existing folder with this name blocks creation, so a new world never reuses a
		        // saved world's folder; the popup closes after three seconds.
		        if (System.IO.Directory.Exists (testPath)) {
			        PopupDialog.showMessageNoButtonsTimed ("That scenario name is already in use.", 3.0f);
		        } else {
			        if (newSeed.Length == 0) {
				        // An empty seed falls back to the current frame count; for example, frame
				        // 1234 gives the seed "1234".
				        newSeed = Time.frameCount.ToString ();
			        }

			        if (gamePlayMode == eGamePlayMode.eGamePlayMode_Host) {
			            HostGame (newSeed, newScenarioName, true);
			        } else {
			            SoloGame (newSeed, newScenarioName, true);
			        }
			
		        }
			}
		}
		GUILayout.EndHorizontal ();
	
		GUILayout.Space (10);
		
		GUILayout.Label ("Saved Worlds", labelStyle);
		GUILayout.BeginHorizontal ();
		GUILayout.Space (5);
		worldListPos = GUILayout.BeginScrollView (worldListPos, GUILayout.Width (600), GUILayout.Height (200));
		foreach (string s in worldNames) {
			if (GUILayout.Button (s, buttonStyle) && isEnabled) {
				SfxScripts.PlaySfx ("menu_click");
				if (gamePlayMode == eGamePlayMode.eGamePlayMode_Host) {
					// Saved worlds get "0" as the seed, but with createScenario false that seed is
					// not passed to any Scenario call.
					HostGame ("0", s, false);
				} else {
					SoloGame ("0", s, false);
				}
			}
		}
			
		GUILayout.EndScrollView ();
		
		GUILayout.EndHorizontal ();
		
		GUILayout.Space (10);
		
		GUILayout.BeginHorizontal ();
		GUILayout.Label ("Do not get attached to your world saves. We are adding lots of content to the world every update, and you will be required to create a new world every time we release a large build.", TDLMenuCommon.thisInstance.tdlStyleSmallBlack, GUILayout.Width (600));
		GUILayout.EndHorizontal ();
		
		GUILayout.Space (10);
		
		if (GUILayout.Button ("Back", buttonStyle) && isEnabled) {
			SfxScripts.PlaySfx ("menu_click");
			deactivateGUI ();
			MainMenu.activateGUI ();
		}
		
		GUILayout.EndVertical ();
	
		GUILayout.EndHorizontal ();

		TDLMenuCommon.thisInstance.showTDLName (true);
		
		TDLMenuCommon.thisInstance.showTDLFooter ();
	
	}
	
	void HostGame (string seedString, string scenarioName, bool createScenario)
	{
		TheDeadLinger.tdl.isNetworkGameExpected = true;

		// The old scenario is torn down first; the following load and activateWorld calls go
		// through Scenario.Singleton, so they rely on the new Scenario having set it.
		Scenario.Singleton.Destroy ();
		if (createScenario) {
			new Scenario (seedString, scenarioName);
		} else {
			new Scenario ();
			Scenario.Singleton.load (scenarioName);
		}
	
		Scenario.Singleton.activateWorld ();
	
	
		// The menu stays up behind this popup until OnServerInitialized hides both and moves to
		// the loading screen.
		PopupDialog.showMessageNoButtons ("Starting server...");
		TDLNetScript.tdlNetScript.LaunchServer ();
	}

	void SoloGame (string seedString, string scenarioName, bool createScenario)
	{
		TheDeadLinger.tdl.isNetworkGameExpected = false;

		if (Scenario.Singleton != null) {
			Scenario.Singleton.Destroy ();
		}
		if (createScenario) {
			new Scenario (seedString, scenarioName);
		} else {
			new Scenario ();
			Scenario.Singleton.load (scenarioName);
		}
	
		Scenario.Singleton.activateWorld ();
	
		LoadingScreen.activateGUI ();
	
		deactivateGUI ();

		// Setting isInGame also stops the fast-start branch in OnGUI from creating another world.
		TheDeadLinger.tdl.isInGame = true;
	}

	/// <summary>
	/// Runs once the server started by LaunchServer is up; it clears the popup and the menu's
	/// visible flag, and Update then deactivates the object.
	/// </summary>
	void OnServerInitialized ()
	{
		DebugConsole.Log ("Server started ok. Port " + TDLNetScript.SERVER_PORT);
		
		LoadingScreen.activateGUI ();
		PopupDialog.visible = false;
		WorldSetupMenu.visible = false;
		TheDeadLinger.tdl.isInGame = true;
		
	}


}
