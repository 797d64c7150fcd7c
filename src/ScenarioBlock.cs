using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// One square block of the world at block index (m_x, m_z), BLOCK_SIZE metres on a side, its corner
/// at (m_x, m_z) * BLOCK_SIZE. It holds the block's heights, use grid, terrain trees, world
/// objects (by group and entity name) and queued content generators, and is built step by step by
/// update() through the eScenarioBlockState stages, as far as the players' interest asks for:
/// token interest wants the terrain, far interest the far content, near interest the near
/// content. A block that was saved loads its saved state, terrain and objects instead of
/// generating them again.
/// </summary>
public class ScenarioBlock
{
	// ------------------------------------------------------------------------------------------
	// Sizes
	public static readonly int BLOCK_SIZE = 1024;
	public static readonly double BLOCK_SIZED = 1024.0;
	public static readonly float BLOCK_SIZEF = 1024f;
	public static readonly int HALF_BLOCK_SIZE = 512;
	public static readonly double HALF_BLOCK_SIZED = 512.0;
	public static readonly float HALF_BLOCK_SIZEF = 512f;

	/// <summary>
	/// The height of a spot with no block, and a step large enough to mean "go all the way" to
	/// MathHelpers.altitudeClamp.
	/// </summary>
	public static readonly float DEFAULT_ALTITUDEF = 1000f;

	/// <summary>
	/// Heights: 128 x 128 points per block; 2 bytes each compressed (WorldTerrainChunkNetMsg takes
	/// at most 32768 bytes).
	/// </summary>
	public static readonly float heightMapMetersPerPoint = 8f;
	public static readonly int HEIGHTS_PER_SIDE = 128;
	/// <summary>
	/// Use grid: 256 x 256 cells per block, one bit each compressed (8192 bytes).
	/// </summary>
	public static readonly float useGridMetersPerPoint = 4f;
	public static readonly int USE_GRID_PER_SIDE = 256;

	/// <summary>
	/// Near objects are kept in NEAR_BLOCK_COUNT x NEAR_BLOCK_COUNT sub-squares, instanced by
	/// distance (NearPartList).
	/// </summary>
	public static readonly int NEAR_BLOCK_COUNT = 8;
	public static readonly float NEAR_BLOCK_SIZEF = 128f;
	public static readonly int MAX_ENTITIES_IN_CHUNK = 32;

	/// <summary>
	/// Terrain trees are kept in treeListGridSize x treeListGridSize cells.
	/// </summary>
	public static readonly int treeListGridSize = 16;
	public static readonly float treeListGridCellWidthFloat = 64f;
	/// <summary>
	/// Tree colliders are made in the tree cells this many cells around the local player, and
	/// dropped beyond sqrt(treeColliderInstanceMaxDistanceSquared) metres (200).
	/// </summary>
	public static readonly int treeColliderInstanceMinDistanceInBlocks = 1;
	public static readonly float treeColliderInstanceMaxDistanceSquared = 40000f;

	/// <summary>
	/// The Unity terrain covers TERRAIN_BLOCKS x TERRAIN_BLOCKS blocks centred on the graphics
	/// origin (always a block corner): 513 x 513 heights, one detail point per metersPerDetailPoint.
	/// Terrain heights run from TERRAIN_BASE to TERRAIN_BASE + TERRAIN_HEIGHT.
	/// </summary>
	public static readonly int TERRAIN_BLOCKS = 4;
	public static readonly float TERRAIN_SIZE = 4096f;
	public static readonly int TERRAIN_HEIGHTMAP_RESOLUTION = 513;
	public static readonly float TERRAIN_BASE = -128f;
	public static readonly float TERRAIN_HEIGHT = 1024f;
	public static readonly float metersPerDetailPoint = 4f;
	public static readonly int TERRAIN_DETAIL_RESOLUTION = 1024;

	static readonly int BLOCK_FILE_REVISION = 2;
	static readonly float HEIGHT_QUANTA = 32f;		// compressed heights: 1/32 m steps above TERRAIN_BASE

	// ------------------------------------------------------------------------------------------
	// Block data
	public int m_x;
	public int m_z;
	public ulong seed;
	public TerrainVPoint vp;
	eScenarioBlockState state = eScenarioBlockState.SBST_New;

	public bool needsWrite = false;
	public bool farStaticNeedsWrite = false;
	public bool nearStaticNeedsWrite = false;
	public bool nearDynamicNeedsWrite = false;
	public bool treesNeedFlush = false;
	public bool isInLocalTerrainGrid = false;

	public Queue<ContentGen> farWorkQueue = new Queue<ContentGen>();
	public Queue<ContentGen> nearWorkQueue = new Queue<ContentGen>();

	float[] h;							// heights [z * HEIGHTS_PER_SIDE + x], null until made or received
	public byte[] compressedH;
	bool[] useGrid;						// [z * USE_GRID_PER_SIDE + x], null while all empty
	public byte[] compressedGridUseFlags;

	public List<TreeRec>[,] treeList;	// [x cell, z cell]
	public List<TreeRec> treesWithColliderInstances = new List<TreeRec>();

	public Dictionary<string, WorldObjectList> farStatic = new Dictionary<string, WorldObjectList>();
	public Dictionary<string, WorldObjectList> nearStatic = new Dictionary<string, WorldObjectList>();
	public Dictionary<string, WorldObjectList> nearDynamic = new Dictionary<string, WorldObjectList>();
	public NearPartList[,] nearSmallParts;	// [z, x]

	GameObject node;
	bool diskChecked = false;			// the saved block, if any, has been read
	bool terrainDirty = false;			// heights changed since they last went to the Unity terrain
	bool farAvatarsDirty = false;		// objects that are not near-instanced may lack an avatar
	int workItemsRun = 0;				// work items run on this block (kept in the block file)
	int dummyItemsRun = 0;				// building dummy items run on this block (kept in the block file)

	HashSet<TDLPlayer> tokenInterest = new HashSet<TDLPlayer>();
	HashSet<TDLPlayer> farInterest = new HashSet<TDLPlayer>();
	HashSet<TDLPlayer> nearInterest = new HashSet<TDLPlayer>();
	HashSet<TDLPlayer> terrainSentTo = new HashSet<TDLPlayer>();
	HashSet<TDLPlayer> nearSentTo = new HashSet<TDLPlayer>();

	public ScenarioBlock(int xIdx, int zIdx)
	{
		m_x = xIdx;
		m_z = zIdx;
		seed = TerrainGenerator.hashSeed(Scenario.Singleton.seed, xIdx, zIdx);
		vp = TerrainVPoint.findOrCreate(xIdx, zIdx);
		treeList = newTreeList();
		nearSmallParts = new NearPartList[NEAR_BLOCK_COUNT, NEAR_BLOCK_COUNT];
		for (int z = 0; z < NEAR_BLOCK_COUNT; z++) {
			for (int x = 0; x < NEAR_BLOCK_COUNT; x++) {
				nearSmallParts[z, x] = new NearPartList(this, x, z);
			}
		}
		isInLocalTerrainGrid = computeIsInLocalTerrainGrid();
	}

