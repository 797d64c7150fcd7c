/*
 * Shows the login panel at startup: it hides the object tagged Player, takes a username and
 * password, and on login opens MainMenu and then restores the player. Awake registers the instance
 * and loads any remembered username, and Start calls startEntry to make the panel visible. OnGUI
 * draws the form, slides the exit button toward targetHPos, and handles Return, the quit dialog
 * and the finished exit. Update turns the object off once visible is cleared.
 */
using System.IO;
using UnityEngine;

public class Loginmenu : MonoBehaviour
{
	public static bool visible;
	private bool exiting;
	private bool waitingOnQuitDialog;

	private string userName = string.Empty;
	private string userPassword = string.Empty;

	private GameObject thePlayer;
	private static Loginmenu thisInstance = null;
	/// <summary>
	/// Only the Exit to Desktop button uses this x position; OnGUI moves it toward targetHPos.
	/// </summary>
	private float currentHPos = -100f;
	private int targetHPos = 100;
	private bool rememberMe;
	private bool playOffline;
	private bool returnIsHeld;
	
	public int GuiDepth = 1;

	#region API for Other Menu Stuff
	public static void activateGUI()
	{
	    thisInstance.gameObject.SetActive( true);        
	}

	public static void deactivateGUI()
	{
	    thisInstance.gameObject.SetActive( false);
	}        
	#endregion

	void Awake()
	{
		thisInstance = this;
		activateGUI();
		tryLoadUserName();
    }
    
	void Start()
	{
        TheDeadLinger.tdl.fastStart.checkAbort();

        startEntry();
	}

	void Update()
	{
        if ( !visible)		
		{
			deactivateGUI();
			return;
		}

        
        TheDeadLinger.tdl.fastStart.checkAbort();

        TDLMenuCommon.updateMenuBackgroundAnimation();
	}

	/// <summary>
	/// Does nothing if already visible. Starting at -500 slides the exit button in from off-screen
	/// left to horizontalPosition.
	/// </summary>
	void startEntry()
	{
		if( visible) 
			return;

		thePlayer = GameObject.FindGameObjectWithTag ("Player");
		if (thePlayer != null)
		{
			thePlayer.SetActive( false);  //turn off the POV until login complete
		}
		
		visible = true;
		currentHPos = -500;
		targetHPos = TDLMenuCommon.thisInstance.horizontalPosition;
		exiting = false;

        TheDeadLinger.tdl.fastStart.checkAbort();

        // With the fast-start flag set, the debug credentials replace the loaded username and
        // password.
        if ( TheDeadLinger.tdl.fastStart.getFastStartupFlag())
        {
            userName = TheDeadLinger.tdl.fastStart.fastDebugUser;
            userPassword = TheDeadLinger.tdl.fastStart.fastDebugPasswd;
        }
	}    

	void startExit()
	{
		if( ! visible)
			return;

		// Targets 100 pixels past the right edge; OnGUI completes the exit once currentHPos equals
		// the target exactly.
		targetHPos = Screen.width + 100;
		exiting = true;
	}

