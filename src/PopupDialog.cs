/*
 * Provides one shared modal dialog whose content lives in static fields. Any script can open it
 * through a show method and read result once visible turns false. Each show method enables the
 * GameObject, overwrites the message, button texts, timeout and text-box settings, and sets
 * visible last. Update counts down an optional timeout and disables the object once it is hidden.
 * OnGUI draws a horizontally centred window and closes it on Escape, Return or a button click.
 * Only one dialog exists, so a new show call replaces whatever was open.
 */
using System;
using UnityEngine;

public class PopupDialog : MonoBehaviour {

	public Texture dialogBackground;
	public GUISkin tdlSkin;

	public int GuiDepth = 1;

	private static PopupDialog thisInstance;
	/// <summary>
	/// Callers poll this flag. False means closed, and result then holds the choice.
	/// </summary>
	public static bool visible=false;
	public Rect windowRect = new Rect(150,150,592,364);   
	public static String title = "TDL Popup";
	public static String message = "This is a test popup window\nIt should have two lines of text.";
	public static String yesButtonText = "Ok";
	public static String noButtonText = "Cancel";
	/// <summary>
	/// True for Return or the yes button, false for Escape or the no button. A timed-out dialog
	/// leaves the previous value untouched.
	/// </summary>
	public static bool result = false;
	public static bool useTimeout = false;
	public static bool useEditTextBox = false;
	public static float timeoutSec = 3.0f;
	/// <summary>
	/// Holds the text box contents while the dialog is open and the final text after it closes. It
	/// is stripped of badChars on every draw.
	/// </summary>
	public static String editText = String.Empty;
	public static String boxLabelString = String.Empty;
	public static String badChars = String.Empty;
	/// <summary>
	/// Lets code that runs before this object's Start queue a message, which Start then shows for 4
	/// seconds.
	/// </summary>
	private static string deferredBootErrorMessage = null;
	
	public static void activateGUI()
	{
		thisInstance.gameObject.SetActive(true);
	}
	
	public static void deactivateGUI()
	{
		thisInstance.gameObject.SetActive(false);
	}

	private void Awake()
	{
		thisInstance = this;
	}

    public static void showDeferredBootError(string e)
    {
        deferredBootErrorMessage = e;
    }

	public static void showMessageNoButtons(String mess)
	{
		activateGUI();
		message = mess;
		// Empty button texts make DoMyWindow skip drawing those buttons.
		yesButtonText = String.Empty;
		noButtonText = String.Empty;
		useTimeout = false;
		useEditTextBox = false;
		visible = true;
	}

	public static void showMessageNoButtonsTimed(String mess, float seconds)
	{
		activateGUI();
		message = mess;
		yesButtonText = String.Empty;
		noButtonText = String.Empty;
		timeoutSec = seconds;
		useTimeout = true;
		useEditTextBox = false;
		visible = true;
	}
	
	public static void showMessageOk(String mess)
	{
		activateGUI();
		message = mess;
		yesButtonText = "Ok";
		noButtonText = String.Empty;
		useTimeout = false;
		useEditTextBox = false;
		visible = true;
	}
	
	public static void showMessageOkCancel(String mess)
	{
		activateGUI();
		message = mess;
		yesButtonText = "Ok";
		noButtonText = "Cancel";
		useTimeout = false;
		useEditTextBox = false;
		visible = true;
	}

	public static void showMessageOkCancelText(String mess, String boxLabel, String textContents, String badCharsString)
	{
		activateGUI();
		message = mess;
		yesButtonText = "Ok";
		noButtonText = "Cancel";
		useTimeout = false;
		useEditTextBox = true;
		editText = textContents;
		boxLabelString = boxLabel;
		badChars = badCharsString;
		visible = true;
	}

	// Use this for initialization
	void Start () 
	{
		// Disables the object first. If a deferred message is pending, the show call re-enables
		// it.
		deactivateGUI();
        if (deferredBootErrorMessage != null)
        {
            showMessageNoButtonsTimed(deferredBootErrorMessage, 4.0f);
            deferredBootErrorMessage = null;
        }
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (!visible) {
			deactivateGUI();
			return;
		}

		if (useTimeout) {
			// Counts down by frame time. For example, 4.0 seconds at 60 fps reaches zero after
			// about 240 frames.
			PopupDialog.timeoutSec -= Time.deltaTime;
			if (PopupDialog.timeoutSec <= 0) {
				visible = false;
				useTimeout = false;
			}
		}

	}
	
	void OnGUI() 
	{
		GUI.depth = GuiDepth;

		if (!visible)
			return;

		// Keyboard shortcuts are checked before drawing. Escape cancels and Return confirms, and
		// each closes the dialog without a click.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			PopupDialog.result = false;
			visible = false;
			return;
		}
		if (Input.GetKeyUp(KeyCode.Return)) {
			PopupDialog.result = true;
			visible = false;
			return;
		}

		if (tdlSkin != null) {
			GUI.skin = tdlSkin;
		}

		// The x position centres the stored width on the screen, and y is fixed at 170. For
		// example, a 1920-wide screen and a width of 592 give x = 960 - 296 = 664.
		Rect r = new Rect((Screen.width / 2) - (windowRect.width / 2), 170, windowRect.width, windowRect.height);
		// The returned rect is stored, but its position is recomputed next frame, so only width
		// and height carry over.
		windowRect = GUI.Window(0,r,DoMyWindow,dialogBackground);

		// Window 0 is kept in front and focused so that it stays above the menus drawn beneath it.
		GUI.BringWindowToFront(0);
		GUI.FocusWindow(0);
	}

	void DoMyWindow(int windowID) 
	{
		GUI.Label(new Rect(10, 30, windowRect.width-10, windowRect.height-20), message);

		if (useEditTextBox) {
			if (boxLabelString.Length > 0) {
				GUI.Label(new Rect(10, 100, windowRect.width-10, windowRect.height-20), boxLabelString);
			}
			// Text is filtered after every edit, so a typed or pasted character from badChars
			// never stays in editText.
			editText = TDLMenuCommon.sanitize(GUI.TextField(new Rect(10,130,400,30),editText), badChars);
		}
	
		// Both buttons are 562 pixels wide at fixed y positions 299 and 329, which fit the default
		// 364-pixel window height.
		if (yesButtonText.Length > 0 && GUI.Button(new Rect(10,299,562,30), yesButtonText)) {
			SfxScripts.PlaySfx("menu_click");
			PopupDialog.result = true;
			visible = false;
		}

		if (noButtonText.Length > 0 && GUI.Button(new Rect(10,329,562,30), noButtonText)) {
			SfxScripts.PlaySfx("menu_click");
			PopupDialog.result = false;
			visible = false;
		}
	}
}