	static List<TreeRec>[,] newTreeList()
	{
		List<TreeRec>[,] l = new List<TreeRec>[treeListGridSize, treeListGridSize];
		for (int i = 0; i < treeListGridSize; i++) {
			for (int j = 0; j < treeListGridSize; j++) {
				l[i, j] = new List<TreeRec>();
			}
		}
		return l;
	}

	public override string ToString()
	{
		return "[" + m_x + "," + m_z + "] " + state + " " + vp.m_type + " " + vp.m_biome + " objects " + objectCount()
			+ " trees " + treeCount() + " work " + farWorkQueue.Count + "/" + nearWorkQueue.Count;
	}

	public uint XZkey()
	{
		return Scenario.XZWorldIndexToCombinedKey(m_x, m_z);
	}

	// ------------------------------------------------------------------------------------------
	// Geometry

	public WorldPosition getWorldPositionOfCorner()
	{
		return new WorldPosition(Scenario.BlockIndexToWorldDistance(m_x), 0, Scenario.BlockIndexToWorldDistance(m_z));
	}

	public WorldPosition getWorldPositionOfCenter()
	{
		return new WorldPosition(Scenario.BlockIndexToWorldDistance(m_x) + HALF_BLOCK_SIZED, 0, Scenario.BlockIndexToWorldDistance(m_z) + HALF_BLOCK_SIZED);
	}

	/// <summary>
	/// Half open, as Scenario.WorldDistanceToBlockIndex: the low edges are inside, the high ones
	/// belong to the next block.
	/// </summary>
	public bool containsWorldPoint(WorldPosition wp)
	{
		return containsWorldPoint(wp, 0f);
	}

	public bool containsWorldPoint(WorldPosition wp, float extra)
	{
		double x0 = Scenario.BlockIndexToWorldDistance(m_x);
		double z0 = Scenario.BlockIndexToWorldDistance(m_z);
		return wp.x >= x0 - extra && wp.x < x0 + BLOCK_SIZED + extra && wp.z >= z0 - extra && wp.z < z0 + BLOCK_SIZED + extra;
	}

	/// <summary>
	/// The block corner nearest wp, the next graphics origin.
	/// </summary>
	public static WorldPosition findNearestBlockCorner(WorldPosition wp)
	{
		return new WorldPosition(Math.Round(wp.x / BLOCK_SIZED) * BLOCK_SIZED, 0, Math.Round(wp.z / BLOCK_SIZED) * BLOCK_SIZED);
	}

	// ------------------------------------------------------------------------------------------
	// The Unity terrain around the graphics origin

	static int terrainOriginBlockX()
	{
		return (int)Math.Round(WorldPosition.g_ClientWorldCenter.x / BLOCK_SIZED) - TERRAIN_BLOCKS / 2;
	}

	static int terrainOriginBlockZ()
	{
		return (int)Math.Round(WorldPosition.g_ClientWorldCenter.z / BLOCK_SIZED) - TERRAIN_BLOCKS / 2;
	}

	bool computeIsInLocalTerrainGrid()
	{
		int tx = m_x - terrainOriginBlockX();
		int tz = m_z - terrainOriginBlockZ();
		return tx >= 0 && tx < TERRAIN_BLOCKS && tz >= 0 && tz < TERRAIN_BLOCKS;
	}

	/// <summary>
	/// Gives the global terrain the size and resolution the blocks write into and places it under
	/// the current graphics origin.
	/// </summary>
	static TerrainData ensureTerrainConfigured()
	{
		Terrain t = TheDeadLinger.tdl.globalTerrain;
		TerrainData td = t.terrainData;
		if (td.heightmapResolution != TERRAIN_HEIGHTMAP_RESOLUTION) {
			td.heightmapResolution = TERRAIN_HEIGHTMAP_RESOLUTION;
		}
		Vector3 size = new Vector3(TERRAIN_SIZE, TERRAIN_HEIGHT, TERRAIN_SIZE);
		if (td.size != size) {
			td.size = size;
		}
		if (td.detailWidth != TERRAIN_DETAIL_RESOLUTION) {
			td.SetDetailResolution(TERRAIN_DETAIL_RESOLUTION, 16);
		}
		t.transform.position = WorldPosition.worldToClient(Scenario.BlockIndexToWorldDistance(terrainOriginBlockX()), TERRAIN_BASE,
			Scenario.BlockIndexToWorldDistance(terrainOriginBlockZ()));
		return td;
	}

	/// <summary>
	/// After the graphics origin moved: the terrain moves under the new origin and is cleared, and
	/// every block learns whether it is in the terrain now (reoriginBlock then writes it back).
	/// </summary>
	public static void updateTerrainGridIndicies()
	{
		TerrainData td = ensureTerrainConfigured();
		td.SetHeights(0, 0, new float[td.heightmapHeight, td.heightmapWidth]);
		foreach (ScenarioBlock sb in Scenario.Singleton.blocks.Values) {
			sb.isInLocalTerrainGrid = sb.computeIsInLocalTerrainGrid();
		}
	}

	/// <summary>
	/// wp as 0..1 across the global terrain (x, z).
	/// </summary>
	public static Vector2 worldPositionToTerrain(WorldPosition wp)
	{
		return new Vector2((float)((wp.x - Scenario.BlockIndexToWorldDistance(terrainOriginBlockX())) / TERRAIN_SIZE),
			(float)((wp.z - Scenario.BlockIndexToWorldDistance(terrainOriginBlockZ())) / TERRAIN_SIZE));
	}

	public static WorldPosition terrainPositionToWorldPosition(Vector2 terrainPos01)
	{
		return new WorldPosition(Scenario.BlockIndexToWorldDistance(terrainOriginBlockX()) + terrainPos01.x * TERRAIN_SIZE, 0,
			Scenario.BlockIndexToWorldDistance(terrainOriginBlockZ()) + terrainPos01.y * TERRAIN_SIZE);
	}

	/// <summary>
	/// Copies the heights into the global terrain when the block lies in it, one extra row and
	/// column taken from the neighbours so the seams meet. Also refreshes compressedH.
	/// </summary>
	public void altitudesToTerrain()
	{
		if (h == null) {
			return;
		}
		compressH();
		terrainDirty = false;
		terrainSentTo.Clear();		// remote players get the new heights
		if (!isInLocalTerrainGrid) {
			return;
		}
		TerrainData td = ensureTerrainConfigured();
		int n = HEIGHTS_PER_SIDE + 1;
		float[,] a = new float[n, n];
		WorldPosition c = getWorldPositionOfCorner();
		WorldPosition p = new WorldPosition();
		for (int z = 0; z < n; z++) {
			for (int x = 0; x < n; x++) {
				float alt;
				if (x < HEIGHTS_PER_SIDE && z < HEIGHTS_PER_SIDE) {
					alt = h[z * HEIGHTS_PER_SIDE + x];
				} else {
					p.x = c.x + x * heightMapMetersPerPoint + 0.01;
					p.z = c.z + z * heightMapMetersPerPoint + 0.01;
					ScenarioBlock nb = Scenario.Singleton.findScenarioBlock(p);
					alt = (nb != null) ? nb.altitudeAtRaw(p) : proceduralAltitude(p.x, p.z);
				}
				a[z, x] = Mathf.Clamp01((alt - TERRAIN_BASE) / TERRAIN_HEIGHT);
			}
		}
		td.SetHeights((m_x - terrainOriginBlockX()) * HEIGHTS_PER_SIDE, (m_z - terrainOriginBlockZ()) * HEIGHTS_PER_SIDE, a);
	}

