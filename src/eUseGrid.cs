/// <summary>
/// Grid cell uses starting at eUseGrid_Empty, which is 0, and eUseGrid_Count is 9.
/// </summary>
public enum eUseGrid
{
	eUseGrid_Empty = 0,
	eUseGrid_InLotList,
	eUseGrid_Cliff,
	eUseGrid_Road,
	eUseGrid_Intersection,
	eUseGrid_Claimed,
	eUseGrid_Tree,
	eUseGrid_SteepLand,
	eUseGrid_Unknown,

	eUseGrid_Count

}
