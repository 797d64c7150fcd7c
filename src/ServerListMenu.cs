/*
 * Shows the master server's host list as a filterable, selectable table and connects to the chosen
 * host. Both activateGUI and Start request a fresh list. Each OnGUI pass polls the latest list,
 * skips rows whose name does not contain the search text, and marks the selected row with the red
 * style. The selection is kept as the host GUID, and Join hands it to TDLNetScript. This leaves a
 * Connecting message that the network callbacks replace with the loading screen or a failure
 * popup.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class ServerListMenu : MonoBehaviour 
{	
	public int GuiDepth = 1;
    public static bool visible = false;

	public Texture lockedImage;
	public Texture notLockedImage;

	private static ServerListMenu thisInstance = null;

	/// <summary>
	/// Scroll offset of the host table, carried between frames.
	/// </summary>
	private Vector2 scrollPosition = Vector2.zero;

	/// <summary>
	/// GUID of the chosen host; null means none. Each refresh clears it because the list may
	/// change.
	/// </summary>
	private string selectedHostGuid = null;
	private string searchText = string.Empty;

	public static void activateGUI()
	{
		thisInstance.gameObject.SetActive(true);
		visible = true;

		thisInstance.refeshList();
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
		refeshList();
	}

	private void refeshList()
	{
		// The request is asynchronous, and its results are picked up later through PollHostList in
		// OnGUI.
		MasterServer.RequestHostList(TDLNetScript.UnityGameType);
		selectedHostGuid = null;
	}

	// Update is called once per frame
	void Update () 
	{
		if (!visible) {
			deactivateGUI();
			return;
		}

		TDLMenuCommon.updateMenuBackgroundAnimation();
	}
	
	void OnGUI() 
	{
		GUI.depth = GuiDepth;

		if (!visible)
			return;

		if (TDLMenuCommon.thisInstance.tdlSkin != null) {
			GUI.skin = TDLMenuCommon.thisInstance.tdlSkin;
		}

		GUIStyle but;
		GUIStyle lab;
		GUIStyle txt;
		bool allowUserInput = TDLMenuCommon.thisInstance.adjustForPopup(out but,out lab,out txt);

		GUIStyle style = new GUIStyle();
		style.border = new RectOffset(20,20,20,20);

		TDLMenuCommon.thisInstance.fillMenuBackground();

		
		GUILayout.BeginHorizontal();
		
		GUILayout.Space(20);
		
		GUILayout.BeginVertical();

		GUILayout.Space(100);

		GUILayout.Label("Internet Server Browser",lab);

		GUILayout.Space(10);

		GUILayout.BeginHorizontal();
		GUILayout.Label("Search");
		searchText = GUILayout.TextField(searchText, GUILayout.Width(200));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label(lockedImage, GUILayout.Width(lockedImage.width+6));
		GUILayout.Label("Server Name", GUILayout.Width(400));
		GUILayout.Label("Players", GUILayout.Width(140));
		GUILayout.Label("Ping", GUILayout.Width(200));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();


		scrollPosition = GUILayout.BeginScrollView(scrollPosition,GUILayout.Width(Screen.width-100),GUILayout.Height(Screen.height-320));
		// Polled every frame, so rows appear as soon as the master server answers.
		HostData[] data = MasterServer.PollHostList();

		GUIStyle gamers_bordered = but;
		foreach(var element in data) {

			// Case-insensitive substring match on the upper-cased name. For example, searching
			// "zom" keeps "My ZOMBIE Server". An empty search shows every host.
			if (searchText.Length > 0) {
				if (element.gameName.ToUpper().IndexOf(searchText.ToUpper()) < 0) {
					continue;
				}
			}

			// Only the row whose GUID matches gets the red style. Every other row is reset to the
			// normal button style.
			if (element.guid == selectedHostGuid) {
				gamers_bordered = TDLMenuCommon.thisInstance.tdlStyleMenuBackgroundRedButton;
			} else {
				gamers_bordered = but;
			}

			GUILayout.BeginHorizontal();

			// Each of the three cells selects this row's host when clicked. The icon cell's width
			// comes from lockedImage's width plus 6.
			if (GUILayout.Button(notLockedImage, gamers_bordered, GUILayout.Width(lockedImage.width+6))) {
				if (allowUserInput) {
					selectedHostGuid = element.guid;
				}
			}
			
			if (GUILayout.Button(element.gameName, gamers_bordered, GUILayout.Width(400))) {
				if (allowUserInput) {
					selectedHostGuid = element.guid;
				}
			}
			
			// Shown as connected/limit, for example 3/8.
			if (GUILayout.Button(element.connectedPlayers.ToString()
			                     + "/" + element.playerLimit.ToString(), gamers_bordered, GUILayout.Width(140))) {
				if (allowUserInput) {
					selectedHostGuid = element.guid;
				}
			}

			GUILayout.EndHorizontal();
						
		}
		GUILayout.EndScrollView();



		GUILayout.BeginHorizontal();
		
		if (GUILayout.Button("Back", but)) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");
				deactivateGUI();
				MultiplayerMenu.activateGUI();
			}
		}

		if (GUILayout.Button("Refresh", but)) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");
				refeshList();
			}
		}
		
		if (GUILayout.Button("Join", but)) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");

				// Clicking Join with no selection shows a prompt instead of connecting.
				if (selectedHostGuid == null || selectedHostGuid.Length == 0) {
					PopupDialog.showMessageOk("You must select a server.");
				} else {
					TDLNetScript.tdlNetScript.ConnectToServerByGuid(selectedHostGuid);
					
					PopupDialog.showMessageNoButtons("Connecting ...");
				}
			}
		}
		
		GUILayout.EndHorizontal();


		GUILayout.EndVertical();
		
		GUILayout.EndHorizontal();

		GUI.Label(new Rect(Screen.width-300,30,300,70),LocalPlayerManager.p.gamerTag);
		
		TDLMenuCommon.thisInstance.showTDLName(true);
		TDLMenuCommon.thisInstance.showTDLFooter();
	}

	void OnConnectedToServer() 
	{
		// Mirrors MultiplayerMenu's handler and acts only while this menu is visible.
		if (!visible) {
			return;
		}

		PopupDialog.visible = false;
		LoadingScreen.activateGUI();
		
		deactivateGUI();
		TheDeadLinger.tdl.isInGame = true;
		Scenario.Singleton.activateWorld();
	}
	
	void OnFailedToConnect(NetworkConnectionError error) 
	{
		if (!visible) {
			return;
		}

		PopupDialog.showMessageOk("Failed to connect to server.\nReason: " + error);
	}
}
