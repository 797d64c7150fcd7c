/*
 * Reads the terrain biome texture definitions when its object wakes. An .xml file with the asset's
 * name in world storage is preferred over the embedded asset. A parse error is shown in the boot
 * popup and the console instead of being thrown. Each biome element under terrains becomes a
 * TerrainBiomeTexture, stored in the shared biomes table under its parsed name.
 */
using UnityEngine;
using System.IO;
using System.Xml;

public class TerrainBiomeDefLoader : MonoBehaviour {
	public TextAsset terrainBiomeDefinitions;

	//---------------------------------------------------------------------------------------------------------------------------------

	// Use this for initialization
	void Awake() {
		LoadTerrainTextureDefinitions();
	}
	void Start() {
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	// Update is called once per frame
	void Update() {
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public void LoadTerrainTextureDefinitions() {
		System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
		// With no resolver, external DTDs and entities named in the file are not fetched.
		xdoc.XmlResolver = null;
		XMLHelpers.currentFileName = terrainBiomeDefinitions.name;
		try {
			if (File.Exists(FileOperations.getWorldStoragePathPrefix() + "/" + terrainBiomeDefinitions.name + ".xml")) {
				xdoc.Load(FileOperations.getWorldStoragePathPrefix() + "/" + terrainBiomeDefinitions.name + ".xml");
			} else {
				xdoc.LoadXml(terrainBiomeDefinitions.text);
			}
		} catch (XmlException e) {
			PopupDialog.showDeferredBootError("Error parsing category file " + terrainBiomeDefinitions.name + " : " + e.Message);
			DebugConsole.LogError("Error parsing category file " + terrainBiomeDefinitions.name + " : " + e.Message);
		}
		foreach (XmlNode root in xdoc.ChildNodes) {
			if (root.Name == "terrains") {
				foreach (XmlNode terrainNode in root.ChildNodes) {
					if (terrainNode.Name == "biome") {
						TerrainBiomeTexture tbt = new TerrainBiomeTexture(); // the base doesn't really do much
						tbt.parse(terrainNode);
						// Entries are keyed by name, so a later biome with the same name replaces
						// the earlier one. Entries from earlier loads stay, since the table is not
						// cleared here.
						TerrainBiomeTexture.biomes[tbt.name] = tbt;
					}
				}
			}
		}
	}
}
