/// <summary>
/// Zombie path modes, with eZedPathMode_None as 0 and three modes after it.
/// </summary>
public enum eZedPathMode
{
	eZedPathMode_None,
	eZedPathMode_StraightLine,
	eZedPathMode_SeekWorldPoint,
	eZedPathMode_Waypoints
};
