/*
 * Holds serializable fast-start debug settings; checkAbort cancels a pending fast start while
 * either Shift key is held, clearing the flag and showing a brief popup.
 */
using System;
using UnityEngine;

[System.Serializable]
public class FastDebugData
{
	public bool fastDebugStartup = false;
	public string fastDebugUser = string.Empty;
	public string fastDebugPasswd = string.Empty;
	public string fastDebugSeed = "42";
	
	public FastDebugData ()
	{
	}

	public bool getFastStartupFlag ()
	{
		
		return (fastDebugStartup);
	}
	
	public void checkAbort ()
	{
		if (fastDebugStartup) {
			if (Input.GetKey (KeyCode.LeftShift) || (Input.GetKey (KeyCode.RightShift))) {
				fastDebugStartup = false;
				PopupDialog.showMessageNoButtonsTimed ("Fast Start Aborted", 1.5f);
			}
		}
	}
}
