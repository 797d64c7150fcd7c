using System.Collections.Generic;
using System.Xml;

/// <summary>
/// One <biome name="..."/> entry of the terrain biome definitions (TerrainBiomeDefLoader), kept by
/// name.
/// </summary>
public class TerrainBiomeTexture {
	public static Dictionary<string, TerrainBiomeTexture> biomes = new Dictionary<string, TerrainBiomeTexture>();

	public string name;

	public TerrainBiomeTexture() {
	}

	public void parse(XmlNode node) {
		name = XMLHelpers.getStringValueOrFail(node, "name");
	}
}
