using System.Collections.Generic;
using System.Xml;

/// <summary>
/// A <biomeDef type="..."> node of the content generator config: the grass detail densities
/// (<detail name="grass" count="0..15"/>) and terrain tree choices (<tree prefab="treeDef"
/// freq="w"/>) of one biome.
/// </summary>
public class BiomeDefinition {
	public eTerrainBiome biome;
	public List<ZoneBiomeDetail> details = new List<ZoneBiomeDetail>();
	public List<ZoneBiomeTree> trees = new List<ZoneBiomeTree>();

	public BiomeDefinition(XmlNode node) {
		biome = stringToType(XMLHelpers.getStringValueOrFail(node, "type"));
		foreach (XmlNode child in node.ChildNodes) {
			if (child.Name == "detail") {
				details.Add(new ZoneBiomeDetail(child));
			} else if (child.Name == "tree") {
				trees.Add(new ZoneBiomeTree(child));
			}
		}
	}

	/// <summary>
	/// The biome words of the config files; an unknown word is pine forest, as in BiomeAttrs.
	/// </summary>
	public static eTerrainBiome stringToType(string s) {
		switch (s) {
		case "grassland":
			return eTerrainBiome.Biome_Grassland;
		case "pineforest":
			return eTerrainBiome.Biome_PineForest;
		case "aspenforest":
			return eTerrainBiome.Biome_AspenForest;
		case "mapleforest":
			return eTerrainBiome.Biome_MapleForest;
		case "mixedforest":
			return eTerrainBiome.Biome_MixedForest;
		case "rocklands":
			return eTerrainBiome.Biome_RockLands;
		case "farmland":
			return eTerrainBiome.Biome_FarmLand;
		case "suburban":
			return eTerrainBiome.Biome_Suburban;
		case "town":
			return eTerrainBiome.Biome_Town;
		case "city":
			return eTerrainBiome.Biome_City;
		case "prison":
			return eTerrainBiome.Biome_Prison;
		case "sea":
			return eTerrainBiome.Biome_Sea;
		}
		return eTerrainBiome.Biome_PineForest;
	}
}
