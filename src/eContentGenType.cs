/// <summary>
/// Enumerates content generation types from 0 upward; CGen_Count comes last, so its value 19 equals
/// the number of members before it.
/// </summary>
public enum eContentGenType {
	CGen_Unknown,
	CGen_Building,
	CGen_Loot,
	CGen_WaterTower,
	CGen_Zombie,
	CGen_Terrain,
	CGen_Hills,
	CGen_Mountain,
	CGen_HighMountain,
	CGen_Forest,
	CGen_City,
	CGen_Town,
	CGen_Grassland,
	CGen_Rockland,
	CGen_Farm,
	CGen_Suburban,
	CGen_SBSetup,
	CGen_Prison,
	CGen_Dummy,
	CGen_Count
}
