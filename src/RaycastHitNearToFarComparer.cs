using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Orders raycast hits by distance, nearest first.
/// </summary>
public class RaycastHitNearToFarComparer : IComparer<RaycastHit>
{
	public int Compare(RaycastHit a, RaycastHit b)
	{
		return a.distance.CompareTo(b.distance);
	}
}
