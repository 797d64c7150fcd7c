/// <summary>
/// How the world picked in WorldSetupMenu is started: alone or hosting for others.
/// </summary>
public enum eGamePlayMode
{
	eGamePlayMode_Solo,
	eGamePlayMode_Host
}