	/// <summary>
	/// Adds this block's trees to the global terrain's tree instances (Scenario clears them first
	/// and then calls this on every block in the terrain).
	/// </summary>
	public void treesToTerrain()
	{
		treesNeedFlush = false;
		if (!isInLocalTerrainGrid) {
			return;
		}
		TerrainData td = ensureTerrainConfigured();
		List<TreeInstance> all = new List<TreeInstance>(td.treeInstances);
		float ox = (float)((m_x - terrainOriginBlockX()) * BLOCK_SIZED);
		float oz = (float)((m_z - terrainOriginBlockZ()) * BLOCK_SIZED);
		foreach (List<TreeRec> l in treeList) {
			foreach (TreeRec tr in l) {
				TreeInstance ti = new TreeInstance();
				float alt = altitudeAtRaw(treeRecPosToWorld(tr));
				ti.position = new Vector3((ox + tr.blockPosition.x) / TERRAIN_SIZE, Mathf.Clamp01((alt - TERRAIN_BASE) / TERRAIN_HEIGHT), (oz + tr.blockPosition.y) / TERRAIN_SIZE);
				ti.prototypeIndex = tr.treePrefabIdx;
				ti.widthScale = 1f;
				ti.heightScale = 1f;
				ti.color = Color.white;
				ti.lightmapColor = Color.white;
				all.Add(ti);
			}
		}
		td.treeInstances = all.ToArray();
	}

	/// <summary>
	/// After the graphics origin moved: the block node follows, the heights go back into the
	/// terrain and the trees are flushed again; tree colliders are dropped and made again near the
	/// player.
	/// </summary>
	public void reoriginBlock()
	{
		isInLocalTerrainGrid = computeIsInLocalTerrainGrid();
		if (node != null) {
			node.transform.position = getWorldPositionOfCorner().toClient();
		}
		if (isBlockStateGreaterThanOrEqualTo(eScenarioBlockState.SBST_TerrainVaild)) {
			altitudesToTerrain();
		}
		destroyTreeColliders();
		treesNeedFlush = true;
		Scenario.Singleton.forceTreeFlush = true;
	}

	/// <summary>
	/// The parent of the avatars of this block's objects, at the block corner; it moves when the
	/// graphics origin moves.
	/// </summary>
	public GameObject ensureGameObjectNode()
	{
		if (node == null) {
			node = new GameObject("ScenarioBlock " + m_x + " " + m_z);
			node.transform.position = getWorldPositionOfCorner().toClient();
		}
		return node;
	}

	// ------------------------------------------------------------------------------------------
	// Heights

	static float proceduralAltitude(double x, double z)
	{
		return TerrainGenerator.computeAltitudeByPerlinAndBiomeType((int)Math.Floor(x), (int)Math.Floor(z),
			TerrainVPoint.findOrCreate(Scenario.WorldDistanceToBlockIndex(x), Scenario.WorldDistanceToBlockIndex(z)));
	}

	int heightIndex(WorldPosition wp)
	{
		int x = Mathf.Clamp((int)Math.Floor((wp.x - Scenario.BlockIndexToWorldDistance(m_x)) / heightMapMetersPerPoint), 0, HEIGHTS_PER_SIDE - 1);
		int z = Mathf.Clamp((int)Math.Floor((wp.z - Scenario.BlockIndexToWorldDistance(m_z)) / heightMapMetersPerPoint), 0, HEIGHTS_PER_SIDE - 1);
		return z * HEIGHTS_PER_SIDE + x;
	}

	/// <summary>
	/// The height of the height point at or below-left of wp. Before the block has heights this is
	/// the generator's height (on a client, which must wait for the server's, DEFAULT_ALTITUDEF).
	/// </summary>
	public float altitudeAtRaw(WorldPosition wp)
	{
		if (h == null) {
			return Network.isClient ? DEFAULT_ALTITUDEF : proceduralAltitude(wp.x, wp.z);
		}
		return h[heightIndex(wp)];
	}

	public void setAltitudeAt(WorldPosition wp, float a)
	{
		ensureTerrainAltitudesAreValid();
		int i = heightIndex(wp);
		if (h[i] != a) {
			h[i] = a;
			terrainDirty = true;
			needsWrite = true;
		}
	}

	public string getDebugAltitude(WorldPosition wp)
	{
		return string.Format("{0:0.00} (generated {1:0.00}) used {2} block {3}", altitudeAtRaw(wp), proceduralAltitude(wp.x, wp.z),
			getGridFlag((int)((wp.x - Scenario.BlockIndexToWorldDistance(m_x)) / useGridMetersPerPoint), (int)((wp.z - Scenario.BlockIndexToWorldDistance(m_z)) / useGridMetersPerPoint)),
			state);
	}

	/// <summary>
	/// Makes the rough heights from TerrainGenerator if the block has none yet.
	/// </summary>
	public void ensureTerrainAltitudesAreValid()
	{
		if (h != null) {
			return;
		}
		h = new float[HEIGHTS_PER_SIDE * HEIGHTS_PER_SIDE];
		int x0 = m_x * BLOCK_SIZE;
		int z0 = m_z * BLOCK_SIZE;
		int step = (int)heightMapMetersPerPoint;
		for (int z = 0; z < HEIGHTS_PER_SIDE; z++) {
			for (int x = 0; x < HEIGHTS_PER_SIDE; x++) {
				h[z * HEIGHTS_PER_SIDE + x] = TerrainGenerator.computeAltitudeByPerlinAndBiomeType(x0 + x * step, z0 + z * step, vp);
			}
		}
		terrainDirty = true;
		needsWrite = true;
	}

	/// <summary>
	/// compressedH: each height as a big-endian ushort of 1/32 m above TERRAIN_BASE.
	/// </summary>
	void compressH()
	{
		byte[] c = new byte[h.Length * 2];
		for (int i = 0; i < h.Length; i++) {
			int q = Mathf.Clamp(Mathf.RoundToInt((h[i] - TERRAIN_BASE) * HEIGHT_QUANTA), 0, 65535);
			c[i * 2] = (byte)(q >> 8);
			c[i * 2 + 1] = (byte)q;
		}
		compressedH = c;
	}

	public void createHArrayFromCompressedH()
	{
		if (compressedH == null) {
			return;
		}
		h = new float[compressedH.Length / 2];
		for (int i = 0; i < h.Length; i++) {
			h[i] = ((compressedH[i * 2] << 8) | compressedH[i * 2 + 1]) / HEIGHT_QUANTA + TERRAIN_BASE;
		}
	}