	void OnGUI()
    {   
		GUI.depth = GuiDepth;

		if( ! visible)
			return;

        TheDeadLinger.tdl.fastStart.checkAbort();

        Event e = Event.current;

		if( TDLMenuCommon.thisInstance.tdlSkin != null)
		{
			GUI.skin = TDLMenuCommon.thisInstance.tdlSkin;
		}
	
		if( targetHPos == currentHPos && exiting)
		{
			//done moving
			exiting = false;
			visible = false;

			if( thePlayer != null)
			{
				DebugConsole.Log ("Acitvate view");
				thePlayer.SetActive( true);  //turn on the POV 
				// The player object is turned back on and lifted to a height of 300, keeping its x
				// and z.
				thePlayer.transform.position = new Vector3( thePlayer.transform.position.x, 300, thePlayer.transform.position.z);
			}
				
			return;
		}

		// returnIsHeld lets a held Return act only once, until it is released or another key event
		// clears it. On the username field Return moves focus to password; on the password field it
		// logs in only if something was typed.
		if( (e.keyCode == KeyCode.Return) && ! returnIsHeld)
		{
			returnIsHeld = true;
			
			if( GUI.GetNameOfFocusedControl() == "username")
			{
				SfxScripts.PlaySfx( "menu_click");
				GUI.FocusControl( "password");
			}
			else if( GUI.GetNameOfFocusedControl() == "password" && userPassword.Length > 0)
			{				
				SfxScripts.PlaySfx( "menu_click");
				startMainMenuEntry();
			}			
		}
		else if( returnIsHeld && ((e.isKey && e.keyCode != KeyCode.Return) || ! Input.GetKey( KeyCode.Return)))
		{
			returnIsHeld = false;
		}


		// Steps by at most slideSpeedPixelsPerSecond times the scaled frame time: at 1200 px/s and
		// 0.016 s, the button moves 19.2 pixels from -500 toward 100. Only positive steps are
		// capped, so a target to the left is reached at once.
		float cMax = targetHPos - currentHPos;				
		float cSpd = TDLMenuCommon.thisInstance.slideSpeedPixelsPerSecond * Time.deltaTime * Time.timeScale;
		if( cSpd < cMax)
			cMax = cSpd;
		currentHPos += cMax;

		GUIStyle popupStyle = new GUIStyle();
		popupStyle.border =new RectOffset( 20, 20, 20, 20);
		
		TDLMenuCommon.thisInstance.fillMenuBackground();

		GUILayout.BeginVertical();
		GUILayout.Space( 200);

		GUILayout.BeginHorizontal();
		GUILayout.Space( 200);
		GUILayout.Label( "Melterix Legion Login");
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();			
		GUILayout.Space( 200);
		GUI.SetNextControlName( "username");
		GUILayout.Label("Username:", GUILayout.Width(200));		
		userName = GUILayout.TextField( userName, GUILayout.Width( TDLMenuCommon.thisInstance.maxItemWidth));
		// Passes backtick, tab, newline and carriage return to TDLMenuCommon.sanitize; the
		// password below gets the same set.
		userName = TDLMenuCommon.sanitize( userName, "`\t\n\r");		
		rememberMe = GUILayout.Toggle( rememberMe, "Remember Me");		
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Space( 200);
		GUI.SetNextControlName("password");
		GUILayout.Label("Password:", GUILayout.Width( 200));						
		userPassword = GUILayout.PasswordField( userPassword, '*', GUILayout.Width( TDLMenuCommon.thisInstance.maxItemWidth));
		userPassword = TDLMenuCommon.sanitize( userPassword, "`\t\n\r");		
		playOffline = GUILayout.Toggle( playOffline, "Play Offline");
		// Written on every pass, so soloModeOnly follows the toggle while the form is drawn.
		TheDeadLinger.soloModeOnly = playOffline;
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Space( 300);

		// The fast-start flag logs in as if the button had been clicked.
		if( GUILayout.Button( "Login") || TheDeadLinger.tdl.fastStart.getFastStartupFlag())
		{
			SfxScripts.PlaySfx( "menu_click");

			if ( TheDeadLinger.tdl.fastStart.getFastStartupFlag())
				PopupDialog.showMessageNoButtonsTimed( "Fast Debug Startup...\n(Press Shift to Abort)", 1.5f);

			startMainMenuEntry();
		}
		
		GUILayout.EndHorizontal();

		GUILayout.Space( 50);

		GUILayout.BeginHorizontal();
		GUILayout.Space( 50);

		popupStyle = new GUIStyle();
		// A style with only the skin's button backgrounds, used for the two link buttons; richText
		// lets their <i> tags render as italics.
		popupStyle.normal.background = TDLMenuCommon.thisInstance.tdlSkin.button.normal.background;
		popupStyle.hover.background = TDLMenuCommon.thisInstance.tdlSkin.button.hover.background;
		popupStyle.focused.background = TDLMenuCommon.thisInstance.tdlSkin.button.focused.background;
		popupStyle.active.background = TDLMenuCommon.thisInstance.tdlSkin.button.active.background;

		popupStyle.richText = true;
		
		if (GUILayout.Button("Need an account? <i>Click here!</i>", popupStyle))
		{
			SfxScripts.PlaySfx("menu_click");
			Application.OpenURL ("http://www.melterix.example/forums/ucp.php?mode=register");
		}
		GUILayout.EndHorizontal ();
		
		GUILayout.BeginHorizontal();
		GUILayout.Space( 50);

		if (GUILayout.Button("Forgot your password? <i>Click here!</i>", popupStyle))
		{
			SfxScripts.PlaySfx("menu_click");
			Application.OpenURL ("http://www.melterix.example/forums/ucp.php?mode=sendpassword");
		}
		GUILayout.EndHorizontal ();
		
		GUILayout.Space( 20);
		
		GUILayout.BeginHorizontal();
		GUILayout.Space( 50);

		popupStyle = new GUIStyle();

		GUILayout.Label( "Note: This is the same login you use on Melterix.example", popupStyle);
		GUILayout.EndHorizontal ();
		
		GUILayout.EndVertical();

		TDLMenuCommon.thisInstance.showTDLName( false);

		if (GUI.Button(new Rect( currentHPos, Screen.height - 50, TDLMenuCommon.thisInstance.maxItemWidth, 30), "Exit to Desktop"))
		{
			SfxScripts.PlaySfx("menu_click");

			// The dialog is not awaited here; waitingOnQuitDialog makes later passes poll for it
			// to close.
			PopupDialog.showMessageOkCancel( "Are you sure you want to exit?");
			PopupDialog.yesButtonText = "Yes";
			PopupDialog.noButtonText = "No";
			waitingOnQuitDialog = true;	
		}

		TDLMenuCommon.thisInstance.showTDLFooter();

		// Once the dialog has closed, a true result quits the application; a false one leaves the
		// form up.
		if( waitingOnQuitDialog && ! PopupDialog.visible)
		{
			waitingOnQuitDialog = false;
			
			if( PopupDialog.result)
			{
				DebugConsole.Log( "Exiting The Dead Linger");
				MonoBehaviour.print ("Exiting The Dead Linger");
				Application.Quit();	
			}
		}
	}

