/*
 * Turns each entity node of an XML definition file into an Entity and registers it in the static
 * entities map, under the vocabulary id of its name. The constructor reads attributes into flags,
 * a class bitmask, a zombie type, a network compression mode and an optional loot entry. For
 * buildings it then walks the prefab hierarchy to gather dummies and waypoints, links the
 * waypoints and solves their routes. Entities with a loaded prefab also gather bounding boxes from
 * tagged colliders. A missing, empty or duplicate name throws TDLFileDataException before
 * registration, while failures in prefab loading and in the prefab-walking steps are only logged.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class Entity {
    /// <summary>
    /// Sentinel hit point value. It is the default when no hitpoints attribute is given, and
    /// invincible compares hitPoints to it exactly, so an explicit hitpoints of 100000 also counts
    /// as invincible.
    /// </summary>
    public static float HITPOINTS_INVINCIBLE = 100000.0f;

    /// <summary>
    /// Registry keyed by the vocabulary id of entityName. The constructor adds each entity that
    /// gets past its name checks and attribute parsing, and GetEntityByName and findEntityByPrefab
    /// read from it.
    /// </summary>
    public static Dictionary<ushort, Entity> entities = new Dictionary <ushort, Entity>();
    public string entityName;
    public ushort vocabularyId;
    public string prefabName;
    public bool nearFlag;
    public GameObject prefab;
    public int shatterToCount = 1;
    public string shatterToName;
    /// <summary>
    /// -1 means not a terrain tree. The tree attribute sets 0 as a placeholder that
    /// EntityTable.postProcessTreePrototypeIndicies replaces, and isPrototypedTree treats any value
    /// of 0 or more as a tree.
    /// </summary>
    public int terrainTreePrototypeIndex = -1;
    public LootEntry lootEntry;
    public int terrainGrassPrototypeIndex = -1;
    public bool carry;
    public bool drag;
    public bool hammer;
    public bool sledgehammer;
    public bool post;
    public bool nailable;
    public bool isWindowBlind;
    public bool isWindow;
    public bool isDoor;
    public float hitPoints = HITPOINTS_INVINCIBLE;
    public eChopStyle chop;
    /// <summary>
    /// Bitmask of eWorldObjectClass values. The constructor ORs class bits onto this default, and
    /// isBuilding, isTree and the similar properties each test a single bit.
    /// </summary>
    public eWorldObjectClass worldObjectClass = eWorldObjectClass.eWorldObjectClass_WorldObject;
    public eZombieType zedClass = eZombieType.Zed_Medium;
    public List <DummyData> dummys = new List<DummyData>();
    public WaypointSet waypointSet = new WaypointSet();
    public List <BBoxData> bboxes = new List <BBoxData>();
    public Dictionary <string, AnimationChoices> animationMap = new Dictionary <string, AnimationChoices>();
    public bool isBlockOwned;
    public eNetCompressionFlags netCompressionFlags = eNetCompressionFlags.eNetCompressionFlags_FullWP_FullRot;

    public Entity(XmlNode N) {
        if(N.Attributes.GetNamedItem("name") == null) {
            DebugConsole.LogError("No name field in entity file");
            throw new TDLFileDataException("No name field in entity file");
        }

        entityName = N.Attributes.GetNamedItem("name").Value;
        if(entityName == "") {
            DebugConsole.LogError("Empty name field in entity file");
            throw new TDLFileDataException("Empty name field in entity file");
        }
        // The id comes from findOrAddWord before the duplicate check, so the name enters the
        // vocabulary even when the entity is then rejected as a duplicate.
        vocabularyId = Vocabulary.findOrAddWord(entityName);
        if(entities.ContainsKey(vocabularyId)) {
            throw new TDLFileDataException("Duplicate entity name in the entity file: " + entityName);
        }

        // A prefab_prefix attribute on the node replaces the table-wide prefix as given, with no
        // slash appended; with prefix 3dModels/ and prefab="house" the resource path is
        // "3dModels/house".
        string prefabPrefix = XMLHelpers.getStringValue(N, "prefab_prefix", EntityTable.prefabPrefix);
        if(N.Attributes.GetNamedItem("prefab") != null) {
            prefabName = prefabPrefix + N.Attributes.GetNamedItem("prefab").Value;

            try {
                // LoadGameObject logs and returns null for an unknown path rather than throwing,
                // so prefab may stay null; the cache builders below return early in that case.
                prefab = Entity.LoadGameObject(prefabName);
            } catch {
                DebugConsole.LogError("Error loading prefab " + prefabName);
            }
        }

        string worldObjectClassString = XMLHelpers.getStringValue(N, "class", "static");

        // An unrecognised class leaves the default WorldObject bit. "static" reassigns that
        // default, and every other name ORs its bits onto it, so "tree" yields WorldObject | Tree
        // | Hittable, making both isTree and isHittable true.
        if(worldObjectClassString == "moveable") {
            worldObjectClass |= eWorldObjectClass.eWorldObjectClass_Moveable;
        } else if(worldObjectClassString == "static") {
            worldObjectClass = eWorldObjectClass.eWorldObjectClass_WorldObject;
        } else if(worldObjectClassString == "hittable") {
            worldObjectClass |= eWorldObjectClass.eWorldObjectClass_Hittable;
        } else if(worldObjectClassString == "tree") {
            worldObjectClass |= eWorldObjectClass.eWorldObjectClass_Tree | eWorldObjectClass.eWorldObjectClass_Hittable;
        } else if(worldObjectClassString == "player") {
            worldObjectClass |= eWorldObjectClass.eWorldObjectClass_Player | eWorldObjectClass.eWorldObjectClass_Persona | eWorldObjectClass.eWorldObjectClass_Moveable | eWorldObjectClass.eWorldObjectClass_Hittable;
        } else if(worldObjectClassString == "zombie") {
            worldObjectClass |= eWorldObjectClass.eWorldObjectClass_Zombie | eWorldObjectClass.eWorldObjectClass_Persona | eWorldObjectClass.eWorldObjectClass_Moveable | eWorldObjectClass.eWorldObjectClass_Hittable;
        } else if(worldObjectClassString == "gun") {
            worldObjectClass |= eWorldObjectClass.eWorldObjectClass_Gun | eWorldObjectClass.eWorldObjectClass_Moveable | eWorldObjectClass.eWorldObjectClass_Hittable;
        } else if(worldObjectClassString == "building") {
            worldObjectClass |= eWorldObjectClass.eWorldObjectClass_Building;
        } else if(worldObjectClassString == "road") {
            worldObjectClass |= eWorldObjectClass.eWorldObjectClass_Road;
        } else {
            DebugConsole.LogError("Invalid class tag on entity: " + worldObjectClassString);
        }

        isBlockOwned = XMLHelpers.hasTrueFlag(N, "blockowned");
        carry = XMLHelpers.getBoolFlag(N, "carry", lootEntry != null);
        drag = XMLHelpers.hasTrueFlag(N, "drag");

        isWindowBlind = XMLHelpers.hasTrueFlag(N, "windowblind"); 
        isWindow = XMLHelpers.hasTrueFlag(N, "window"); 
        isDoor = XMLHelpers.hasTrueFlag(N, "door"); 

        zedClass = eZombieType.Zed_Medium;
        // Only "slow" and "fast" change the zombie type; any other value, including an unknown
        // one, silently keeps Zed_Medium.
        string zedClassString = XMLHelpers.getStringValue(N, "zedclass", "medium");
        if(zedClassString == "slow") {
            zedClass = eZombieType.Zed_Slow;
        } else if(zedClassString == "fast") {
            zedClass = eZombieType.Zed_Fast;
        }

        nearFlag = XMLHelpers.hasTrueFlag(N, "near");
        hammer = XMLHelpers.hasTrueFlag(N, "hammer");
        sledgehammer = XMLHelpers.hasTrueFlag(N, "sledgehammer");
        post = XMLHelpers.hasTrueFlag(N, "post");
        nailable = XMLHelpers.hasTrueFlag(N, "nailable");

        // The integer is cast straight to eChopStyle, so a value outside the enum is kept as is;
        // an absent attribute gives 0.
        chop = (eChopStyle) XMLHelpers.getIntValue(N, "chop", 0);
        hitPoints = XMLHelpers.getFloatValue(N, "hitpoints", Entity.HITPOINTS_INVINCIBLE);
        shatterToName = XMLHelpers.getStringValue(N, "shatterto", null);
        shatterToCount = XMLHelpers.getIntValue(N, "shattertocount", 1);

        // An unrecognised mode falls back to FullWP_FullRot and is reported through Debug.Log
        // rather than as an error.
        string netCompressionString = XMLHelpers.getStringValue(N, "netcompression", "FullWP_FullRot");
        if( netCompressionString == "FullWP_FullRot") {
            netCompressionFlags = eNetCompressionFlags.eNetCompressionFlags_FullWP_FullRot;
        } else if(netCompressionString == "FullWP_PlanarCoarseRot") {
            netCompressionFlags = eNetCompressionFlags.eNetCompressionFlags_FullWP_PlanarCoarseRot;
        } else if(netCompressionString == "FullWP_PlanarRot") {
            netCompressionFlags = eNetCompressionFlags.eNetCompressionFlags_FullWP_PlanarRot;
        } else if(netCompressionString == "GroundBased_NoRot") {
            netCompressionFlags = eNetCompressionFlags.eNetCompressionFlags_GroundBased_NoRot;
        } else if(netCompressionString == "GroundBased_PlanarCoarseRot") {
            netCompressionFlags = eNetCompressionFlags.eNetCompressionFlags_GroundBased_PlanarCoarseRot;
        } else if(netCompressionString == "GroundBased_PlanarRot") {
            netCompressionFlags = eNetCompressionFlags.eNetCompressionFlags_GroundBased_PlanarRot;
        } else {
            netCompressionFlags = eNetCompressionFlags.eNetCompressionFlags_FullWP_FullRot;
            Debug.Log("Invalid net compression flags " + netCompressionString + " entity " + entityName);
        }

        if(XMLHelpers.hasTrueFlag(N, "tree")) {
            /* 
             * When included, then the terrain tree prototype is set to 0. The post process phase will then look it up.
             */
            terrainTreePrototypeIndex = 0;
        }

        terrainGrassPrototypeIndex = XMLHelpers.getIntValue(N, "grass", -1);

        // Only "choices" nodes directly inside a direct "animations" child are read; when two
        // share an animationKey, the later one replaces the earlier in animationMap.
        foreach(XmlNode child in N.ChildNodes) {
            if(child.Name == "animations") {
                foreach(XmlNode grandChild in child.ChildNodes) {
                    if(grandChild.Name == "choices") {
                        AnimationChoices choices = new AnimationChoices(grandChild);
                        animationMap[choices.animationKey] = choices;
                    }
                }
            }
        }

        // Loot is looked up by entity name, so canGoInInventory and canBeCarried depend on
        // LootTable.loots being filled before this constructor runs.
        if(LootTable.loots.ContainsKey(entityName)) {
            lootEntry = LootTable.loots[entityName];
        }

        // The entity is registered before the building steps, so it stays in the map even if any
        // of them fails.
        entities[vocabularyId] = this;

        // Each building step has its own try, so a failure in one is logged and the next still
        // runs. The waypoint cache is walked twice: the first pass adds waypoints, and the second
        // only shows or hides them.
        if(this.isBuilding) {
            try {
                setupDummyCache();
            } catch {
                DebugConsole.LogError("Failed to setup building dummy cache: " + entityName);
            }
            try {
                setupWaypointCache(false);
            } catch {
                DebugConsole.LogError("Failed to setup building waypoint cache 1: " + entityName);
            }
            try {
                setupWaypointCache(true);
            } catch {
                DebugConsole.LogError("Failed to setup building waypoint cache 2: " + entityName);
            }
            try {
                // autoGenerateLinks runs while an instance of the prefab sits at the world origin
                // with no rotation, and the instance is destroyed right after.
                GameObject postObjInstance = Object.Instantiate(prefab) as GameObject;
                postObjInstance.transform.position = Vector3.zero;
                postObjInstance.transform.rotation = Quaternion.identity;
                waypointSet.autoGenerateLinks(this);
                Object.DestroyImmediate(postObjInstance);
            } catch {
                DebugConsole.LogError("Failed to auto generate building waypoint links: " + entityName);
            }
            // A false result from solveAllRoutes is only logged; the entity keeps its waypoint set
            // as it is.
            if(!waypointSet.solveAllRoutes()) {
                DebugConsole.LogError("Could not solve waypoints for entity " + entityName);
            } 

            if(ContentGen.debugDumpWaypointInfo) {
                waypointSet.debugDump(entityName);
            }
        }

        // Bounding boxes are gathered for every entity, building or not, as long as a prefab
        // loaded.
        try {
            setupBBoxCache();
        } catch {
            DebugConsole.LogError("Failed to setup building bbox: " + entityName);
        }
    }

    /// <summary>
    /// Linear scan over the registry that returns the first entity the dictionary enumerates whose
    /// full prefabName, prefix included, equals the argument; it returns null if none match.
    /// </summary>
    public static Entity findEntityByPrefab(string prefabName) {
        foreach(Entity e in entities.Values) {
            if(e.prefabName == prefabName) {
                return e;
            }
        }
        return null;
    }
    public override string ToString() {
        return "Ent:" + entityName;
    }

    /// <summary>
    /// Because of the as cast, a path that loads something other than a GameObject also yields null
    /// and the same log line.
    /// </summary>
    public static GameObject LoadGameObject(string prefabName) {
        DebugConsole.LogToFile("LoadGameObject: " + prefabName);
        GameObject prefab = Resources.Load(prefabName) as GameObject;
        if(!prefab) {
            DebugConsole.LogError("Unknown prefab " + prefabName);
        } 
        return prefab;
    }

    /// <summary>
    /// True for the placeholder 0 as well, so it already holds before the tree prototype lookup
    /// runs.
    /// </summary>
    public bool isPrototypedTree { get {
            return terrainTreePrototypeIndex >= 0;
        } }

    public bool isBuilding { get {
            return (worldObjectClass & eWorldObjectClass.eWorldObjectClass_Building) != 0;
        } }

    public bool isTree { get {
            return (worldObjectClass & eWorldObjectClass.eWorldObjectClass_Tree) != 0;
        } }

    public bool isRoad { get {
            return (worldObjectClass & eWorldObjectClass.eWorldObjectClass_Road) != 0;
        } }

    public bool isHittable { get {
            return (worldObjectClass & eWorldObjectClass.eWorldObjectClass_Hittable) != 0;
        } }

    public bool isMoveable { get {
            return (worldObjectClass & eWorldObjectClass.eWorldObjectClass_Moveable) != 0;
        } }

    public bool isPersona { get {
            return (worldObjectClass & eWorldObjectClass.eWorldObjectClass_Persona) != 0;
        } }

    public bool isZombie { get {
            return (worldObjectClass & eWorldObjectClass.eWorldObjectClass_Zombie) != 0;
        } }

    public bool isPlayer { get {
            return (worldObjectClass & eWorldObjectClass.eWorldObjectClass_Player) != 0;
        } }

    public bool isGun { get {
            return (worldObjectClass & eWorldObjectClass.eWorldObjectClass_Gun) != 0;
        } }

    /// <summary>
    /// The Dictionary indexer throws KeyNotFoundException when the id has no registered entity;
    /// this method never returns null.
    /// </summary>
    public static Entity GetEntityByName(string n) {
        ushort id = Vocabulary.findWord(n);
        return entities[id];
    }

    public bool canGoInInventory { get {
            return lootEntry != null;
        } }

    /// <summary>
    /// Loot makes an entity carriable regardless of the carry flag. reactsToShooting then holds for
    /// anything carriable or draggable, so an entity with a loot entry and no drag flag still
    /// reacts.
    /// </summary>
    public bool canBeCarried { get {
            return carry || canGoInInventory;
        } }

    public bool canBeDragged { get {
            return drag;
        } }

    public bool reactsToShooting { get {
            return canBeCarried || canBeDragged;
        } }

    public bool invincible { get {
            return hitPoints == HITPOINTS_INVINCIBLE;
        } }

    /// <summary>
    /// With phaseLink false, each waypoint-tagged object's position is added under its UniqueId
    /// when doWaypoints is set. With phaseLink true nothing is added, and those objects are only
    /// set active or inactive from showWaypoints. Objects from depth 1 to depth 7 under the prefab
    /// root are visited, because depthMax goes 5, 4 … 0 and the call at 0 still scans its children
    /// without descending further.
    /// </summary>
    public void setupWaypointCache(bool phaseLink) {
        if(!prefab) {
            return;
        }
        waypointSet.entityName = entityName;
        foreach(Transform child in prefab.transform) {
            bool isWP = child.gameObject.CompareTag("ZombieWaypoint");

            if(isWP && ContentGen.doWaypoints) {
                // A waypoint-tagged object without ZombieWaypointScript leaves wps null, and
                // reading UniqueId then throws; that ends the pass, and the constructor catches
                // and logs it.
                ZombieWaypointScript wps = child.gameObject.GetComponent<ZombieWaypointScript>();

                if(!phaseLink) {
                    waypointSet.addWaypoint(wps.UniqueId, child.gameObject.transform.position);
                }
            }

            _setupWaypointCache(child, 5, phaseLink);

            if(isWP && phaseLink) {
                if(ContentGen.showWaypoints) {
                    child.gameObject.SetActive(true);
                } else {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Scans the children of trans, recursing while depthMax is above 0; an object's active state
    /// is set only after its own descendants have been handled.
    /// </summary>
    private void _setupWaypointCache(Transform trans, int depthMax, bool phaseLink) {
        foreach(Transform child in trans) {
            bool isWP = child.gameObject.CompareTag("ZombieWaypoint");

            if(isWP && ContentGen.doWaypoints) {
                ZombieWaypointScript wps = child.gameObject.GetComponent<ZombieWaypointScript>();

                if(!phaseLink) {
                    waypointSet.addWaypoint(wps.UniqueId, child.gameObject.transform.position);
                }
            }

            if(depthMax > 0) {
                _setupWaypointCache(child, depthMax-1, phaseLink);
            }

            if(isWP && phaseLink) {
                if(ContentGen.showWaypoints) {
                    child.gameObject.SetActive(true);
                } else {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Collects a DummyData for each Dummy-tagged object in the same depth-limited walk as the
    /// waypoint cache, parents before their descendants. Visibility is set from showDummys even
    /// when doDummys is off, so dummies are shown or hidden whether or not they are collected.
    /// </summary>
    private void setupDummyCache() {
        if(!prefab) {
            return;
        }
        foreach(Transform child in prefab.transform) {
            bool isDummy = child.gameObject.CompareTag("Dummy");

            if(isDummy && ContentGen.doDummys) {
                DummyPrefabScript dps = child.gameObject.GetComponent<DummyPrefabScript>();

                DummyData data = new DummyData(child, dps.category);
                dummys.Add(data);
            }

            _setupDummyCache(child, 5);

            if(isDummy) {
                if(ContentGen.showDummys) {
                    child.gameObject.SetActive(true);
                } else {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Recursive half of setupDummyCache, with the same depth rule as _setupWaypointCache.
    /// </summary>
    private void _setupDummyCache(Transform trans, int depthMax) {
        foreach(Transform child in trans) {
            bool isDummy = child.gameObject.CompareTag("Dummy");

            if(isDummy && ContentGen.doDummys) {
                DummyPrefabScript dps = child.gameObject.GetComponent<DummyPrefabScript>();

                DummyData data = new DummyData(child, dps.category);
                dummys.Add(data);
            }

            if(depthMax > 0) {
                _setupDummyCache(child, depthMax-1);
            }

            if(isDummy) {
                if(ContentGen.showDummys) {
                    child.gameObject.SetActive(true);
                } else {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }


    /// <summary>
    /// Walks the prefab to the same depth as the other caches and adds one BBoxData per bbox-tagged
    /// collider when doBBox is set; unlike dummies and waypoints, bbox objects keep their active
    /// state.
    /// </summary>
    private void setupBBoxCache() {
        if(!prefab) {
            return;
        }

        foreach(Transform child in prefab.transform) {
            bool isBbox = child.gameObject.CompareTag("bbox");

            if(isBbox && ContentGen.doBBox) {
                // A bbox-tagged object with no collider passes null, which setupBBoxData ignores.
                setupBBoxData(child.gameObject.collider);
            } 
            _setupBBoxCache(child,5);
        }
    }

    private void _setupBBoxCache(Transform trans, int depthMax) {
        foreach(Transform child in trans) {
            bool isBbox = child.gameObject.CompareTag("bbox");

            if(isBbox && ContentGen.doBBox) {
                setupBBoxData(child.gameObject.collider);
            }

            if(depthMax > 0) {
                _setupBBoxCache(child, depthMax-1);
            }
        }
    }

    /// <summary>
    /// Only a MeshCollider or a BoxCollider adds a box; any other collider type, or null, adds
    /// nothing.
    /// </summary>
    private void setupBBoxData(Collider col) {
        if(col != null) {
            if(col is MeshCollider) {
                MeshCollider mc = col as MeshCollider;

                // Both kinds are kept in the collider's own space, as the building's frame turns
                // them: a collider's world bounds are empty on a prefab that is not in the scene.
                BBoxData data = new BBoxData(mc.sharedMesh.bounds);

                bboxes.Add(data);
            } else if(col is BoxCollider) {
                BoxCollider bc = col as BoxCollider;

                // The center and size give the box directly; for example, center (0,1,0) with size
                // (2,2,2) spans y from 0 to 2.
                BBoxData data = new BBoxData(new Bounds(bc.center, bc.size));
                bboxes.Add(data);
            }
        }
    }

    /// <summary>
    /// Runs only when showWaypointLinks is set. One link-set instance is placed at the building's
    /// position and rotation, and each drawn link becomes a LineRenderer child between two waypoint
    /// positions, both raised by offsetToTopOfWaypointPost.
    /// </summary>
    public void setupWaypointLinksIf(Transform buildingXform) { // Show waypoints for debugging
        if(!ContentGen.showWaypointLinks) {
            return;
        }

        GameObject wplinkPropSet = Resources.Load("3dModels/waypoint_link_set_prefab") as GameObject;
    
        GameObject wplinkPropSetInstance = Object.Instantiate(wplinkPropSet) as GameObject;
        wplinkPropSetInstance.transform.position = buildingXform.position;
        wplinkPropSetInstance.transform.rotation = buildingXform.rotation;


        Vector3 yOffset = new Vector3(0.0f, WaypointSet.offsetToTopOfWaypointPost, 0.0f);

        foreach (WaypointData wpData in waypointSet.waypoints.Values) {
            foreach(WaypointLink wpl in wpData.links) {
                // Drawing only links whose target uid is greater than the source's draws a two-way
                // pair once, so waypoints 3 and 7 linked both ways give a single line, from 3 to
                // 7.
                if(wpl.toUid > wpData.uniqueId) {
                    GameObject wplinkProp = Resources.Load("3dModels/waypoint_link_prefab") as GameObject;
                    GameObject wplinkPropInstance = Object.Instantiate(wplinkProp) as GameObject;
                    wplinkPropInstance.transform.parent = wplinkPropSetInstance.transform;
                    wplinkPropInstance.transform.localPosition = Vector3.zero;
                    wplinkPropInstance.transform.localRotation = Quaternion.identity;
                    LineRenderer plr = wplinkPropInstance.GetComponent<LineRenderer>();
                    plr.SetPosition(0, wpData.position + yOffset);
                    plr.SetPosition(1, waypointSet.waypoints[wpl.toUid].position + yOffset);
                }
            }
        }
    }
}
