/// <summary>
/// Terrain biomes from Biome_Unknown, which is 0, and Biome_Count is 13.
/// </summary>
public enum eTerrainBiome
{
	Biome_Unknown = 0,
	Biome_Grassland,
	Biome_PineForest,
	Biome_AspenForest,
	Biome_MapleForest,
	Biome_MixedForest,
	Biome_RockLands,
	Biome_FarmLand,
	Biome_Suburban,
	Biome_Town,
	Biome_City,
	Biome_Prison,
	Biome_Sea,
	Biome_Count

}
