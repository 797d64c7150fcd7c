/// <summary>
/// How waypoints link, with eWaypointLinkType_None as 0, then door, window and stairs.
/// </summary>
public enum eWaypointLinkType
{
	eWaypointLinkType_None,
	eWaypointLinkType_Door,
	eWaypointLinkType_Window,
	eWaypointLinkType_Stairs,
}
