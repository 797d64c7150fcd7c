/*
 * Loads the world-generation settings when the scene wakes. The grass and tree definition assets
 * are parsed first, and then the content generator XML fills static fields that the generators
 * read. If an .xml file with the same name exists under the world storage path, it replaces the
 * embedded asset. Settings land in shared statics, so a value missing from the XML keeps whatever
 * it held before. Zone and biome entries are added by key without clearing either dictionary.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Collections.Generic;

//inherits from Monobehaviour, needs to be attached to some gameobject sometime in the Scene

public class ContentGenConfig : MonoBehaviour {
    public TextAsset contentGenConfig;
    public TextAsset grassDefsFile;
    public TextAsset treeDefsFile;
    /// <summary>
    /// Set from the count attribute of a grass element. It stays 0 if no such attribute is ever
    /// seen.
    /// </summary>
    public static int grassCount = 0;
    public static float zombieAggroRange;
    /// <summary>
    /// Filled from terrain/zone elements and keyed by the type each zone parses for itself, so a
    /// repeated type keeps the last definition read.
    /// </summary>
    public static Dictionary<eVPointType, ZoneDefinition> zones = new Dictionary<eVPointType, ZoneDefinition>();
    /// <summary>
    /// Filled from terrain/biomeDef elements and keyed by the parsed biome; a later duplicate
    /// replaces the earlier entry.
    /// </summary>
    public static Dictionary<eTerrainBiome, BiomeDefinition> bdefs = new Dictionary<eTerrainBiome, BiomeDefinition>();

    //---------------------------------------------------------------------------------------------------------------------------------
    // Called when the scene is awake, ie: after any 'define' or preprocessor run is complete, but before the scene has really loaded.

    /// <summary>
    /// Loads the grass definitions and tree defintiions; then loads 'contentGenConfig.xml'
    /// Note that the grass and tree defs are loaded first (by the static loaders).
    /// </summary>
    public void Awake() {
        // currentFileName is switched before each of the three loads so that it names the file
        // being read at that moment.
        XMLHelpers.currentFileName = grassDefsFile.name;
        GrassDefinitions.LoadDefs(grassDefsFile);
        XMLHelpers.currentFileName = treeDefsFile.name;
        TreeDefinitions.LoadDefs(treeDefsFile);
        System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
        // A null resolver stops XmlDocument from fetching any external DTD or entity the file
        // refers to.
        xdoc.XmlResolver = null;
        XMLHelpers.currentFileName = contentGenConfig.name;
        try {
            // An .xml file with the asset's name in world storage wins over the built-in text, for
            // example a copy edited on disk.
            if (File.Exists(FileOperations.getWorldStoragePathPrefix() + "/" + contentGenConfig.name + ".xml")) {
                xdoc.Load(FileOperations.getWorldStoragePathPrefix() + "/" + contentGenConfig.name + ".xml");
            } else {
                xdoc.LoadXml(contentGenConfig.text);
            }
        } catch (XmlException e) {
            PopupDialog.showDeferredBootError("Error parsing Content Generator file " + contentGenConfig.name + " : " + e.Message);
            DebugConsole.LogError("Error parsing Content Generator file " + contentGenConfig.name + " : " + e.Message);
        }
        foreach (XmlNode root in xdoc.ChildNodes) {
            if (root.Name == "contentGeneratorConfig") {
                foreach (XmlNode conf in root.ChildNodes) {
                    if (conf.Name == "grass") {
                        XmlNode tmpCount = conf.Attributes.GetNamedItem("count");
                        if (tmpCount != null) {
                            // int.Parse throws FormatException on a non-numeric count, and that
                            // exception is not caught here.
                            ContentGenConfig.grassCount = int.Parse(tmpCount.Value);
                        }
                    } else if (conf.Name == "zombies") {
                        XmlNode tmpAggro = conf.Attributes.GetNamedItem("aggro");
                        if (tmpAggro != null) {
                            // Invariant culture makes a value such as "12.5" parse the same under
                            // any system locale.
                            zombieAggroRange = float.Parse(tmpAggro.Value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    } else if (conf.Name == "terrain") {
                        foreach (XmlNode terrainNode in conf.ChildNodes) {
                            if (terrainNode.Name == "zone") {
                                ZoneDefinition zd = new ZoneDefinition();
                                zd.parseFromXml(terrainNode);
                                zones[zd.type] = zd;
                            }
                            if (terrainNode.Name == "biomeDef") {
                                BiomeDefinition bd = new BiomeDefinition(terrainNode);
                                bdefs[bd.biome] = bd;
                            }
                        } 
                    }
                }
            }
        }
    }

    //---------------------------------------------------------------------------------------------------------------------------------
}
