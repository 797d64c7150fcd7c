/// <summary>
/// Names four backpack display sizes numbered 0 to 3, ordered from pockets up to triple.
/// </summary>
public enum eBackpackDisplaySize
{
	eBackpackDisplaySize_Pockets,
	eBackpackDisplaySize_Single,
	eBackpackDisplaySize_Double,
	eBackpackDisplaySize_Triple
}
