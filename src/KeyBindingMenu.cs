/*
 * Shows a full-screen list of the cInput actions with their primary and secondary bindings. The
 * user can click a binding to change it, reset all of them, or press Done to return to
 * SettingsMenu. The static activateGUI and deactivateGUI reach the one instance stored in Awake,
 * so they work only after that Awake has run. The static visible flag gates drawing, and Update
 * turns the object off once the flag is cleared.
 */
using UnityEngine;

public class KeyBindingMenu : MonoBehaviour
{
	static KeyBindingMenu thisInstance;	
	public static bool visible;

	public int GuiDepth = 1;

	public static string title = "TDL Controls";
	public Texture dialogBackground;

	Vector2 scrollPos = new Vector2(0, 0);

	/// <summary>
	/// Top-left corner of the area given to the scroll view; see popupRect in OnGUI.
	/// </summary>
	int topScrollPad = 100;
	int leftScrollPad = 200;

	GUIStyle settingInfoStyle;

	public static void activateGUI()
	{
		thisInstance.gameObject.SetActive( true);
		visible = true;
	}

	public static void deactivateGUI()
	{
		thisInstance.gameObject.SetActive( false);
		visible = false;
	}

	void Awake()
	{
		thisInstance = this;
	}

	public static void showKeyBindingPopup()
	{                
		activateGUI();		
	}

	void Start()
	{
		settingInfoStyle = TDLMenuCommon.thisInstance.tdlStyleSmallBlack;
	}

	void Update()
	{
		if( ! visible)
		{
			deactivateGUI();
			return;
		}
	}

	void OnGUI()
	{

		GUI.depth = GuiDepth;
		
		if( ! visible)
			return;

		if( TDLMenuCommon.thisInstance.tdlSkin != null)
		{ 
			GUI.skin = TDLMenuCommon.thisInstance.tdlSkin;
		}

		GUIStyle popupStyle = new GUIStyle();
		popupStyle.border =new RectOffset( 20, 20, 20, 20);

		// Passes 0.5 while in a game and 1.0 otherwise.
		TDLMenuCommon.thisInstance.fillMenuBackground( TheDeadLinger.tdl.isInGame ? 0.50f : 1.0f);
		int actionTextWidth = 180;
		GUILayout.BeginVertical();
		GUILayout.Space( 10);
		GUILayout.Label( "The Dead Linger Controls");
		GUILayout.Space( 10);

		// Only the width and height are used, to size the scroll view: on a 1920x1080 screen that
		// is 1700 by 960 pixels.
		Rect popupRect = new Rect( leftScrollPad, topScrollPad, Screen.width - leftScrollPad - 20, Screen.height - topScrollPad - 20);
		
		GUILayout.BeginHorizontal();

		GUILayout.BeginVertical();
		GUILayout.Space( 50);
		if( GUILayout.Button( "Reset"))
		{
			SfxScripts.PlaySfx( "menu_click");
			cInput.ResetInputs();
		}
		GUILayout.Space( 50);
		if (GUILayout.Button("Done"))
		{
			SfxScripts.PlaySfx("menu_click");
			deactivateGUI();
			SettingsMenu.activateGUI();
		}
	
		GUILayout.EndVertical();

		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal();
		GUILayout.Label( "Action", GUILayout.Width( actionTextWidth));
		GUILayout.Label( "Primary", GUILayout.Width( actionTextWidth));
		GUILayout.Label( "Secondary", GUILayout.Width( actionTextWidth));
		GUILayout.EndHorizontal();

		scrollPos = GUILayout.BeginScrollView( scrollPos, GUILayout.Width( popupRect.width), GUILayout.Height( popupRect.height));
		// One row per cInput entry: column 0 under Action, then the primary (1) and secondary (2)
		// bindings, each drawn as a clickable button.
		for( int i = 0; i < cInput.length; i++)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label( cInput.GetText( i, 0), settingInfoStyle, GUILayout.Width( actionTextWidth));
			if( GUILayout.Button( cInput.GetText( i, 1), settingInfoStyle, GUILayout.Width( actionTextWidth)))
			{			  
                // The rebind starts only if the left mouse button was released in this same frame.
                if (Input.GetMouseButtonUp( 0))
                {
                    SfxScripts.PlaySfx( "menu_click");
                    cInput.ChangeKey(i, 1);
                }
			}
			if( GUILayout.Button( cInput.GetText( i, 2), settingInfoStyle, GUILayout.Width( actionTextWidth)))
			{					
				if( Input.GetMouseButtonUp( 0))
				{
					SfxScripts.PlaySfx( "menu_click");
					cInput.ChangeKey( i, 2);
				}	
			}
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();
		GUILayout.EndVertical();

		GUILayout.EndHorizontal();

		GUILayout.EndVertical();
	}
}