	// ------------------------------------------------------------------------------------------
	// Use grid (cells claimed by roads, lots and the like)

	public bool getGridFlag(int x, int z)
	{
		if (useGrid == null || x < 0 || z < 0 || x >= USE_GRID_PER_SIDE || z >= USE_GRID_PER_SIDE) {
			return false;
		}
		return useGrid[z * USE_GRID_PER_SIDE + x];
	}

	public void setGridFlag(int x, int z, bool b)
	{
		if (x < 0 || z < 0 || x >= USE_GRID_PER_SIDE || z >= USE_GRID_PER_SIDE) {
			return;
		}
		if (useGrid == null) {
			if (!b) {
				return;
			}
			useGrid = new bool[USE_GRID_PER_SIDE * USE_GRID_PER_SIDE];
		}
		if (useGrid[z * USE_GRID_PER_SIDE + x] != b) {
			useGrid[z * USE_GRID_PER_SIDE + x] = b;
			needsWrite = true;
		}
	}

	/// <summary>
	/// compressedGridUseFlags: one bit per cell, row after row; empty when no cell is used.
	/// </summary>
	public void compressGridUseFlags()
	{
		if (useGrid == null) {
			compressedGridUseFlags = new byte[0];
			return;
		}
		byte[] c = new byte[useGrid.Length / 8];
		for (int i = 0; i < useGrid.Length; i++) {
			if (useGrid[i]) {
				c[i >> 3] |= (byte)(1 << (i & 7));
			}
		}
		compressedGridUseFlags = c;
	}

	public void decompressGridUseFlags()
	{
		if (compressedGridUseFlags == null || compressedGridUseFlags.Length == 0) {
			useGrid = null;
			return;
		}
		useGrid = new bool[USE_GRID_PER_SIDE * USE_GRID_PER_SIDE];
		for (int i = 0; i < useGrid.Length && (i >> 3) < compressedGridUseFlags.Length; i++) {
			useGrid[i] = (compressedGridUseFlags[i >> 3] & (1 << (i & 7))) != 0;
		}
	}

	// ------------------------------------------------------------------------------------------
	// Grass

	/// <summary>
	/// Grass density (0..15) of detail prototype detailPrototypeIdx at wp: the count the biome of
	/// the Voronoi cell at wp gives that grass (ContentGenConfig.bdefs); none on used cells.
	/// </summary>
	public float getDetailValue(WorldPosition wp, int detailPrototypeIdx)
	{
		Vector3 d = wp.DiffLocal(getWorldPositionOfCorner());
		if (getGridFlag((int)(d.x / useGridMetersPerPoint), (int)(d.z / useGridMetersPerPoint))) {
			return 0;
		}
		BiomeDefinition bd;
		if (!ContentGenConfig.bdefs.TryGetValue(vp.getBiomeOfWorldPoint(wp), out bd)) {
			return 0;
		}
		foreach (ZoneBiomeDetail zd in bd.details) {
			GrassDefinition gd;
			if (GrassDefinitions.grassDefs.TryGetValue(zd.name, out gd) && gd.idx == detailPrototypeIdx) {
				return zd.count;
			}
		}
		return 0;
	}

	// ------------------------------------------------------------------------------------------
	// Terrain trees

	public List<TreeRec> getTreeGridList(WorldPosition wp)
	{
		Vector3 d = wp.DiffLocal(getWorldPositionOfCorner());
		int x = Mathf.Clamp((int)Math.Floor(d.x / treeListGridCellWidthFloat), 0, treeListGridSize - 1);
		int z = Mathf.Clamp((int)Math.Floor(d.z / treeListGridCellWidthFloat), 0, treeListGridSize - 1);
		return treeList[x, z];
	}

	public WorldPosition treeRecPosToWorld(TreeRec tr)
	{
		WorldPosition c = getWorldPositionOfCorner();
		return new WorldPosition(c.x + tr.blockPosition.x, 0, c.z + tr.blockPosition.y);
	}

	int treeCount()
	{
		int n = 0;
		foreach (List<TreeRec> l in treeList) {
			n += l.Count;
		}
		return n;
	}

	void destroyTreeColliders()
	{
		foreach (TreeRec tr in treesWithColliderInstances) {
			if (tr.colliderInstance != null) {
				GameObject.Destroy(tr.colliderInstance);
				tr.colliderInstance = null;
			}
		}
		treesWithColliderInstances.Clear();
	}

	/// <summary>
	/// Empties the tree grid (before a WorldTerrainChunkNetMsg refills it).
	/// </summary>
	public void clearTreeListIf()
	{
		destroyTreeColliders();
		foreach (List<TreeRec> l in treeList) {
			l.Clear();
		}
		treesNeedFlush = true;
	}

	/// <summary>
	/// The tree is gone: out of the grid and its collider, flushed from the terrain at once, and
	/// the tree falls (its wood is dropped).
	/// </summary>
	public void CutDownTreeRec(TreeRec tr)
	{
		getTreeGridList(treeRecPosToWorld(tr)).Remove(tr);
		if (tr.colliderInstance != null) {
			GameObject.Destroy(tr.colliderInstance);
			tr.colliderInstance = null;
		}
		treesWithColliderInstances.Remove(tr);
		treesNeedFlush = true;
		needsWrite = true;
		Scenario.Singleton.forceTreeFlush = true;

		TreeDefinition td;
		if (TreeDefinitions.treeDefsByPrototypeIndex.TryGetValue(tr.treePrefabIdx, out td)) {
			WorldPosition wp = treeRecPosToWorld(tr);
			wp.setAltitude(0);
			placeTreeFallingDown(td.entityName, wp);
		}
	}

	/// <summary>
	/// A felled tree (terrain tree or tree object) leaves its wood on the ground: one board per
	/// wood count of its tree definition, piled at wp. Only the server or a solo game makes them.
	/// </summary>
	public void placeTreeFallingDown(string entityName, WorldPosition wp)
	{
		if (Network.isClient) {
			return;
		}
		TreeDefinition td = TreeDefinitions.getTreeDefinition(Entity.GetEntityByName(entityName));
		int boards = (td != null) ? td.treeWoodCount : 3;
		for (int i = 0; i < boards; i++) {
			ContentGen.randomWoodBoard(LocalPlayerManager.p.tdlPlayer, wp, 3, i);
		}
	}

	// ------------------------------------------------------------------------------------------
	// World objects

	Dictionary<string, WorldObjectList> groupLists(eWorldObjectGroup grp)
	{
		if (grp == eWorldObjectGroup.eWorldObjectGroup_NearStatic) {
			return nearStatic;
		} else if (grp == eWorldObjectGroup.eWorldObjectGroup_NearDynamic) {
			return nearDynamic;
		}
		return farStatic;
	}

	IEnumerable<Dictionary<string, WorldObjectList>> allGroups()
	{
		yield return farStatic;
		yield return nearStatic;
		yield return nearDynamic;
	}

	WorldObjectList getOrCreateList(eWorldObjectGroup grp, string entityName)
	{
		Dictionary<string, WorldObjectList> d = groupLists(grp);
		WorldObjectList l;
		if (!d.TryGetValue(entityName, out l)) {
			l = new WorldObjectList(this, entityName, grp);
			d[entityName] = l;
			needsWrite = true;
		}
		return l;
	}

