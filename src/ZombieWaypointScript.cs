using UnityEngine;

/// <summary>
/// Marks a waypoint child (tag ZombieWaypoint) of a building prefab; UniqueId keys the node in the
/// entity's WaypointSet.
/// </summary>
public class ZombieWaypointScript : MonoBehaviour {
	public int UniqueId;
}
