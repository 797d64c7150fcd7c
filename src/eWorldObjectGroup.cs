/// <summary>
/// Three object groups, with eWorldObjectGroup_FarStatic as 0 and two near groups after it.
/// </summary>
public enum eWorldObjectGroup
{
	eWorldObjectGroup_FarStatic,
	eWorldObjectGroup_NearStatic,
	eWorldObjectGroup_NearDynamic
}
