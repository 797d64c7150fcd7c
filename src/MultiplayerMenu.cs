/*
 * Draws the multiplayer submenu and sends the user to hosting, the server list or a direct
 * connection; Back returns to MainMenu. Direct Connect opens a text popup prefilled with the last
 * address from PlayerPrefs. OnGUI then polls for that popup to close, saves the entered address
 * and asks TDLNetScript to connect. Unity's network messages OnConnectedToServer and
 * OnFailedToConnect either switch to the loading screen and activate the world, or show the
 * failure reason. Both handlers are ignored while this menu is hidden.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class MultiplayerMenu : MonoBehaviour {

	public int GuiDepth = 1;
    public static bool visible = false;

	private static MultiplayerMenu thisInstance = null;

	/// <summary>
	/// True from the Direct Connect click until the popup closes. It is reset in activateGUI so an
	/// old wait is dropped.
	/// </summary>
	private bool waitingOnHostDialog = false;
	/// <summary>
	/// Holds the last address confirmed in the popup. It is overwritten before it is used for a
	/// connection.
	/// </summary>
	private string hostName = "127.0.0.1";

	public static void activateGUI()
	{
		thisInstance.gameObject.SetActive(true);
		visible = true;

		thisInstance.waitingOnHostDialog = false;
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

		// Advances the animated menu background, if enabled, once per frame.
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


		GUILayout.Space(200);

		GUILayout.Label("Multiplayer",lab);

		GUILayout.Space(80);

		if (GUILayout.Button("Host Game", but)) {
			if (allowUserInput) {
				TheDeadLinger.tdl.isNetworkGameExpected = true;

				SfxScripts.PlaySfx("menu_click");

				WorldSetupMenu.showWorldSelect(eGamePlayMode.eGamePlayMode_Host);
				deactivateGUI();
			}
		}

		if (GUILayout.Button("Server List", but)) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");

				TheDeadLinger.tdl.isNetworkGameExpected = true;

				deactivateGUI();
				ServerListMenu.activateGUI();
			}
		}

		if (GUILayout.Button("Direct Connect", but)) {
			if (allowUserInput) {
				TheDeadLinger.tdl.isNetworkGameExpected = true;

				SfxScripts.PlaySfx("menu_click");
				
				// Defaults to loopback when no address has been saved yet.
				string savedIP = PlayerPrefs.GetString("directIP", "127.0.0.1");
				// The last argument lists the characters stripped from the typed text: backquote,
				// newline, carriage return and tab.
				PopupDialog.showMessageOkCancelText("Type in the IP address or domain of the server you want to join.", 
				                                    "IP or Domain Name", savedIP, "`\n\r\t");
				waitingOnHostDialog = true;
			}
		}

		GUILayout.Button("Quick Join", TDLMenuCommon.thisInstance.tdlStyleMenuGrey);

		if (GUILayout.Button("Mods and Extras", but)) {
			if (allowUserInput) {
				
				SfxScripts.PlaySfx("menu_click");
			}
		}

		if (GUILayout.Button("Back", but)) {
			if (allowUserInput) {
				SfxScripts.PlaySfx("menu_click");
				
				deactivateGUI();
				MainMenu.activateGUI();
			}
		}

		GUILayout.EndVertical();
		
		GUILayout.EndHorizontal();

		GUI.Label(new Rect(Screen.width-300,30,300,70),LocalPlayerManager.p.gamerTag);
		
		TDLMenuCommon.thisInstance.showTDLName(true);
		TDLMenuCommon.thisInstance.showTDLFooter();


		// The wait is handled after drawing, in the same OnGUI pass. On Ok, the address is
		// persisted before connecting so it is prefilled next time.
		if (waitingOnHostDialog) {
			if (!PopupDialog.visible) {
				waitingOnHostDialog = false;
				if (PopupDialog.result == true) {
					hostName = PopupDialog.editText;

					PlayerPrefs.SetString("directIP",hostName);
					PlayerPrefs.Save();

					TDLNetScript.tdlNetScript.ConnectToServer(hostName);

					// Replaces the text popup with a buttonless message. It stays until
					// OnConnectedToServer hides it or OnFailedToConnect replaces it.
					PopupDialog.showMessageNoButtons("Connecting to " + hostName);
				}
			}
		}
	}

	void OnConnectedToServer() 
	{
		// The visibility check keeps this handler inert unless this menu is showing.
		// ServerListMenu has a matching handler.
		if (!visible) {
			return;
		}

		// Hides the Connecting message directly rather than through a show call, then swaps to the
		// loading screen.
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
