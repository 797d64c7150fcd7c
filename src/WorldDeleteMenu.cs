/*
 * Shows the world folders found under the world storage path and deletes the one the player
 * confirms. Clicking a name stores its full path and opens an OK/Cancel popup. Update later waits
 * for that popup to close, deletes the folder recursively only if the answer was OK, and rebuilds
 * the list. The static show and hide methods act on the single instance that Awake registers, so
 * Awake must run before they are called.
 */
using System.IO;
using UnityEngine;

public class WorldDeleteMenu : MonoBehaviour {

public int GuiDepth = 1;
public static bool visible = false;

Vector2 worldListPos = new Vector2();
string[] worldNames;
/// <summary>
/// Full path of the world picked for deletion, kept from the click in OnGUI until the confirmation
/// is handled in Update.
/// </summary>
string deleteWorldName = null;
/// <summary>
/// Set when the confirm popup opens and cleared once its answer is read; activateGUI also clears
/// it, so an earlier answer is not acted on.
/// </summary>
bool waitingOnDeleteOk = false;

// statics
private static WorldDeleteMenu thisInstance = null;

	public static void activateGUI () {
		thisInstance.gameObject.SetActive(true);
		visible = true;
		thisInstance.waitingOnDeleteOk = false;
	}

	public static void deactivateGUI () {
		visible = false;
		thisInstance.gameObject.SetActive(false);
	}

	void populateWorldNames ()
	{
		// Creating the folder first gives GetDirectories an existing, possibly empty, path on a
		// first run.
		Directory.CreateDirectory(FileOperations.getWorldStoragePathPrefix());
		string[] fullpath = Directory.GetDirectories(FileOperations.getWorldStoragePathPrefix());
		thisInstance.worldNames = new string[fullpath.Length];

		// trim path
		int index = 0;
		foreach (string s in fullpath) {
			thisInstance.worldNames[index] = Path.GetFileName(s);
			index++;
		}		
	}
	
	public static void showWorldSelect () {
		thisInstance.populateWorldNames();
		
		activateGUI();
	}

	void Awake () {
		WorldDeleteMenu.thisInstance = this;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		// Clearing visible from anywhere is enough to hide the menu, because the next Update turns
		// the object off.
		if (!visible) {
			deactivateGUI ();
			return;
		}

		TDLMenuCommon.updateMenuBackgroundAnimation();

		if (this.waitingOnDeleteOk && PopupDialog.visible == false) {
			waitingOnDeleteOk = false;
			if (PopupDialog.result) {
				if (deleteWorldName != null) {
					System.IO.Directory.Delete(deleteWorldName, true);
				}
			}
			populateWorldNames();
		}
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

		TDLMenuCommon.thisInstance.fillMenuBackground();
	
		
		GUILayout.BeginHorizontal ();
		GUILayout.Space (20);
		
		GUILayout.BeginVertical ();
		
		GUILayout.Space (100);
		
		bool isEnabled = TDLMenuCommon.thisInstance.adjustForPopup(out buttonStyle, out labelStyle, out textFieldStyle);
		GUILayout.Label ("Delete Worlds", labelStyle);
		GUILayout.Space (20);
		
		GUILayout.Label ("Worlds", labelStyle);
		GUILayout.BeginHorizontal ();
		GUILayout.Space (5);
		worldListPos = GUILayout.BeginScrollView (worldListPos, GUILayout.Width (600), GUILayout.Height (200));
		foreach (string s in worldNames) {

			if (GUILayout.Button (s,  buttonStyle) && isEnabled) {
				SfxScripts.PlaySfx ("menu_click");
				deleteWorldName = FileOperations.getWorldStoragePathPrefix() + "/" + s;
   
				if (System.IO.Directory.Exists (FileOperations.getWorldStoragePathPrefix () + "/" + s)) {
					PopupDialog.showMessageOkCancel ("Ok to delete world " + s + "?\n\nDANGER - Can not be undone!");
					waitingOnDeleteOk = true;
				}								
			}
		}
		
		GUILayout.EndScrollView ();
		
		GUILayout.EndHorizontal ();
		
		GUILayout.Space (20);
		
		if (GUILayout.Button ("Back",  buttonStyle) && isEnabled) {
			SfxScripts.PlaySfx ("menu_click");
			deactivateGUI ();
			MainMenu.activateGUI ();
		}
		
		GUILayout.EndVertical ();
	
		GUILayout.EndHorizontal ();

		TDLMenuCommon.thisInstance.showTDLName (true);		
		
		TDLMenuCommon.thisInstance.showTDLFooter ();

	}	
}
