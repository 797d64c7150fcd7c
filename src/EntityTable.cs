/*
 * Loads entity definitions at startup. Awake records the asset name for XMLHelpers and parses the
 * asset's text, and each entity node under a top-level entities element becomes a registered
 * Entity. A node that throws is logged with its attributes and skipped, and tree prototype
 * placeholders are resolved once all nodes are read.
 */
using UnityEngine;
using System.Xml;

public class EntityTable : MonoBehaviour {
    /// <summary>
    /// Default resource folder for prefabs. A prefab_prefix on the entities element replaces it and
    /// gains a trailing slash if missing, so "Models" becomes "Models/".
    /// </summary>
    public static string prefabPrefix = "3dModels/";
    public TextAsset entityFile;

    public void Awake() {
        XMLHelpers.currentFileName = entityFile.name;
        loadFromString(entityFile.text);
    }

    public void loadFromString(string s)
    {
        XmlDocument xmlDoc=new XmlDocument();
        try {
            // A parse failure is reported, and loading continues with the empty document, so no
            // entities are created but the post-process still runs.
            xmlDoc.LoadXml(s);
        } catch(XmlException e) {
            PopupDialog.showDeferredBootError("Error parsing entity.xml: " + e.Message + " line=" + e.LineNumber);
            DebugConsole.LogError("Error parsing entity.xml: " + e.Message + " line=" + e.LineNumber);
        }

        Vocabulary.findOrAddWord("TDLPlayerControllerGameObject");

        foreach(XmlNode child in xmlDoc.ChildNodes) {
            if(child.Name == "entities") {
                if(child.Attributes.GetNamedItem("prefab_prefix") != null) {
                    prefabPrefix = child.Attributes.GetNamedItem("prefab_prefix").Value;
                    if(!prefabPrefix.EndsWith("/")) {
                        prefabPrefix = prefabPrefix + "/";
                    }
                }

                foreach(XmlNode node in child.ChildNodes) {
                    if(node.Name == "entity") {
                        try {
                            new Entity(node);
                        } catch {
                            DebugConsole.LogError("Exception loading an entity definition. (ignored)");
                            if(node == null) {
                                DebugConsole.LogError("  N is null");
                            }
                            foreach(XmlAttribute a in node.Attributes) {
                                DebugConsole.LogError("  attr " + a.Name + " = " + a.Value);
                            }
                        }
                    }
                }
            }
        }
        postProcessTreePrototypeIndicies();
    }

    public static void postProcessTreePrototypeIndicies() {
        foreach(Entity e in Entity.entities.Values) {
            if(e.terrainTreePrototypeIndex == 0) {
                e.terrainTreePrototypeIndex = TreeDefinitions.getTreePrefabPrototypeIndexSafe(e);
            }
        }
    }
}
