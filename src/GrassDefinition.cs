using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A grass definition.  Populated at runtime from the grasstypes.xml TextAsset.
/// </summary>
public class GrassDefinition
{
    /// <summary>
    /// Assigned in file order by the loader, counting only grass elements.
    /// </summary>
    public int idx;	// The index of this definition.  Matches the array index in DetailPrototypes.
	public string name;	// The name of this grass definition.
    public DetailRenderMode renderMode;	// How the detail is to be rendered.
	public string resourceName;	// The resource name of the prefab or texture for this grass definition.
	public float minHeight;	//height of grass
	public float maxHeight;	// modifier for preset prototype
    public float minWidth;  // width of grass
	public float maxWidth;	// modifier for preset prototype
    public float noise;	// The noise value used to randomize sprite scale
	public float bend;	// How much the grass should bend in the wind
    public enum eBendMode
    {
        eBendMode_FromPrefab,       // Use the bend factor in the prefab.
        eBendMode_ByHeight,         // Bend factor is set by the height of the mesh.  Only applies to grass render types.
    }
    public eBendMode bendMode;            // The mode of the bend factor.

    // TDL parameters
    public Color dry;   // Dry grass color applied to prefabs.  Only applies to grass render modes.
    public Color healthy;   // Healthy grass color applied to prefabs.  Only applies to grass render modes.
    // TDL variables
    public GameObject grassClone;   // If this is a grass type, then this is the cloned core of the game object grass.  Used for foliage refresh.

    /// <summary>
    /// Throws TDLFileDataException when name or resource is missing or empty, or when the resource
    /// type does not match the render mode. For the grass render mode it also instantiates a clone
    /// of the prefab as a side effect.
    /// </summary>
    public GrassDefinition(int idx, XmlNode N)
    {
        this.idx = idx;
        if (N.Attributes.GetNamedItem("name") == null) {
            DebugConsole.LogError("No name field in grass definition file");
            throw new TDLFileDataException("No name field in grass definition file");
        }
        this.name = N.Attributes.GetNamedItem("name").Value;		// Grab the name of the grass definition.
		if (this.name == null || this.name.Length == 0) {
			DebugConsole.LogError("Empty name field in entity file");
			throw new TDLFileDataException("Empty name field in entity file");
		}
        if (N.Attributes.GetNamedItem("resource") == null) {
            DebugConsole.LogError("No resource field in grass definition file");
            throw new TDLFileDataException("No resource field in grass definition file");
        }
        this.resourceName = N.Attributes.GetNamedItem("resource").Value;		// Grab the name of the resource.
        if (this.resourceName == null || resourceName.Length == 0)
        {
            DebugConsole.LogError("Empty resource field in entity file");
            throw new TDLFileDataException("resource name field in entity file");
        }

        // Grab the optional values.
        this.minHeight = XMLHelpers.getFloatValue(N, "minheight", 1f);
        this.maxHeight = XMLHelpers.getFloatValue(N, "maxheight", 1f);
        this.minWidth = XMLHelpers.getFloatValue(N, "minwidth", 1f);
        this.maxWidth = XMLHelpers.getFloatValue(N, "maxwidth", 1f);
        this.noise = XMLHelpers.getFloatValue( N, "noise", 0.1f);
        this.bend = XMLHelpers.getFloatValue(N, "bend", 0.1f);
        // Any bendmode value other than exactly "fromprefab", including a misspelling, selects
        // bend by height.
        string bendMode = XMLHelpers.getStringValue(N, "bendmode", "fromprefab");
        if (bendMode == "fromprefab") {
            this.bendMode = eBendMode.eBendMode_FromPrefab;
        } else {
            this.bendMode = eBendMode.eBendMode_ByHeight;
        }
        // Any render value other than "grass" or "vertex" falls through to billboard, which
        // requires a Texture2D resource.
        string renderMode = XMLHelpers.getStringValue(N, "render", "billboard");
        if (renderMode == "grass") {
            // The resource is a regular game object.
            if (!(Resources.Load(resourceName) is GameObject)) {
                DebugConsole.LogError("Grass render='grass' not a prefab: " + resourceName);
                throw new TDLFileDataException("Grass render='grass' not a prefab: " + resourceName);
            }
            // The resource was loaded once above just to check its type and is loaded again here
            // for use.
            GameObject grassPrefab = (Resources.Load(resourceName) as GameObject);
            // create the grass clone so we an identify the correct poisition in the detail layer for placing future grass.
            grassClone = GameObject.Instantiate(grassPrefab) as GameObject;
            // if this grass is bending by height, then set the colors on the mesh to match the height.
            if (this.bendMode == eBendMode.eBendMode_ByHeight) {
                // Guard against a zero or negative maxheight so the division below never divides
                // by zero; any non-positive value is treated as a height of 1.
                float h = maxHeight;
                if (h <= 0f)
                    h = 1;
                MeshFilter filter = grassClone.GetComponent<MeshFilter>();
                Color[] colors = new Color[filter.mesh.vertices.Length];
                // Every vertex is white; with maxheight 2 a vertex at y 1 gets alpha 0.5.
                for (int i = 0; i < colors.Length; i++) {
                    colors[i] = Color.white;
                    // Alpha carries the vertex height as a fraction of maxheight, and it is not
                    // clamped, so vertices above maxheight give alpha above 1.
                    colors[i].a = filter.mesh.vertices[i].y / h;
                }
                filter.mesh.colors = colors;
            }
            // assign the render mode.
            this.renderMode = DetailRenderMode.Grass;
        }
        else if (renderMode == "vertex") {
            // The resource is a regular game object - but don't turn it into a grassClone - the system converts it automatically.
            if (!(Resources.Load(resourceName) is GameObject)) {
                DebugConsole.LogError("Grass render='vertex' not a prefab: " + resourceName);
                throw new TDLFileDataException("Grass render='vertex' not a prefab: " + resourceName);
            }
            // assign the render mode
            this.renderMode = DetailRenderMode.VertexLit;
        } else {
            // The resource must be a texture
            if (!(Resources.Load(resourceName) is Texture2D)) {
                DebugConsole.LogError("Grass render='billboard' not a Texture2D: " + resourceName);
                throw new TDLFileDataException("Grass render='billboard' not a Texture2D: " + resourceName);
            }
            // assign the render mode.
            this.renderMode = DetailRenderMode.GrassBillboard;
        }

        // Colours come from child elements named dry and healthy; a missing element leaves that
        // colour at its default of all zeros, while a missing channel attribute defaults to 1.
        foreach (XmlNode N2 in N.ChildNodes) {
            if (N2.Name == "dry") {
                dry.r = XMLHelpers.getFloatValue(N2, "r", 1f);
                dry.g = XMLHelpers.getFloatValue(N2, "g", 1f);
                dry.b = XMLHelpers.getFloatValue(N2, "b", 1f);
                dry.a = XMLHelpers.getFloatValue(N2, "a", 1f);
            } else if (N2.Name == "healthy") {
                healthy.r = XMLHelpers.getFloatValue(N2, "r", 1f);
                healthy.g = XMLHelpers.getFloatValue(N2, "g", 1f);
                healthy.b = XMLHelpers.getFloatValue(N2, "b", 1f);
                healthy.a = XMLHelpers.getFloatValue(N2, "a", 1f);
            }
        }
    }
}