	void startMainMenuEntry()
	{
		// The exit is ended on the next GUI pass, which turns the player back on; the panel does
		// not slide out under the main menu.
		startExit();
		currentHPos = targetHPos;
		MainMenu.activateGUI();
		// The name is saved only when Remember Me is on and the name is not empty; otherwise any
		// saved file is removed.
		if( rememberMe && userName.Length > 0)
			saveUserName( userName);
		else
			removeUserNameFile();
	}

	string lastUserFileName
	{
		get
		{
			return( FileOperations.getWorldStoragePathPrefix() + "/../lastUser.txt");
		}
	}

	void tryLoadUserName()
	{
		// Creating the storage folder also creates its parent, where lastUser.txt lives. A saved
		// file turns Remember Me on and supplies its whole text as the username.
		Directory.CreateDirectory( FileOperations.getWorldStoragePathPrefix());
		if( File.Exists( lastUserFileName))
		{
			userName = File.ReadAllText( lastUserFileName);
			rememberMe = true;
		}
		else
		{
			rememberMe = false;
			userName = string.Empty;
		}
	}

	void saveUserName( string userName)
	{
		Directory.CreateDirectory( FileOperations.getWorldStoragePathPrefix());
		File.WriteAllText( lastUserFileName, userName);
	}

	void removeUserNameFile()
	{
		Directory.CreateDirectory( FileOperations.getWorldStoragePathPrefix());
		// File.Delete does not throw when the file is absent, so this is safe to call even when no
		// name was saved.
		File.Delete( lastUserFileName);
	}
}
