using UnityEngine;
using System.Collections.Generic;
using System.Xml;

// Trees are entities.  They need to be associated with ids in the terrain tree prototypes.  This is used to hold that information.

public class TreeDefinition {
    public int prototypeIndex;      // The index into the prototype prefab definitions.
    public string name;             // The name for the definition.
    public GameObject prefab;       // The prefab for the tree.
    public float bend;              // The amount this tree bends.
    public float radius = 1.0f;     // The size of the tree.
    public float height = 10.0f;
    public int treeWoodCount = 10;  // treesize dependent.
    public float hitPoints = 100.0f;// Damage from chopping taken on the tree - treesize dependent.
    public string prefabPrefix;     // The resource path for the tree prefabs
    public string prefabName;       // The name of the prefab.
    public string entityName;       // The name of the entity associated with this tree.

    public TreeDefinition(int prototypeIdx, XmlNode N) {
        prototypeIndex = prototypeIdx;
        name = XMLHelpers.getStringValueOrFail(N, "name");
        prefabName = XMLHelpers.getStringValueOrFail(N, "prefab");
        // defaultBend and prefabPrefix are statics set from the trees element, so they must be
        // loaded before any tree is constructed.
        bend = XMLHelpers.getFloatValue(N, "bend", TreeDefinitions.defaultBend);
        radius = XMLHelpers.getFloatValue(N, "radius", 1.0f);
        height = XMLHelpers.getFloatValue(N, "height", 10.0f);
        // treesize sets toughness and wood yield. Size -1 gives 10000 hit points and no wood. Any
        // value outside -1 to 4 gets the same values as the default size 2.
        int size = XMLHelpers.getIntValue(N, "treesize", 2);
        switch (size) {
            case 0:
                hitPoints = 70.0f;
                treeWoodCount = 0;
                break;
            case 1:
                hitPoints = 90.0f;
                treeWoodCount = 2;
                break;
            case 2:
                hitPoints = 90.0f;
                treeWoodCount = 3;
                break;
            case 3:
                hitPoints = 130.0f;
                treeWoodCount = 6;
                break;
            case 4:
                hitPoints = 170.0f;
                treeWoodCount = 9;
                break;
            case -1:
                hitPoints = 10000.0f;
                treeWoodCount = 0;
                break;
            default:
                hitPoints = 90.0f;
                treeWoodCount = 3;
                break;
        }
        prefabPrefix = XMLHelpers.getStringValue(N, "prefab_prefix", TreeDefinitions.prefabPrefix);
        // The resource path is the prefix concatenated directly with the name, so the prefix needs
        // its own trailing separator, as in the default "TDLTrees/".
        prefab = Entity.LoadGameObject(prefabPrefix + prefabName);
        entityName = XMLHelpers.getStringValueOrFail(N, "entity");
    }
}

// Holds all the definitions related to trees

public class TreeDefinitions {
    public static Dictionary<string, TreeDefinition> treeDefs = new Dictionary<string, TreeDefinition>();        // Indexed by name of definition
    public static Dictionary<int, TreeDefinition> treeDefsByPrototypeIndex = new Dictionary<int, TreeDefinition>();        // Indexed by prototype index
    public static float defaultBend;
    public static string prefabPrefix;
	
    public static void LoadDefs(TextAsset tree_defs_file) {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        XMLHelpers.currentFileName = tree_defs_file.name;
        try {
            if (System.IO.File.Exists(FileOperations.getWorldStoragePathPrefix() + @"/" + tree_defs_file.name + ".xml")) {
                doc.Load(FileOperations.getWorldStoragePathPrefix() + @"/" + tree_defs_file.name + ".xml");
            } else {
                doc.LoadXml(tree_defs_file.text);
            }
        }
        catch (XmlException e) {
            PopupDialog.showDeferredBootError("Error parsing tree definitions file " + tree_defs_file.name + " : " + e.Message);
            DebugConsole.LogError("Error parsing tree definitions file " + tree_defs_file.name + " : " + e.Message);
        }
        // The prototype index is the position among tree elements. It must match the order of the
        // terrain tree prototypes, so reordering the file changes which prototype each tree maps
        // to.
        int idx = 0;
        foreach (XmlNode doc_node in doc.ChildNodes) {
            if (doc_node.Name == "trees") {
                defaultBend = XMLHelpers.getFloatValue(doc_node, "defaultBend", 0.1f);
                prefabPrefix = XMLHelpers.getStringValue(doc_node, "prefab_prefix", "TDLTrees/");
                foreach (XmlNode node in doc_node.ChildNodes) {
                    if (node.Name == "tree") {
                        TreeDefinition def = new TreeDefinition(idx, node);
                        treeDefs[def.name] = def;
                        treeDefsByPrototypeIndex[def.prototypeIndex] = def;
                        idx++;
                    }
                }
            }
        }
        // Set up those trees that have no prototype index in the terrain data.
        EntityTable.postProcessTreePrototypeIndicies();
    }

    // Retrieve the prototype index for the tree - it may not exist.
    public static int getTreePrefabPrototypeIndexSafe(Entity en) {
        // Returns 0 both for a null entity and when no definition matches, so a result of 0 cannot
        // be told apart from a real prototype 0.
        if (en == null) {
            return 0;
        }
        // Linear search by entity name. If two definitions share an entity, which one is returned
        // depends on dictionary enumeration order.
        foreach (TreeDefinition def in TreeDefinitions.treeDefs.Values) {
            if (def.entityName == en.entityName) {
                return def.prototypeIndex;
            }
        }
        return 0;
    }

    public static TreeDefinition getTreeDefinition(Entity en) {
        if (en == null) {
            return null;
        }
        foreach (TreeDefinition def in TreeDefinitions.treeDefs.Values) {
            if (def.entityName == en.entityName) {
                return def;
            }
        }
        return null;
    }
}