/// <summary>
/// A container for Grass Definitions
/// </summary>
public class GrassDefinitions
{
    // All the grass definitions are available through this static maap.
    public static Dictionary<string, GrassDefinition> grassDefs = new Dictionary<string, GrassDefinition>();

    /// <summary>
    /// Load the grasstypes.xml file
    /// </summary>
    /// <param name="grassDefsFile"></param>
    public static void LoadDefs(TextAsset grassDefsFile)
    {
        XmlDocument doc = new XmlDocument();
        // With no resolver, external entities and DTDs are not fetched while parsing.
        doc.XmlResolver = null;
        XMLHelpers.currentFileName = grassDefsFile.name;
        try {
            // A file with the same name in the world storage folder takes priority over the
            // built-in asset.
            if (System.IO.File.Exists(FileOperations.getWorldStoragePathPrefix() + @"/" + grassDefsFile.name + ".xml")) {
                doc.Load(FileOperations.getWorldStoragePathPrefix() + @"/" + grassDefsFile.name + ".xml");
            } else {
                doc.LoadXml(grassDefsFile.text);
            }
        }
        catch (XmlException e) {
            PopupDialog.showDeferredBootError("Error parsing grass definitions file " + grassDefsFile.name + " : " + e.Message);
            DebugConsole.LogError("Error parsing grass definitions file " + grassDefsFile.name + " : " + e.Message);
        }

        // idx counts only grass elements, so it follows their order in the file. A duplicate name
        // replaces the earlier entry in the dictionary, but the index still advances, leaving a
        // gap.
        int idx = 0;
        foreach (XmlNode doc_node in doc.ChildNodes) {
            if (doc_node.Name == "grasses") {
                foreach (XmlNode Grass in doc_node.ChildNodes) {
                    if (Grass.Name == "grass") {
                        GrassDefinition grass = new GrassDefinition(idx, Grass);
                        grassDefs[grass.name] = grass;
                        ++idx;
                    }
                }
            }
        }
    }
}
