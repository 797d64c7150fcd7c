using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


/// <summary>
/// Node on a graph, it is a location in the game.  
/// It may be connected to other location with links which should be one of the eWaypointLinkType
/// </summary>
public class WaypointData
{
	public int uniqueId; 
	public Vector3 position;  // in obstruction layer coords.

	public float distFromRefSquared;  // temporary variable used as a sort key.

    /// <summary>
    /// Start cost for unsolved nodes; a path costing more than this is indistinguishable from
    /// unreachable.
    /// </summary>
    public static float WPT_COST_INFINITE = 100000;
	public bool unvisited;
	public float currentCost; // current path cost in A*
    public List<WaypointLink> links = new List<WaypointLink>();

    /// <summary>
    /// Keyed and valued by waypoint unique ids.
    /// </summary>
    public Dictionary<int, int> routesToOtherWaypoints = new Dictionary<int, int>();

	// a waypoint data can have links - both incoming and outgoing links will be stored...
	// incoming are automatically added on link creation.

	public WaypointData(int u, Vector3 pos) { position = pos; uniqueId = u; }

	public override string ToString()
	{
        return "id=" + uniqueId + " pos[" + position.x + ", " + position.y + ", " + position.z + "] links=" + links.Count;
	}

	// helper for building graphs - will add in links both directions.
	public void addLink(WaypointSet wps, int toUid, eWaypointLinkType linkType, float cost)
	{
        // skip self links...
        if (toUid == uniqueId)
        {
            // Self links are refused, so a node never appears in its own link list.
            DebugConsole.Log("Self link Waypoint " + uniqueId + ", to its self, waypoint set " + wps.entityName);
            return;
        }
		// skip duplicate links..
		foreach (WaypointLink l in links)
        {
			if (l.toUid == toUid)
				return;
		}

		// create the requested link
		WaypointLink nl = new WaypointLink(toUid, linkType, cost);
		links.Add(nl);

		// create an incoming link that's not duplicated.
		WaypointData dat = wps.waypoints[toUid];
		bool hasIncomingLink = false;
		foreach (WaypointLink l in dat.links)
        {
			if (l.toUid == uniqueId)
            {
				hasIncomingLink = true;
				break;
			}
		}

        // does not have an incoming link that equals this' unique id... create one.
        if (!hasIncomingLink)
        {
            dat.links.Add(new WaypointLink(uniqueId, linkType, cost));
        }
	}


	// reset cost and visited status.
	public void resetSolution()
	{
        unvisited = true;
        currentCost = WaypointData.WPT_COST_INFINITE;
	}

	/// <summary>
	/// Checks for a link from other to this node, which is the reverse of what the call reads like.
	/// </summary>
	public bool hasLink(WaypointData other)
	{
		foreach (WaypointLink l in other.links)
        {
			if (l.toUid == uniqueId)
				return true;
		}
		return false;
	}


}



// used when sorting waypoints from nearest to farthest from a reference point.
public class WaypointNearToFarComparer : IComparer<WaypointData>
{
	WaypointData refPt;
	public WaypointNearToFarComparer (WaypointData referencePoint)
	{
		refPt = referencePoint;
	}

	/// <summary>
	/// Compare also caches each node's squared distance as a side effect, so after a sort
	/// distFromRefSquared is valid for every node compared. Squared distance keeps the same order
	/// without a square root.
	/// </summary>
	public int Compare (WaypointData x, WaypointData y)
	{
		// Calculate square magnitude of the (vector1 - vector2) to compute shorter distances
		float xDistSquared = (x.position - refPt.position).sqrMagnitude;
		float yDistSquared = (y.position - refPt.position).sqrMagnitude;

		x.distFromRefSquared = xDistSquared;
		y.distFromRefSquared = yDistSquared;

		// comparison will be smaller distance to larger distance (near to far).
		return xDistSquared.CompareTo (yDistSquared);
	}
}


[Serializable]
public class WaypointEditInfo
{
    public int ToWaypoint;
    public eWaypointLinkType LinkType;
}

 

// when making a link, the link type is stored here.
public class WaypointLink
{
	public int toUid;  // "to" unique Id.
	public eWaypointLinkType linkType;
    public float cost;

	// constructor
	public WaypointLink(int toUid, eWaypointLinkType linkType, float cost)
	{
		this.toUid = toUid;
		this.linkType = linkType;
		this.cost = cost;
	}

	public override string ToString()
	{
        return "to=" + toUid + " cost=" + cost + " type=" + linkType;
	}

	// helper function to convert type to a link cost.
	public static float typeToCost(eWaypointLinkType t)
	{
		// Doors cost 1.2 and windows 2.0 per link, so routes prefer open ground, then doors; every
		// other type costs 1.
		switch (t)
		{
			case eWaypointLinkType.eWaypointLinkType_Door: return 1.2f; 
			case eWaypointLinkType.eWaypointLinkType_Window: return 2.0f;
		}
		return 1.0f;
	}



}
