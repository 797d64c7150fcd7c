/// <summary>
/// The stages a scenario block passes through, numbered 0 to 12 from SBST_New. After SBST_New, each
/// building or leveling stage is followed by its valid or leveled state.
/// </summary>
public enum eScenarioBlockState
{
	SBST_New,
	SBST_BuildingRoughTerrain,
	SBST_RoughTerrainValid,
	SBST_BuildingReservations,
	SBST_ReservationsValid,
	SBST_LevelingInnerTerrain,
	SBST_InnerTerrainLeveled,
	SBST_LevelingOuterTerrain,
	SBST_TerrainVaild,
	SBST_BuildingFarContent,
	SBST_FarContentValid,
	SBST_BuildingNearContent,
	SBST_NearContentValid,

}
