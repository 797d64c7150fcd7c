/// <summary>
/// Enumerates five building types numbered 0 to 4, so an unset value reads as BLDGT_House.
/// </summary>
public enum eBuildingType {
	BLDGT_House,
	BLDGT_SmallStore,
	BLDGT_Offices,
	BLDGT_GroceryStore,
	BLDGT_Cabin
};
