/*
 * Sets up the input scheme once on Start. It gives cGUI its skin, bars a few keys from being
 * bound, and registers each named action with a primary key and sometimes a secondary key. It then
 * builds the two mouse axes out of the look actions.
 */
using UnityEngine;

public class KeyMapDefinitions : MonoBehaviour {
	public GUISkin guiSkin;
	private void Start () {
		cGUI.cSkin = guiSkin;
		
		//Forbid Keys:
		cInput.ForbidKey("F2");
		// Forbidden keys cannot be chosen when rebinding any action.
		cInput.ForbidKey("BackQuote");
		cInput.ForbidKey("SysReq");
		cInput.ForbidKey("Print");
		
		//Keys:
		cInput.SetKey("Move Forward", 		"W", 	"UpArrow");
		cInput.SetKey("Move Backward",		"S", 	"DownArrow");
		cInput.SetKey("Move Left", 			"A", 	"LeftArrow");	
		cInput.SetKey("Move Right", 		"D", 	"RightArrow");	
		cInput.SetKey("Jump", 				"Space");	
		cInput.SetKey("Auto Run",		 	"Numlock");
		cInput.SetKey("Sprint",		 		"LeftShift");
		cInput.SetKey("Toggle Crouch",		"LeftControl");
		cInput.SetKey("Free Look",		 	"LeftAlt");	
		cInput.SetKey("Ironsights",		 	"RightAlt");
		cInput.SetKey("Inventory",	 		"B", 	"I");	
		cInput.SetKey("Primary Fire", 		"Mouse0");	
		cInput.SetKey("Grab", 				"C", 	"Mouse2");
		cInput.SetKey("Aim", 				"Mouse1");	
		cInput.SetKey("Reload",				"R");
		cInput.SetKey("Kick", 				"F");
		cInput.SetKey("Rotate Held", 				"X");
		cInput.SetKey("Flashlight", 				"V");
		cInput.SetKey("Chat", 				"T");
		cInput.SetKey("Menu",			 	"Escape");
		cInput.SetKey("Score",				"Tab");
		cInput.SetKey("Score Next",			"P");
		cInput.SetKey("Weapons 1", 			"Alpha1");
		cInput.SetKey("Weapons 2", 			"Alpha2");
   		// Mouse movement directions are bound like keys here, so the look actions can be rebound
   		// and combined into axes below.
   		cInput.SetKey("Look Up",			"Mouse Up");
		cInput.SetKey("Look Down",			"Mouse Down");
		cInput.SetKey("Look Left", 			"Mouse Left");
		cInput.SetKey("Look Right", 		"Mouse Right");
		cInput.SetKey("Help", 				"F1");
		cInput.SetKey("Debug", 				"F3");
		cInput.SetKey("Fly", 				"F4");
		
		//Axes:
		cInput.SetAxis("Mouse Y", 	"Look Down", "Look Up");
		cInput.SetAxis("Mouse X", 	"Look Left", "Look Right");
	}
}