	int objectCount()
	{
		int n = 0;
		foreach (Dictionary<string, WorldObjectList> d in allGroups()) {
			foreach (WorldObjectList l in d.Values) {
				n += l.Count;
			}
		}
		return n;
	}

	/// <summary>
	/// The object moves into this block: out of its old block, into the list of its group and
	/// entity name, and (for near-instanced entities) into the sub-square at its position.
	/// </summary>
	public void addWorldObject(WorldObject wo)
	{
		if (wo.ownerBlock != null && wo.ownerBlock != this) {
			wo.ownerBlock.removeWorldObject(wo);
		}
		wo.ownerBlock = this;
		WorldObjectList l = getOrCreateList(wo.grp, wo.entity.entityName);
		l[wo.uid] = wo;
		l.needsWrite = true;
		needsWrite = true;
		if (wo.entity.nearFlag) {
			EnsureInCorrectSmallParts(wo);
		} else if (wo.avatar == null && !wo.isPlayer) {
			farAvatarsDirty = true;
		}
		if (wo.avatar != null && !wo.isPlayer) {
			wo.addToScenarioBlockUnityNode();
		}
	}

	public void removeWorldObject(WorldObject wo)
	{
		foreach (Dictionary<string, WorldObjectList> d in allGroups()) {
			WorldObjectList l;
			if (d.TryGetValue(wo.entity.entityName, out l) && l.Remove(wo.uid)) {
				l.needsWrite = true;
				needsWrite = true;
			}
		}
		nearSmallParts[wo.smallPartZIdx, wo.smallPartXIdx].Remove(wo);
		if (wo.ownerBlock == this) {
			wo.ownerBlock = null;
		}
	}

	/// <summary>
	/// Keeps a near-instanced object in the sub-square (NearPartList) its position lies in.
	/// </summary>
	public void EnsureInCorrectSmallParts(WorldObject wo)
	{
		if (wo.isPlayer) {
			return;
		}
		Vector3 d = wo.wp.DiffLocal(getWorldPositionOfCorner());
		int x = Mathf.Clamp((int)Math.Floor(d.x / NEAR_BLOCK_SIZEF), 0, NEAR_BLOCK_COUNT - 1);
		int z = Mathf.Clamp((int)Math.Floor(d.z / NEAR_BLOCK_SIZEF), 0, NEAR_BLOCK_COUNT - 1);
		NearPartList cur = nearSmallParts[wo.smallPartZIdx, wo.smallPartXIdx];
		if (x == wo.smallPartXIdx && z == wo.smallPartZIdx && cur.ContainsValue(wo)) {
			return;
		}
		cur.Remove(wo);
		wo.smallPartXIdx = (byte)x;
		wo.smallPartZIdx = (byte)z;
		nearSmallParts[z, x].Add(wo);
	}

	/// <summary>
	/// Path of the file of one object list: in the block's folder, named by group and entity.
	/// </summary>
	public string worldObjectListFileName(string prefabName, eWorldObjectGroup grp)
	{
		string g = (grp == eWorldObjectGroup.eWorldObjectGroup_FarStatic) ? "fs" : (grp == eWorldObjectGroup.eWorldObjectGroup_NearStatic) ? "ns" : "nd";
		return Path.Combine(blockDirectory(), g + "_" + prefabName + ".wol");
	}

	string blockDirectory()
	{
		return Path.Combine(Scenario.Singleton.scenarioDirectory, "blocks", "b" + m_x + "_" + m_z);
	}

	string blockFileName()
	{
		return Path.Combine(blockDirectory(), "block.tdb");
	}

