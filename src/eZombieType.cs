/// <summary>
/// Values are explicit so reordering members keeps the numbers.
/// </summary>
public enum eZombieType
{
	// DO NOT CHANGE THESE VALUES!!!  Save files reference them by number
	Zed_Slow=0,
	Zed_Medium=1,
	Zed_Fast=2,
}
