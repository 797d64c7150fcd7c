using System;
using UnityEngine;

public static class TDLUnityHelpers
{
	/// <summary>
	/// True when go or one of its parents carries the tag.
	/// </summary>
	public static bool hasTagSelfOrParents(GameObject go, string tag)
	{
		for (Transform t = go.transform; t != null; t = t.parent) {
			if (t.gameObject.CompareTag(tag)) {
				return true;
			}
		}
		return false;
	}
}
