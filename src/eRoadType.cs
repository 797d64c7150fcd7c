/// <summary>
/// Two road kinds: Straight is 0 and Intersection is 1.
/// </summary>
public enum eRoadType
{
	Straight,
	Intersection
};
