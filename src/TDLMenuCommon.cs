/*
 * Holds the skin, styles and textures that the menus share, plus the drawing helpers they call
 * from OnGUI: background, title, footer and version text. Awake stores the instance in a static
 * field that the menus read, so it must exist before any menu draws. adjustForPopup uses
 * isPoppedOver to decide whether a menu may accept clicks and picks matching styles. sanitize
 * strips listed characters from text input.
 */
using System;
using System.Text;
using UnityEngine;

using System.Runtime.Serialization.Formatters.Binary;

public class TDLMenuCommon : MonoBehaviour {

	public GUISkin tdlSkin;

	public GUIStyle tdlStyleSmallBlack;
	public GUIStyle tdlStyleSmallGrey;
	public GUIStyle tdlStyleSmallWhite;
	public GUIStyle tdlStyleMenuGrey;
	public GUIStyle tdlStyleMenuBackgroundRedButton;
	public GUIStyle tdlStyleBigRed;
	public GUIStyle tdlStyleBigRedCentered;
	public GUIStyle tdlStyleMediumBlackCentered;
	public GUIStyle tdlStyleMediumRedCentered;
	public GUIStyle tdlStyleSmallBlackCentered;

	public Texture mainMenuBackground;
	public Texture menuFooterLogo;
	public Texture theDeadLingerTitle;
	public Texture checkboxImage;

	public int verticalSpace = 50;
	public int menuItemBoxHeight = 30;
	public int horizontalPosition = 100;
	public int maxItemWidth = 300;

	public float slideSpeedPixelsPerSecond = 12000;

	public static TDLMenuCommon thisInstance = null;
	private void Awake()
	{
		thisInstance = this;
	}

	public void showVersion()
	{

		if (InGameHud.hideHud) {
			return;
		}

		GUIStyle blackStyle = new GUIStyle();
		blackStyle.normal.textColor = Color.black;
		// The version is drawn twice, black offset by one pixel under white, giving a drop shadow
		// that stays readable on light or dark backgrounds.
		GUI.Label(new Rect(1,1,300,30),TheDeadLinger.version,blackStyle);

		GUIStyle whiteStyle = new GUIStyle();
		whiteStyle.normal.textColor = Color.white;
		GUI.Label(new Rect(0,0,300,30),TheDeadLinger.version,whiteStyle);
	}

	public void showTDLFooter()
	{
		// Anchored to the bottom-right corner at the texture's native size.
		GUI.DrawTexture(new Rect(Screen.width - menuFooterLogo.width,
		                         Screen.height - menuFooterLogo.height, 
		                         menuFooterLogo.width, menuFooterLogo.height), menuFooterLogo);

	}

	public void showTDLName(bool centered)
	{
		if (centered) {
			// Centred horizontally. For example, a 1920-wide screen and an 800-wide title give x =
			// 960 - 400 = 560.
			GUI.DrawTexture(new Rect((Screen.width / 2) - (theDeadLingerTitle.width / 2),
			                         20, 
			                         theDeadLingerTitle.width, theDeadLingerTitle.height), theDeadLingerTitle);
		} else {
			GUI.DrawTexture(new Rect(10,
			                         20, 
			                         theDeadLingerTitle.width, theDeadLingerTitle.height), theDeadLingerTitle);
		}
	}

	public void fillMenuBackground()
	{
		fillMenuBackground(1.0f);
	}
	public void fillMenuBackground(float alpha)
	{
		Texture background = mainMenuBackground;
		// Uses MainMenu's guiTexture when the animated option is set and that texture exists.
		// Otherwise the static background is used.
		if ((MainMenu.thisInstance.UseZneGifBackground == true) && (MainMenu.thisInstance.guiTexture != null)) {
			background = MainMenu.thisInstance.guiTexture.texture;
		}

		// The previous tint is restored afterwards so the alpha does not fade widgets drawn later.
		Color color = GUI.color;
		GUI.color = new Color(1,1,1, alpha);
		GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),background, ScaleMode.StretchToFill);
		GUI.color = color;
	}
	
	public static void updateMenuBackgroundAnimation()
	{
		thisInstance._updateMenuBackgroundAnimation();
	}


	public void _updateMenuBackgroundAnimation()
	{
		if (MainMenu.thisInstance.UseZneGifBackground == true) {
			// Steps the gif component by hand; the submenus that call this helper do so from their
			// Update.
			zneGifMovie component = MainMenu.thisInstance.GetComponent(typeof(zneGifMovie)) as zneGifMovie;
			if (component != null) {
				component.GifComponent_Update();    
			}
		}
	}

	public static string sanitize(string s, string badChars)
	{
		// Keeps characters in their original order and drops any that appear in badChars. For
		// example, "a\tb" with tab listed gives "ab". An empty badChars returns a copy of s.
		StringBuilder sb = new StringBuilder(s.Length);
		foreach (char c in s) {
			if (badChars.IndexOf(c) < 0) {
				sb.Append(c);
			}
		}
		return sb.ToString();
	}


	public bool isPoppedOver()
	{
		// Any one of these overlays being open counts as popped over.
		return PopupDialog.visible  ||  KeyBindingMenu.visible  ||  BackpackPopupDialog.visible  ||  ChatGuiScript.Singleton.isShowing;
	}

	public bool adjustForPopup(out GUIStyle but, out GUIStyle lab, out GUIStyle txt)
	{
		but = tdlSkin.button;
		lab = tdlSkin.label;
		txt = tdlSkin.textField;
		// While an overlay is open, all three styles become the grey menu style, and the false
		// return tells callers to ignore clicks.
		if (isPoppedOver()) {
			but = tdlStyleMenuGrey;
			lab = tdlStyleMenuGrey;
			txt = tdlStyleMenuGrey;
			return false;
		}
		return true;
	}
}
