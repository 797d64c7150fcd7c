/// <summary>
/// Uses a world rect can have, numbered in sequence from WorldRectUseFlag_Empty, which is 0.
/// WorldRectUseFlag_Invalid is 11 and WorldRectUseFlag_Count is 12.
/// </summary>
public enum eWorldRectUseFlags
{
	WorldRectUseFlag_Empty,
	WorldRectUseFlag_House,
	WorldRectUseFlag_Swerts,
	WorldRectUseFlag_GroceryStore,
	WorldRectUseFlag_ParkSmall,
	WorldRectUseFlag_ParkLarge,
	WorldRectUseFlag_WaterTower,
	WorldRectUseFlag_Road,
	WorldRectUseFlag_Intersection,
	WorldRectUseFlag_Office,
	WorldRectUseFlag_Cabin,
	WorldRectUseFlag_Invalid,
	WorldRectUseFlag_Count
};