	bool localFarInterest()
	{
		foreach (TDLPlayer p in farInterest) {
			if (p.isLocalPlayer) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Gives an avatar to every object that is not instanced by distance (NearPartList does those).
	/// </summary>
	void showFarAvatars()
	{
		farAvatarsDirty = false;
		List<WorldObject> l = new List<WorldObject>();
		foreach (Dictionary<string, WorldObjectList> d in allGroups()) {
			foreach (WorldObjectList wol in d.Values) {
				l.AddRange(wol.Values);
			}
		}
		foreach (WorldObject wo in l) {
			if (!wo.entity.nearFlag && !wo.isPlayer && wo.avatar == null) {
				bool made = false;
				wo.InstantiateGameObject(ref made);
			}
		}
	}

	void hideFarAvatars()
	{
		foreach (Dictionary<string, WorldObjectList> d in allGroups()) {
			foreach (WorldObjectList wol in d.Values) {
				foreach (WorldObject wo in wol.Values) {
					if (!wo.entity.nearFlag && !wo.isPlayer && wo.avatar != null) {
						wo.DestroyGameObject();
					}
				}
			}
		}
		farAvatarsDirty = true;
	}

	/// <summary>
	/// Takes the objects of the given groups out of the world (players stay).
	/// </summary>
	void dropObjects(bool far, bool near)
	{
		List<Dictionary<string, WorldObjectList>> groups = new List<Dictionary<string, WorldObjectList>>();
		if (far) {
			groups.Add(farStatic);
		}
		if (near) {
			groups.Add(nearStatic);
			groups.Add(nearDynamic);
		}
		foreach (Dictionary<string, WorldObjectList> d in groups) {
			foreach (WorldObjectList wol in d.Values) {
				List<WorldObject> l = new List<WorldObject>(wol.Values);
				foreach (WorldObject wo in l) {
					if (wo.isPlayer) {
						continue;
					}
					wo.DestroyGameObject();
					nearSmallParts[wo.smallPartZIdx, wo.smallPartXIdx].Remove(wo);
					wol.Remove(wo.uid);
					WorldObject found;
					if (WorldObject.all.TryGetValue(wo.uid, out found) && found == wo) {
						WorldObject.all.Remove(wo.uid);
					}
					wo.ownerBlock = null;
					Zombie.allZombies.Remove(wo as Zombie);
				}
			}
		}
	}

	/// <summary>
	/// Frees everything the block holds (the server no longer sends it to this client).
	/// </summary>
	public void cleanupMemory()
	{
		dropObjects(true, true);
		clearTreeListIf();
		h = null;
		compressedH = null;
		useGrid = null;
		compressedGridUseFlags = null;
		farWorkQueue.Clear();
		nearWorkQueue.Clear();
		if (node != null) {
			GameObject.Destroy(node);
			node = null;
		}
		state = eScenarioBlockState.SBST_New;
	}

	/// <summary>
	/// Drops the far and near content; the terrain stays.
	/// </summary>
	public void cleanUpFar()
	{
		dropObjects(true, true);
		if (state > eScenarioBlockState.SBST_TerrainVaild) {
			state = eScenarioBlockState.SBST_TerrainVaild;
		}
	}

	/// <summary>
	/// Drops the near content; the terrain and far content stay.
	/// </summary>
	public void cleanUpNear()
	{
		dropObjects(false, true);
		if (state > eScenarioBlockState.SBST_FarContentValid) {
			state = eScenarioBlockState.SBST_FarContentValid;
		}
	}

	// ------------------------------------------------------------------------------------------
	// Work queues

	public void pushToFarWorkList(ContentGen cg)
	{
		farWorkQueue.Enqueue(cg);
		ScenarioBlockThreads.Singleton.pushTotal++;
	}

	public void pushToNearWorkList(ContentGen cg)
	{
		nearWorkQueue.Enqueue(cg);
		ScenarioBlockThreads.Singleton.pushTotal++;
	}

	// ------------------------------------------------------------------------------------------
	// State

	public bool isBlockStateGreaterThanOrEqualTo(eScenarioBlockState s)
	{
		return state >= s;
	}

	public void upgradeBlockState(eScenarioBlockState s)
	{
		if (s > state) {
			state = s;
		}
	}

	void setState(eScenarioBlockState s)
	{
		state = s;
		needsWrite = true;
	}

	/// <summary>
	/// How far the players' interest wants the block built.
	/// </summary>
	eScenarioBlockState targetState()
	{
		if (nearInterest.Count > 0) {
			return eScenarioBlockState.SBST_NearContentValid;
		} else if (farInterest.Count > 0) {
			return eScenarioBlockState.SBST_FarContentValid;
		} else if (tokenInterest.Count > 0) {
			return eScenarioBlockState.SBST_TerrainVaild;
		}
		return eScenarioBlockState.SBST_New;
	}

	/// <summary>
	/// The player handed to the generators: one with the highest interest, else the local one.
	/// </summary>
	TDLPlayer interestPlayer()
	{
		foreach (TDLPlayer p in nearInterest) {
			return p;
		}
		foreach (TDLPlayer p in farInterest) {
			return p;
		}
		foreach (TDLPlayer p in tokenInterest) {
			return p;
		}
		return LocalPlayerManager.p.tdlPlayer;
	}

	/// <summary>
	/// One step of work (a client only waits for the server's chunks). In order: the terrain
	/// stages up to SBST_TerrainVaild (loading a saved block in place of generating it), pushing
	/// changed heights to the terrain, sending chunks to remote players, avatars of far objects,
	/// then one far work item at a time, then one near work item at a time. Returns whether it
	/// did work.
	/// </summary>
	public bool update()
	{
		if (treesNeedFlush && isInLocalTerrainGrid && Scenario.Singleton.timeSinceLastTreeChange < 0) {
			Scenario.Singleton.timeSinceLastTreeChange = 0;
		}
		if (Network.isClient) {
			return false;
		}
		eScenarioBlockState target = targetState();
		if (state < eScenarioBlockState.SBST_TerrainVaild) {
			if (target == eScenarioBlockState.SBST_New) {
				return false;
			}
			stepTerrain();
			return true;
		}
		if (terrainDirty) {
			altitudesToTerrain();
			return true;
		}
		if (sendPendingChunks()) {
			return true;
		}
		if (farAvatarsDirty && localFarInterest()) {
			showFarAvatars();
			return true;
		}
		if (state >= eScenarioBlockState.SBST_BuildingFarContent && farWorkQueue.Count > 0) {
			seedSharedRandom();
			farWorkQueue.Dequeue().generateOnBlockFar(this, interestPlayer());
			needsWrite = true;
			return true;
		}
		if (state == eScenarioBlockState.SBST_TerrainVaild && target >= eScenarioBlockState.SBST_FarContentValid) {
			setState(eScenarioBlockState.SBST_BuildingFarContent);
			return true;
		}
		if (state == eScenarioBlockState.SBST_BuildingFarContent) {
			setState(eScenarioBlockState.SBST_FarContentValid);
			return true;
		}
		if (state >= eScenarioBlockState.SBST_BuildingNearContent && nearWorkQueue.Count > 0) {
			runNearItem(nearWorkQueue.Dequeue());
			return true;
		}
		if (state == eScenarioBlockState.SBST_FarContentValid && target >= eScenarioBlockState.SBST_NearContentValid) {
			setState(eScenarioBlockState.SBST_BuildingNearContent);
			return true;
		}
		if (state == eScenarioBlockState.SBST_BuildingNearContent) {
			setState(eScenarioBlockState.SBST_NearContentValid);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Category picks (CategoryReader) draw from RandomGenerator.Singleton; it is reseeded from the
	/// block seed before each work item, so the same seed gives the same content.
	/// </summary>
	void seedSharedRandom()
	{
		RandomGenerator.Singleton.setSeed(TerrainGenerator.hashSeed(seed, workItemsRun++, 0));
	}

	/// <summary>
	/// Building dummy items count apart from the other work: they may also run when the block is
	/// saved (finishDummyWork), and each still gets the seed of its place among the dummy items.
	/// </summary>
	void runNearItem(ContentGen cg)
	{
		if (cg.m_genId == eContentGenType.CGen_Dummy) {
			RandomGenerator.Singleton.setSeed(TerrainGenerator.hashSeed(seed, dummyItemsRun++, 1));
		} else {
			seedSharedRandom();
		}
		cg.generateOnBlockNear(this, interestPlayer());
		needsWrite = true;
	}

	/// <summary>
	/// A dummy item cannot be written (it has no stream form), so before a block is saved the
	/// dummy items still queued on every block place their building's props and zombies, which are
	/// saved instead. All blocks, because the props may land in a neighbouring block.
	/// </summary>
	static bool finishAllDummyWork()
	{
		bool ran = false;
		foreach (ScenarioBlock sb in new List<ScenarioBlock>(Scenario.Singleton.blocks.Values)) {
			ran |= sb.finishDummyWork();
		}
		return ran;
	}

	bool finishDummyWork()
	{
		bool any = false;
		foreach (ContentGen cg in nearWorkQueue) {
			any |= cg.m_genId == eContentGenType.CGen_Dummy;
		}
		if (!any) {
			return false;
		}
		Queue<ContentGen> rest = new Queue<ContentGen>();
		while (nearWorkQueue.Count > 0) {
			ContentGen cg = nearWorkQueue.Dequeue();
			if (cg.m_genId == eContentGenType.CGen_Dummy) {
				runNearItem(cg);
			} else {
				rest.Enqueue(cg);
			}
		}
		nearWorkQueue = rest;
		return true;
	}

	/// <summary>
	/// One terrain stage: load or start the block, rough heights, reservations of the block's
	/// Voronoi point, levelling of its lots (inner), levelling of its roads (outer).
	/// </summary>
	void stepTerrain()
	{
		if (state == eScenarioBlockState.SBST_New) {
			ensureLoaded();
			if (state == eScenarioBlockState.SBST_New) {
				// A new block: its setup generator runs first, before anything queued meanwhile.
				Queue<ContentGen> q = new Queue<ContentGen>();
				q.Enqueue(new SBContentGen());
				foreach (ContentGen cg in farWorkQueue) {
					q.Enqueue(cg);
				}
				farWorkQueue = q;
				setState(eScenarioBlockState.SBST_BuildingRoughTerrain);
			}
		} else if (state <= eScenarioBlockState.SBST_BuildingRoughTerrain) {
			ensureTerrainAltitudesAreValid();
			setState(eScenarioBlockState.SBST_RoughTerrainValid);
		} else if (state <= eScenarioBlockState.SBST_BuildingReservations) {
			vp.ensureGenerateReservations();
			setState(eScenarioBlockState.SBST_ReservationsValid);
		} else if (state <= eScenarioBlockState.SBST_LevelingInnerTerrain) {
			foreach (WorldRect r in vp.m_usageReservations) {
				if (containsWorldPoint(r.getCenterWorldPosition())) {
					Scenario.Singleton.levelRect(this, r, 10f, 10f, false);
				}
			}
			setState(eScenarioBlockState.SBST_InnerTerrainLeveled);
		} else {
			foreach (RoadCluster rc in vp.m_roadReservations) {
				for (int i = 0; i + 1 < rc.m_points.Count; i++) {
					RoadPoint a = rc.m_points[i];
					if (a.connected && containsWorldPoint(new WorldPosition(a.x, 0, a.z))) {
						RoadPoint b = rc.m_points[i + 1];
						Scenario.Singleton.levelLinearSpan(this, new WorldPosition(a.x, 0, a.z), new WorldPosition(b.x, 0, b.z), a.extrusionWidth, 10f, 10f, 10f, 10f);
					}
				}
			}
			ensureTerrainAltitudesAreValid();
			setState(eScenarioBlockState.SBST_TerrainVaild);
			altitudesToTerrain();
			treesNeedFlush = true;
		}
	}

	// ------------------------------------------------------------------------------------------
	// Interest

	public void addTokenInterest(TDLPlayer p)
	{
		tokenInterest.Add(p);
	}

	public void addFarInterest(TDLPlayer p)
	{
		tokenInterest.Add(p);
		if (farInterest.Add(p) && p.isLocalPlayer) {
			farAvatarsDirty = true;
		}
	}

	public void addNearInterest(TDLPlayer p)
	{
		addFarInterest(p);
		nearInterest.Add(p);
	}

	public eScenarioBlockInterestLevel interestLevelOf(TDLPlayer p)
	{
		if (nearInterest.Contains(p)) {
			return eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Near;
		} else if (farInterest.Contains(p)) {
			return eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Far;
		} else if (tokenInterest.Contains(p)) {
			return eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Token;
		}
		return eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_None;
	}

	public void revokeNearInterest(TDLPlayer p)
	{
		if (nearInterest.Remove(p)) {
			interestDropped(p);
		}
	}

	public void revokeFarInterest(TDLPlayer p)
	{
		if (farInterest.Remove(p)) {
			interestDropped(p);
		}
	}

	public void revokeTokenInterest(TDLPlayer p)
	{
		if (tokenInterest.Remove(p)) {
			interestDropped(p);
		}
	}

	public void revokeAllInterest()
	{
		HashSet<TDLPlayer> all = new HashSet<TDLPlayer>(tokenInterest);
		all.UnionWith(farInterest);
		all.UnionWith(nearInterest);
		tokenInterest.Clear();
		farInterest.Clear();
		nearInterest.Clear();
		foreach (TDLPlayer p in all) {
			interestDropped(p);
		}
	}

	/// <summary>
	/// A remote player's client hears of the lower level (and drops what it no longer needs); what
	/// it was sent above that level is sent again if the level rises. The local player's far
	/// objects lose their avatars below far interest.
	/// </summary>
	void interestDropped(TDLPlayer p)
	{
		eScenarioBlockInterestLevel lvl = interestLevelOf(p);
		ChangeBlockInterestNetMsg.tellClientAboutLevelChangeIf(this, p, lvl);
		if (lvl < eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Near) {
			nearSentTo.Remove(p);
		}
		if (lvl < eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Token) {
			terrainSentTo.Remove(p);
		}
		if (lvl < eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Far && p.isLocalPlayer) {
			hideFarAvatars();
		}
	}

	/// <summary>
	/// On the server: remote players with interest get the terrain chunk once the terrain is valid,
	/// and with near interest the near content chunks once the near content is valid.
	/// </summary>
	bool sendPendingChunks()
	{
		if (!Network.isServer) {
			return false;
		}
		HashSet<TDLPlayer> players = new HashSet<TDLPlayer>(tokenInterest);
		players.UnionWith(farInterest);
		players.UnionWith(nearInterest);
		bool did = false;
		foreach (TDLPlayer p in players) {
			if (p.isLocalPlayer) {
				continue;
			}
			if (!terrainSentTo.Contains(p)) {
				terrainSentTo.Add(p);
				TheDeadLinger.sendRPC(p, new WorldTerrainChunkNetMsg(m_x, m_z), "WorldTerrainChunkNetMsg");
				did = true;
			}
			if (nearInterest.Contains(p) && state >= eScenarioBlockState.SBST_NearContentValid && !nearSentTo.Contains(p)) {
				nearSentTo.Add(p);
				sendNearContent(p, nearStatic, false);
				sendNearContent(p, nearDynamic, true);
				did = true;
			}
		}
		return did;
	}

	void sendNearContent(TDLPlayer p, Dictionary<string, WorldObjectList> group, bool dynamic)
	{
		foreach (KeyValuePair<string, WorldObjectList> kv in group) {
			if (kv.Value.Count == 0 || Entity.GetEntityByName(kv.Key).isPlayer) {
				continue;
			}
			for (int start = 0; start < kv.Value.Count; start += MAX_ENTITIES_IN_CHUNK) {
				int count = Math.Min(MAX_ENTITIES_IN_CHUNK, kv.Value.Count - start);
				TheDeadLinger.sendRPC(p, new WorldNearContentChunkNetMsg(m_x, m_z, kv.Key, dynamic, start, count), "WorldNearContentChunkNetMsg");
			}
		}
	}

	// ------------------------------------------------------------------------------------------
	// Saving and loading
	//
	// <world>/blocks/b<x>_<z>/block.tdb (validation header, then):
	//   int32 revision ; int32 eScenarioBlockState ; int32 work items run ; int32 dummy items run
	//   bool hasHeights [HEIGHTS_PER_SIDE^2 floats]
	//   bool hasUseGrid [int32 n ; n bytes, as compressedGridUseFlags]
	//   int32 trees ; trees x (int32 truid, int32 prefabIdx, float damage, float x, float z)
	//   3 x (far static, near static, near dynamic) : int32 lists ; lists x string entityName
	//   int32 far work ; far work x (int32 eContentGenType, ContentGen.store)
	//   int32 near work ; the same
	// Each object list is its own file (worldObjectListFileName), written by WorldObjectList.

	/// <summary>
	/// Writes the block file when the block changed and every object list that changed, after the
	/// queued dummy items have placed their objects. Returns whether it wrote (or first read the
	/// saved block).
	/// </summary>
	public bool store()
	{
		if (Network.isClient) {
			return false;
		}
		bool did = ensureLoaded();
		bool placed = finishAllDummyWork();
		markGroupForWrite(farStatic, farStaticNeedsWrite);
		markGroupForWrite(nearStatic, nearStaticNeedsWrite);
		markGroupForWrite(nearDynamic, nearDynamicNeedsWrite);
		farStaticNeedsWrite = false;
		nearStaticNeedsWrite = false;
		nearDynamicNeedsWrite = false;

		if (needsWrite) {
			writeBlockFile();
			did = true;
		}
		foreach (Dictionary<string, WorldObjectList> d in allGroups()) {
			foreach (WorldObjectList l in d.Values) {
				if (l.needsWrite) {
					l.store();
					did = true;
				}
			}
		}
		if (placed) {
			// The new objects took uids after the world file may have been written (flush writes
			// it first); the saved uid counter must cover them.
			Scenario.Singleton.store();
		}
		return did;
	}

	static void markGroupForWrite(Dictionary<string, WorldObjectList> d, bool flag)
	{
		if (flag) {
			foreach (WorldObjectList l in d.Values) {
				l.needsWrite = true;
			}
		}
	}

	void writeBlockFile()
	{
		needsWrite = false;
		string fn = blockFileName();
		Directory.CreateDirectory(blockDirectory());
		bool failed = true;
		TDLBinaryWriter bw = new TDLBinaryWriter(fn);
		try {
			bw.writeValidationHeaderDummy();
			bw.writeInt32(BLOCK_FILE_REVISION);
			bw.writeInt32((int)state);
			bw.writeInt32(workItemsRun);
			bw.writeInt32(dummyItemsRun);

			bw.writeBool(h != null);
			if (h != null) {
				for (int i = 0; i < h.Length; i++) {
					bw.writeFloat(h[i]);
				}
			}

			compressGridUseFlags();
			bw.writeBool(compressedGridUseFlags.Length > 0);
			if (compressedGridUseFlags.Length > 0) {
				bw.writeInt32(compressedGridUseFlags.Length);
				for (int i = 0; i < compressedGridUseFlags.Length; i++) {
					bw.writeByte(compressedGridUseFlags[i]);
				}
			}

			bw.writeInt32(treeCount());
			foreach (List<TreeRec> l in treeList) {
				foreach (TreeRec tr in l) {
					bw.writeInt32(tr.truid);
					bw.writeInt32(tr.treePrefabIdx);
					bw.writeFloat(tr.damage);
					bw.writeFloat(tr.blockPosition.x);
					bw.writeFloat(tr.blockPosition.y);
				}
			}

			foreach (Dictionary<string, WorldObjectList> d in allGroups()) {
				bw.writeInt32(d.Count);
				foreach (string name in d.Keys) {
					bw.writeString(name);
				}
			}

			writeWorkQueue(bw, farWorkQueue);
			writeWorkQueue(bw, nearWorkQueue);
			failed = false;
		} finally {
			bw.Close();
		}
		TDLBinaryWriter.WriteValidation(fn, failed);
	}

	/// <summary>
	/// Queued work as type id and the generator's state (no dummy items: store finished them).
	/// </summary>
	static void writeWorkQueue(TDLBinaryWriter bw, Queue<ContentGen> q)
	{
		bw.writeInt32(q.Count);
		foreach (ContentGen cg in q) {
			bw.writeInt32((int)cg.m_genId);
			cg.store(bw);
		}
	}

	/// <summary>
	/// Reads the saved block, once, if there is one: state, heights, use grid, trees, queued work
	/// (ahead of work queued since), then its object lists. Objects already placed in the block
	/// (by neighbours' generators) stay and are saved again with the loaded ones. Returns whether a
	/// saved block was read.
	/// </summary>
	bool ensureLoaded()
	{
		if (diskChecked) {
			return false;
		}
		diskChecked = true;
		if (Network.isClient) {
			return false;
		}
		string fn = blockFileName();
		if (!TDLBinaryWriter.isValidFile(fn)) {
			return false;
		}

		List<WorldObjectList> lists = new List<WorldObjectList>();
		bool hadContent = objectCount() > 0 || treeCount() > 0;
		TDLBinaryReader br = new TDLBinaryReader(fn);
		try {
			if (!br.skipValidation()) {
				return false;
			}
			if (br.readInt32() != BLOCK_FILE_REVISION) {
				throw new TDLFileDataException("Scenario block file revision does not match: " + fn);
			}
			eScenarioBlockState s = (eScenarioBlockState)br.readInt32();
			workItemsRun = br.readInt32();
			dummyItemsRun = br.readInt32();

			if (br.readBool()) {
				h = new float[HEIGHTS_PER_SIDE * HEIGHTS_PER_SIDE];
				for (int i = 0; i < h.Length; i++) {
					h[i] = br.readFloat();
				}
			}

			if (br.readBool()) {
				compressedGridUseFlags = new byte[br.readInt32()];
				for (int i = 0; i < compressedGridUseFlags.Length; i++) {
					compressedGridUseFlags[i] = br.readByte();
				}
			} else {
				compressedGridUseFlags = new byte[0];
			}
			decompressGridUseFlags();

			int trees = br.readInt32();
			for (int i = 0; i < trees; i++) {
				TreeRec tr = new TreeRec();
				tr.truid = br.readInt32();
				tr.treePrefabIdx = br.readInt32();
				tr.damage = br.readFloat();
				tr.blockPosition = new Vector2(br.readFloat(), br.readFloat());
				getTreeGridList(treeRecPosToWorld(tr)).Add(tr);
			}

			eWorldObjectGroup[] groups = { eWorldObjectGroup.eWorldObjectGroup_FarStatic, eWorldObjectGroup.eWorldObjectGroup_NearStatic, eWorldObjectGroup.eWorldObjectGroup_NearDynamic };
			foreach (eWorldObjectGroup g in groups) {
				int n = br.readInt32();
				for (int i = 0; i < n; i++) {
					lists.Add(getOrCreateList(g, br.readString()));
				}
			}

			state = s;
			try {
				farWorkQueue = readWorkQueue(br, farWorkQueue);
				nearWorkQueue = readWorkQueue(br, nearWorkQueue);
			} catch (IOException e) {
				DebugConsole.LogError("Block " + m_x + " " + m_z + ": queued work not restored: " + e.Message);
			}
		} finally {
			br.Close();
		}

		foreach (WorldObjectList l in lists) {
			bool listHadObjects = l.Count > 0;
			l.load();
			if (listHadObjects) {
				l.needsWrite = true;
			}
		}
		needsWrite = hadContent;
		farStaticNeedsWrite = false;
		nearStaticNeedsWrite = false;
		nearDynamicNeedsWrite = false;
		terrainDirty = h != null;
		treesNeedFlush = true;
		return true;
	}

	static Queue<ContentGen> readWorkQueue(TDLBinaryReader br, Queue<ContentGen> queuedMeanwhile)
	{
		Queue<ContentGen> q = new Queue<ContentGen>();
		int n = br.readInt32();
		for (int i = 0; i < n; i++) {
			q.Enqueue(ContentGenFactory.make(br));
		}
		foreach (ContentGen cg in queuedMeanwhile) {
			q.Enqueue(cg);
		}
		return q;
	}
}
