using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TreeDistanceEntry {
	public float distSquared;
	public float fraction;
	
	public TreeDistanceEntry (float dist, float fraction) {
		distSquared = dist*dist;
		this.fraction = fraction;
	}
}

public class Scenario {
	public enum eSpawnPositionStyle : int {
		eSpawnPositionStyle_EnteringWorld = 0,
		eSpawnPositionStyle_Resurrecting = 1,
	};
	
	public static Scenario Singleton;
	
	private int progressiveStoreCount = 0;
	private float progressiveStoreTimer = 10f;
	
	public Dictionary<uint, ScenarioBlock> blocks = new Dictionary<uint, ScenarioBlock>();
	
	public static readonly int SCENARIO_REVISION = 1;
	
	public eWeatherStyle lastXmitWeatherStyle = eWeatherStyle.eWeatherStyle_None;
	public float weatherMaxDelayCountDown = 5;
	
	Dictionary<ulong, WorldPosition> lastKnownPositions = new Dictionary<ulong, WorldPosition>();
	private float playerPositionSaveTimer = 0.0f;
	
	private float treeCheckTimer = 5f;
	public float timeSinceLastTreeChange = -1f;
	
	public static readonly int treeChangeCountThreshold = 6;
	public bool forceTreeFlush = false;
	public int localVisibleBlocksWithChangedTrees {
		get {
			int retVal = 0;
			
			foreach (ScenarioBlock b in blocks.Values) {
				if (b.treesNeedFlush && b.isInLocalTerrainGrid) {
					retVal++;
				}
			}
			return retVal;
		}
	}
	
	
	// fields that are serialized in world save.
	#region worldSavedData
	private ulong _seed;				// setSeedString must be called, exception: read
	private string _seedString;			// setSeedString must be called, exception: read
	#endregion

	#region properties
	public ulong seed {
		get {
			return _seed;
		}
	}
	
	public string seedString {
		get {
			return _seedString;
		}
	}
	
	public void setSeedString(string ss) {
		_seedString = ss;
		// The seed is derived from the string's hash, so the string is what gets saved and the
		// seed is rebuilt from it on load. Both fields must be set together through this method,
		// which also pushes the new seed to the terrain generator.
		// The hash is computed here, because String.GetHashCode changes from one run to the next on
		// this runtime and the same string must give the same world.
		ulong h = 14695981039346656037UL;
		foreach (char c in ss) { h ^= c; h *= 1099511628211UL; }
		_seed = h;
		TerrainGenerator.scenarioChangedSeed(seed);
	}
	#endregion
	
	public Scenario() {
		Singleton = this;
		Singleton.setSeedString(System.DateTime.Now.Ticks.ToString());
		
		WorldObject.setNextUid(1);		// default when constructed, later changed by construction from filename
	}
	
	public Scenario(string seedString, string name) {
		Singleton = this;
		Singleton.setSeedString(seedString);
		WorldObject.setNextUid(1);
		
		load(name);
	}
	
	public void Destroy() {
		WorldObject.all.Clear();
		Zombie.allZombies.Clear();
		SuburbanContentGen.neighborhoodBlock = null;
	}
	
	public bool isActiveWorld;
	public bool needsWrite = false;
	
	public void activateWorld() {
		isActiveWorld = true;
		SfxScripts.startInGameMusicTracks();
	}
	
	public void deactivateWorld() {
		isActiveWorld = false;
	}
	
	public void removeAllInterest(TDLPlayer p) {
		foreach (ScenarioBlock sb in blocks.Values) {
			sb.revokeNearInterest(p);
			sb.revokeFarInterest(p);
		}
	}
	
	public float altitudeAtRaw(WorldPosition wp) {
		ScenarioBlock sb = findScenarioBlock(wp);
		if (sb == null) {
			return ScenarioBlock.DEFAULT_ALTITUDEF;
		}
		
		return sb.altitudeAtRaw(wp);
	}
	
	public float altitudeAt(WorldPosition wp) {
		// interpolate altitiude based upon surrounding points.
		//
		//    Imagine the following where a and b are the returned points from ScenarioBlock.altitudeAt() and the xs are triggers that cause more points to be generated
		//                   +center
		//      b-------x-------x
		//      |       |       |
		//      |       |       |
		//      |-------+p      |
		//      |       |       |
		//      |       |       |
		//      a-------x-------x
		// 
		//    We want to figure out what the value of p is given this limited information
		//    Since each point a represents a block of terrain, a would by definition be the smallest value of x and smallest value of z within that block.  With a being the corner condition.
		//    That said the sample above could of course be larger, and is likely to be larger, as shown below:
		//    
		//     c-------w-------d-------x
		//      |       |       |       |
		//      |       |       |       |
		//      e-------x-------+p      |
		//      |       |       |       |
		//      |       |       |       |
		//      a-------y-------b-------x
		//
		//    If this were the case, geometric interpolation would be better because we don't want p to be deeply affected by the height found at the topmost y, where the actual geometric resting point is completey unknown.
		//    The geometry of the mountain there, while pushing east may stop half way for all we know.  Yet linearly we'd give the height at that point half the consideration even though the geometric consideration was nil.
		//
		//    Therefore:  we derive a and c.  from a -> c the geometric slope is derived.  Then from parallel sides formula we say a -> b = c -> d.  THen do an angular slop interpolation between a->c and b->d for the point p.
		//    
		//
		//  A.
		//    First find a
		WorldPosition a = wp.TerrainGridLocation();
		float dX = (float)(wp.x - a.x);
		float dZ = (float)(wp.z - a.z);
		
		//    Now B, C, and D
		a.x += 0.01f;
		a.z += 0.01f;
		
		WorldPosition b = new WorldPosition(a);
		b.x += ScenarioBlock.heightMapMetersPerPoint;
		
		WorldPosition c = new WorldPosition(b);
		c.z += ScenarioBlock.heightMapMetersPerPoint;
		
		WorldPosition d = new WorldPosition(a);
		d.z += ScenarioBlock.heightMapMetersPerPoint;
		
		//   Get a, b, c, and d heights.
		
		float aH = altitudeAtRaw(a);
		
		//   rather dumb code shortcut, if we're triaxially lined with a, then we don't need a zillion points.
		//   Unity does this for us.
		if (dX >= dZ) {
			// Checking only the dominant offset covers both: if it is below 0.001 the other is
			// too, so p sits on a and the division by dX or dZ below can never be by zero.
			if (dX < 0.001f) {
				return aH;
			}
		} else {
			if (dZ < 0.001f) {
				return aH;
			}
		}		
		
		// The axis with the larger offset is stepped first. The ratio of the smaller offset to the
		// larger one then moves from the axis edge toward the diagonal a to c, so τ stays in 0..1.
		// Example: dX = 2, dZ = 1, spacing 4 gives β = 0.5 and τ = 0.5.
		if (dX >= dZ) {			//  X dominant.. start final interpolation along X
			float β = dX/ScenarioBlock.heightMapMetersPerPoint;
			
			float bH = altitudeAtRaw(b);
			float α = aH + (bH - aH)*β;
			
			float cH = altitudeAtRaw(c);
			float ca = aH + (cH - aH)*β;
			
			float τ = dZ/dX;
			
			float p = α + (ca - α)*τ;
			return p;
		} else {				//  Z dominant.. start final interpolation along Z
			float β = dZ/ScenarioBlock.heightMapMetersPerPoint;
			float dH = altitudeAtRaw(d);
			float α = aH + (dH - aH)*β;
			
			float cH = altitudeAtRaw(c);
			float ca = aH + (cH - aH)*β;
			
			float τ = dX/dZ;
			
			float p = α + (ca - α)*τ;
			return p;
		}
	}
	
	public float altitudeAtRaw(float clientX, float clientZ) {
		WorldPosition wp = WorldPosition.clientToWorld(clientX, clientZ);
		return altitudeAtRaw(wp);
	}
	
	public float altitudeAt(float clientX, float clientZ) {
		WorldPosition wp = WorldPosition.clientToWorld(clientX, clientZ);
		return altitudeAt(wp);
	}
	
	public void setAltitudeAt(WorldPosition wp, float a) {
		ScenarioBlock sb = findScenarioBlock(wp);
		if (sb == null) {
			return;
		}
		sb.setAltitudeAt(wp, a);
	}
	
	public string getDebugAltitude(WorldPosition wp) {
		ScenarioBlock sb = findScenarioBlock(wp);
		if (sb == null) {
			return "(Scenario) ScenarioBlock is null";
		}
		return sb.getDebugAltitude(wp);
	}
	
	public float groundReliefAt(WorldPosition wp) {
		float alt = altitudeAt(wp);
		// Any sample at the default altitude means that block is missing, so relief is reported as
		// flat rather than measured against a placeholder height.
		if (alt == ScenarioBlock.DEFAULT_ALTITUDEF) {
			return 0;
		}
		
		// If the forward neighbour is missing, the backward one is tried. Relief is the mean of
		// the absolute x and z steps; for example, steps of 2 and 4 give 3.
		float xAlt = altitudeAt(wp + new Vector2(ScenarioBlock.heightMapMetersPerPoint, 0));
		if (xAlt == ScenarioBlock.DEFAULT_ALTITUDEF) {
			xAlt = altitudeAt(wp - new Vector2(ScenarioBlock.heightMapMetersPerPoint, 0));
			if (xAlt == ScenarioBlock.DEFAULT_ALTITUDEF) {
				return 0;
			}
		}
		
		float zAlt = altitudeAt(wp + new Vector2(0, ScenarioBlock.heightMapMetersPerPoint));
		if (zAlt == ScenarioBlock.DEFAULT_ALTITUDEF) {
			zAlt = altitudeAt(wp - new Vector2(0, ScenarioBlock.heightMapMetersPerPoint));
			if (zAlt == ScenarioBlock.DEFAULT_ALTITUDEF) {
				return 0;
			}
		}
		
		float xd = Mathf.Abs(alt - xAlt);
		float zd = Mathf.Abs(alt - zAlt);
		float retVal = (xd + zd)*0.5f;
		
		return retVal;
	}
	
	public void clearTerrainData() {
		for (int i = 0; i < TheDeadLinger.tdl.globalTerrain.terrainData.detailPrototypes.Length; i++) {
			int[,] map = TheDeadLinger.tdl.globalTerrain.terrainData.GetDetailLayer(0, 0, TheDeadLinger.tdl.globalTerrain.terrainData.detailHeight, TheDeadLinger.tdl.globalTerrain.terrainData.detailWidth, i);
			
			for (int x = 0; x < map.GetLength(0); x++) {
				for (int y = 0; y < map.GetLength(1); y++) {
					map[x, y] = 0;
				}
			}
			
			TheDeadLinger.tdl.globalTerrain.terrainData.SetDetailLayer(0, 0, i, map);
		}
		TheDeadLinger.tdl.globalTerrain.terrainData.treeInstances = new TreeInstance[0];

		float[,] heights = TheDeadLinger.tdl.globalTerrain.terrainData.GetHeights(0, 0, TheDeadLinger.tdl.globalTerrain.terrainData.heightmapWidth, TheDeadLinger.tdl.globalTerrain.terrainData.heightmapHeight);
		for (int i = 0; i < heights.GetLength(0); i++) {
			for (int j = 0; j < heights.GetLength(1); j++) {
				heights[i, j] = 0;
			}
		}
		TheDeadLinger.tdl.globalTerrain.terrainData.SetHeights(0, 0, heights);
	}
	
	public ScenarioBlock findScenarioBlock(int xIdx, int zIdx) {
		uint key = XZWorldIndexToCombinedKey(xIdx, zIdx);
		if (blocks.ContainsKey(key)) {
			return blocks[key];
		}
		return null;
	}
	
	public ScenarioBlock findScenarioBlock(WorldPosition wp) {
		return findScenarioBlock(wp.xIdx(), wp.zIdx());
	}
	
	public ScenarioBlock findOrCreateScenarioBlock(int xIdx, int zIdx) {
		ScenarioBlock retVal = null;
		// The check and the insert run under the same lock that the block threads use, so two
		// threads cannot both create a block for one key.
		lock (ScenarioBlockThreads.Singleton) {	
			uint key = XZWorldIndexToCombinedKey(xIdx, zIdx);
			if (blocks.ContainsKey(key)) {
				return blocks[key];
			}
			
			retVal = new ScenarioBlock(xIdx, zIdx);
			blocks[key] = retVal;
		}
		return retVal;
	}
	
	public ScenarioBlock findOrCreateScenarioBlock(WorldPosition wp) {
		return findOrCreateScenarioBlock(wp.xIdx(), wp.zIdx());
	}
	
	public void ensure3x3BlockAreaCreated(int bxIdx, int bzIdx) {
		lock (ScenarioBlockThreads.Singleton) {
			for (int j = -1; j <= 1; j++) {
				for (int i = -1; i <= 1; i++) {
					findOrCreateScenarioBlock(bxIdx + i , bzIdx + j);
				}
			}
		}
	}
	
	// projection mapping between world distance and scenario block
	public static int WorldDistanceToBlockIndex(double d) {
		return (int)Math.Floor(d/ScenarioBlock.BLOCK_SIZED);
	}
	
	public static double BlockIndexToWorldDistance(int d) {
		return d * ScenarioBlock.BLOCK_SIZED;
	}
	
	// function that takes x and z and converts to 32 bit unsigned representation, x in the lower 16 bits and z in the upper 16 bits.
	public static uint XZWorldIndexToCombinedKey(int x, int z ) {
		// Only the low 16 bits of x are kept and z is shifted into the high half, so block indices
		// outside -32768..32767 wrap onto other keys. Example: x = -1, z = 2 gives 0x0002FFFF.
		return (uint)((x & 0xffff) | (z << 16));
	}
	
	public static uint CombinedXZKeyToWorldXIndex(uint key) {
		uint retVal = key & 0xffff;
		// Bit 15 is the sign of the 16-bit x index; filling the upper half restores a negative
		// index, so key 0x0002FFFF gives 0xFFFFFFFF, which casts back to int -1.
		if ((retVal & 0x8000) != 0) {
			retVal = retVal | 0xffff0000;
		}
		return retVal;
	}
	
	public static uint CombinedXZKeyToWorldZIndex(uint key) {
		// The shift takes z from the high half; the same sign fill turns 0xFFFF into -1 when the
		// result is cast back to int.
		uint retVal = (key >> 16) & 0xffff;
		if ((retVal & 0x8000) != 0) {
			retVal = retVal | 0xffff0000;
		}
		return retVal;
	}
	
	public void update() {
		foreach (ScenarioBlock sb in blocks.Values) {
			// At most one block does its update work per frame: the loop stops at the first block
			// whose update returns true.
			if (sb.update()) {
				break;
			}
		}
		
		multiplayerDebugTimer = multiplayerDebugTimer - Time.deltaTime;
		if (multiplayerDebugTimer <= 0.0f) {
			multiplayerDebugTimer = 5.0f;
		}
		
		if (!Network.isClient && (TheDeadLinger.tdl.isInGame)) {
			playerPositionSaveTimer += Time.deltaTime;
			if (playerPositionSaveTimer > 5.0f) {
				playerPositionSaveTimer = 0.0f;
				foreach (TDLPlayer p in TheDeadLinger.tdl.players.Values) {
					lastKnownPositions[p.SteamGamerUid] = p.wp;
				}
				needsWrite = true;
			}
		}
		
		// check tree timer and do quick tree check of ones already marked.
		treeCheckTimer -= Time.deltaTime;
		if (treeCheckTimer <= 0) {
			// Adding a random 0..1 s to the 3 s interval spreads tree collider checks so they do
			// not fall on the same frame every time.
			treeCheckTimer = 3f + RandomGenerator.Singleton.nextFloatInRange(0, 1);
			checkSomeTreeColliders();
		}
		
		// keep time accumulating for the terrain timer.
		if (timeSinceLastTreeChange >= 0) {
			timeSinceLastTreeChange += Time.deltaTime;
		}
		
		// check to flush trees to terrain
		if (forceTreeFlush || (timeSinceLastTreeChange > 3.0f) || (localVisibleBlocksWithChangedTrees >= treeChangeCountThreshold)) {
			forceTreeFlush = false;
			timeSinceLastTreeChange = -1;
			
			// The array must be cleared before any block writes its trees back, because every
			// local block is re-flushed into it.
			TheDeadLinger.tdl.globalTerrain.terrainData.treeInstances = new TreeInstance[0];		// without this transitioning worlds causes the last worlds trees to still be there anywhere that the current world had no tree.
			foreach (ScenarioBlock sb in blocks.Values) {
				if (sb.isInLocalTerrainGrid) {
					sb.treesNeedFlush = true;
					sb.treesToTerrain();
				}
			}
		}	
		
		if (!Network.isClient) {
			progressiveStoreTimer -= Time.deltaTime;
			if (progressiveStoreTimer <= 0) {
				// While there are changes, one block is stored about every 0.21 s, so disk writes
				// are spread across frames. store() returns at once when needsWrite is false.
				progressiveStoreTimer = 0.21f;
				storeSomeScenarioBlocks();
				store();
			}
		}
		weatherMaxDelayCountDown -= Time.deltaTime;
		if (Network.isServer) {
			// The weather is sent at once when the forecast changes, and otherwise at least every
			// 30 s, so clients that join late still get it.
			if ((weatherMaxDelayCountDown <= 0) || (lastXmitWeatherStyle != UniStormWeatherSystem_C.Instance.weatherForecaster)) {
				weatherMaxDelayCountDown = 30;
				lastXmitWeatherStyle = UniStormWeatherSystem_C.Instance.weatherForecaster;
				WeatherUpdateNetMsg m = new WeatherUpdateNetMsg (UniStormWeatherSystem_C.Instance.startTime, UniStormWeatherSystem_C.Instance.weatherForecaster);
				TheDeadLinger.sendRPC(RPCMode.Others, m, "WeatherUpdateNetMsg");
			}
		}
	}
	
	public bool getGridFlag(WorldPosition p) {
		ScenarioBlock sb = findScenarioBlock(p);
		if (sb == null) {
			return false;
		}
		
		Vector3 diff = p.DiffLocal(sb.getWorldPositionOfCorner());
		
		return sb.getGridFlag((int)(diff.x/ScenarioBlock.useGridMetersPerPoint), (int)(diff.z/ScenarioBlock.useGridMetersPerPoint));
	}

	public void setGridFlag(WorldPosition p, bool b) {
		ScenarioBlock sb = findScenarioBlock(p);
		if (sb == null) {
			return;
		}
		
		Vector3 diff = p.DiffLocal(sb.getWorldPositionOfCorner());
		
		sb.setGridFlag((int)(diff.x/ScenarioBlock.useGridMetersPerPoint), (int)(diff.z/ScenarioBlock.useGridMetersPerPoint), b);
	}
	
	public void setUseGrid(WorldRect r) {
		float inc = ScenarioBlock.useGridMetersPerPoint;
		if (r.m_rotationRad != 0f) {
			// For a rotated rect the step shrinks by sin 45°, about 0.707, so rotated sample
			// points still hit every grid cell. Example: a 1 m grid uses about 0.71 m steps.
			inc = ScenarioBlock.useGridMetersPerPoint * Mathf.Sin(Mathf.PI/4f);
		}
		for (float y = -r.m_hHalf; y <= r.m_hHalf; y += inc) {
			for (float x = -r.m_wHalf; x <= r.m_wHalf; x += inc) {
				WorldPosition p = r.pointRectRelativeToWorld(x, y, false);
				setGridFlag(p, true);
			}
		}
	}
	
	// for rect, just give it a value of 1.  Then resulting value for altitude pt is average with other ways of doing this.
	public void levelRect(ScenarioBlock sb, WorldRect wr, float border, float borderVerticalDeviance, bool doGridUseMarking) {
		float inc = ScenarioBlock.heightMapMetersPerPoint;
		WorldPosition center = wr.getCenterWorldPosition();

		double loX = center.x;
		double hiX = center.x;
		double loZ = center.z;
		double hiZ = center.z;

		// The border is scaled by √2 because the axis-aligned box must hold the border even when
		// the rect is turned 45°.
		float rectBorder = border * 1.4142135f;			// the border the the rect needs outside itself to ensure that its edge rotated does not get clipped.

		float wHalf = wr.m_wHalf + rectBorder;
		float hHalf = wr.m_hHalf + rectBorder;

		WorldPosition a = wr.pointRectRelativeToWorld(-wHalf, -hHalf, false);
		loX = Math.Min(loX, a.x);
		hiX = Math.Max(hiX, a.x);
		loZ = Math.Min(loZ, a.z);
		hiZ = Math.Max(hiZ, a.z);

		a = wr.pointRectRelativeToWorld(wHalf, -hHalf, false);
		loX = Math.Min(loX, a.x);
		hiX = Math.Max(hiX, a.x);
		loZ = Math.Min(loZ, a.z);
		hiZ = Math.Max(hiZ, a.z);
		
		a = wr.pointRectRelativeToWorld(wHalf, hHalf, false);
		loX = Math.Min(loX, a.x);
		hiX = Math.Max(hiX, a.x);
		loZ = Math.Min(loZ, a.z);
		hiZ = Math.Max(hiZ, a.z);
		
		a = wr.pointRectRelativeToWorld(-wHalf, hHalf, false);
		loX = Math.Min(loX, a.x);
		hiX = Math.Max(hiX, a.x);
		loZ = Math.Min(loZ, a.z);
		hiZ = Math.Max(hiZ, a.z);

		// A bounding box under half a metre on either side covers no raster point worth levelling.
		if (hiX - loX < 1/2.0f || hiZ - loZ < 1/2.0f) {   // no area here..
			return;
		}

		for (double z = loZ; z <= hiZ; z += inc) {
			for (double x = loX; x <= hiX; x += inc) {
				// how close to the center of the rect are we?
				// first make it zero based so that the RectRel is based on the wr's center, because we want x and z in the relative space of the rect.
				float testRelX, testRelZ;
				wr.pointToRectRelative(x, z, out testRelX, out testRelZ);
				
				float fromWRX = Mathf.Abs(testRelX);
				
				float withPercent;				
				if (fromWRX < wr.m_wHalf) {
					withPercent = 1f;
				} else if (border > 0) {
					// Outside the half width, the weight falls linearly from 1 at the edge to 0
					// one border further out. With no border, points outside the rect are skipped.
					withPercent = 1f - (fromWRX - wr.m_wHalf) / border;
					if (withPercent < 0f) {
						continue;
					}
				} else {
					continue;
				}
				
				float fromWRZ = Mathf.Abs(testRelZ);

				float withPercentZ;
				if (fromWRZ < wr.m_hHalf) {
					withPercentZ = 1f;
				} else if (border > 0) {
					withPercentZ = 1f - (fromWRZ - wr.m_hHalf) / border;
					if (withPercentZ < 0f) {
						continue;
					}
				} else {
					continue;
				}
				
				// Multiplying the two weights makes corners fade on both axes. Only points
				// weighted over 0.5 are marked as used.
				float withPercentComposite = withPercent * withPercentZ;
				
				WorldPosition rasterPoint = new WorldPosition(x, 100, z);
				
				if (doGridUseMarking) {
					if (withPercentComposite > 0.50f) {
						Singleton.setGridFlag(rasterPoint, true);
					}
				}
				
				// blend it
				float thisAltitude = Singleton.altitudeAtRaw(rasterPoint);
				// The weight scales how far the altitude may differ from the rect altitude, so
				// points farther out keep more of their own height.
				float desiredAltitude = MathHelpers.altitudeClamp(thisAltitude, wr.m_altitude, withPercentComposite*borderVerticalDeviance);
				
				Singleton.setAltitudeAt(rasterPoint, desiredAltitude);
			}
		}
	}
	
	// each linear thing is oriented from point a to point b in "A to B space" from the point of view of the linear thing.
	// every fill line is parallel to the A to B line in the A to B space.
	// the endA and endB border are the distance from the A and B shapes that control the altitude blendding for those specific shapes.
	// if endA or endB borders are 0, then no controlled altitude because we're not mating against any place.
	public void levelLinearSpan(ScenarioBlock sb, WorldPosition A, WorldPosition B, float width, float border, float borderVerticalDeviance, float endABorder, float endBBorder) {
		float inc = ScenarioBlock.heightMapMetersPerPoint;
		
		float wHalf = width * 0.5f;		// half width for center calculations.
		
		// first lets get bounding box of region.  This is an axis aligned bounding box, so we expand things by using an AABB that outlines the bounding circle.
		// now this is the expanded one envelope... add border area too
		// extra for when the bounding box is not actually the terrain raster area... for example, this stretched line is horizontal, but the terrain grid is not, so the stretch is bigger.
		Vector3 dif = B.toClient() - A.toClient();
		Vector2 dif2 = new Vector2 (dif.x, dif.z);
		float dist = dif2.magnitude;
		// If A and B share x and z, dist is 0 and unit and τ become NaN or infinite.
		Vector2 unit = dif2/dist;

		float rectBorder = border * 1.4142135f;			// the border the the rect needs outside itself to ensure that its edge rotated does not get clipped.
		
		float expandLDist = rectBorder + wHalf * 1.4142135f;      // the expansion distance commutative of first rotation and then border... because border is to the bounding box, whose bounding circle covers the geometry of just width.

		
		double loX = A.x - expandLDist;
		double hiX = loX;
		double loZ = A.z - expandLDist;
		double hiZ = loZ;
		
		loX = Math.Min(loX, A.x + expandLDist);
		hiX = Math.Max(hiX, A.x + expandLDist);
		loZ = Math.Min(loZ, A.z + expandLDist);
		hiZ = Math.Max(hiZ, A.z + expandLDist);
		
		loX = Math.Min(loX, B.x - expandLDist);
		hiX = Math.Max(hiX, B.x - expandLDist);
		loZ = Math.Min(loZ, B.z - expandLDist);
		hiZ = Math.Max(hiZ, B.z - expandLDist);
		
		loX = Math.Min(loX, B.x + expandLDist);
		hiX = Math.Max(hiX, B.x + expandLDist);
		loZ = Math.Min(loZ, B.z + expandLDist);
		hiZ = Math.Max(hiZ, B.z + expandLDist);
		
		if (hiX - loX < 1/2.0f || hiZ - loZ < 1/2.0f) {   // no area here..
			return;
		}
		
		float Aalt = Singleton.altitudeAt(A);
		float Balt = Singleton.altitudeAt(B);
		
		for (double z = loZ; z <= hiZ; z += inc) {
			for (double x = loX; x <= hiX; x += inc) {
				//pt travels with z along X, and vice versa on z
				//both normal to each other, so project pt - A onto the normalized X axis of the A - B vector
				WorldPosition ptWorld = new WorldPosition(x, 0, z);
				Vector3 ptClient = ptWorld.DiffLocal(A);
				Vector2 vA_to_pt = new Vector2(ptClient.x, ptClient.z);
				
				// τ is A's projection along A to B divided by the length: 0 at A and 1 at B. The
				// same dif2 times τ gives the foot point, whose distance is offLinearDist.
				float τ = Vector2.Dot(vA_to_pt, unit)/dist;			// normalized distance across the line from A to B.  Range 0.0 -> 1.0 where 0 is over A, and 1.0 is over B
				float desiredAltitude = Aalt;
				float withPercent = 1f;
				
				float offLinearDist = (vA_to_pt - dif2*τ).magnitude;
				bool earlyBlend = true;
				if (offLinearDist > wHalf) {
					// Past the half width the weight falls off over the border. No border at all
					// makes this divide by zero.
					withPercent = 1f - (offLinearDist - wHalf)/border;
					if (withPercent > 1f) {
						withPercent = 1f;
					} else if (withPercent <= 0f) {
						continue;
					}
				}

				if (τ < 0) {						// 'A' side
					earlyBlend = false;
					float distanceOutsideA = -τ*dist;
					// The A end is not guarded for zero the way the B end is, so endABorder must
					// be above 0 when points fall before A.
					float aBorderLevel = 1f - distanceOutsideA/endABorder;
					if (aBorderLevel <= 0) {
						continue;
					}
					if (aBorderLevel > 1) {
						aBorderLevel = 1;
					} else {
						withPercent *= aBorderLevel;
					}
				} else if (τ > 1) {				// 'B' side
					earlyBlend = false;
					desiredAltitude = Balt;
					// With endBBorder at 0, points beyond B keep full weight toward Balt.
					if (endBBorder > 0) {
						float distanceOutsideB = (τ - 1)*dist;
						float bBorderLevel = 1f - distanceOutsideB/endBBorder;
						if (bBorderLevel <= 0) {
							continue;
						}
						if (bBorderLevel > 1) {
							bBorderLevel = 1;
						} else {
							withPercent *= bBorderLevel;
						}						
					}
				} else {						// 'body' side
					earlyBlend = false;
					// Along the body the target altitude is the straight blend between A's and B's
					// altitudes at τ.
					desiredAltitude = Aalt + τ*(Balt - Aalt);
				}
				
				if (withPercent > 0f) {
					if (withPercent > 0.50f) {
						Singleton.setGridFlag(ptWorld, true);
					}

					float thisAltitude = Singleton.altitudeAtRaw(ptWorld);
					float earlySolveAltitude = thisAltitude;
					if (earlyBlend) {
						earlySolveAltitude = MathHelpers.altitudeClamp(thisAltitude, desiredAltitude, ScenarioBlock.DEFAULT_ALTITUDEF);
					} else {
						earlySolveAltitude = MathHelpers.altitudeClamp(thisAltitude, desiredAltitude, withPercent*borderVerticalDeviance);
					}
					
					Singleton.setAltitudeAt(ptWorld, earlySolveAltitude);
				}
			}
		}
	}
	
	public string scenarioDirectory {
		get {
			return FileOperations.getWorldStoragePathPrefix() + "/" + this.scenarioName;
		}
	}
	
	public string scenarioFileName {
		get {
			return scenarioDirectory + "/scn.tdb";
		}
	}
	
	public string scenarioName = "TDLWorld";
	public bool needsRead = true;
	
	public void endWorld() {
		foreach (ScenarioBlock sb in blocks.Values) {
			sb.revokeAllInterest();
		}
	}
	
	public void load(string scenarioName) {
		if (!needsRead) {
			// Once loaded or stored, the in-memory state wins. Loading again would throw away
			// unsaved changes.
			return;				// never overwrites the current buffer data in memory.  Only loads during initialization or after an explicit backup to disk.
		}
		needsRead = false;
		needsWrite = false;
		
		this.scenarioName = scenarioName;
		
		if (!TDLBinaryWriter.isValidFile(scenarioFileName)) {
			return;					// first time Scenario has been seen.. or actually a corrupt scenario file.
		}
		
		Debug.Log ("Load Scenario " + scenarioName);
		
		TDLBinaryReader br = new TDLBinaryReader(scenarioFileName);
		try {
			if (!br.skipValidation()) {
				Debug.Log ("Scenario file corrupt.  Ignored.");
				return;
			}
			int r = br.readInt32();
			// Any other revision throws. The file is still closed by the finally block, but the
			// caller sees the exception.
			if (r != SCENARIO_REVISION) {
				throw new TDLFileDataException("TDL Scenario revisions do not match.");
			}
			
			string ss = br.readSmallString();
			Singleton.setSeedString(ss);
			WorldObject.setNextUid(br.readInt32());
			
			int l = br.readInt32();
			// The list is cleared before reading so that positions from an earlier world never
			// carry over.
			lastKnownPositions.Clear();			// always read, not worse than the autogenerated players of today.
			for (int i = 0; i < l; i++) {
				ulong su = br.readUInt64();		//steam user
				WorldPosition w = br.readWP();
				lastKnownPositions[su] = w;
			}
		} finally {
			br.Close();
		}
	}
	
	public void store() {
		if (!needsWrite) {
			return;			// no changes
		}
		needsWrite = false;
		needsRead = false;
		
		bool didException = true;
		Directory.CreateDirectory(scenarioDirectory);
		
		TDLBinaryWriter bw = new TDLBinaryWriter(scenarioFileName);
		try {
			// The header is written as a placeholder and filled in by WriteValidation once writing
			// ends. didException stays true if any write throws.
			bw.writeValidationHeaderDummy();		// reserve space for the prefix.
			
			bw.writeInt32(SCENARIO_REVISION);
			
			bw.writeSmallString(seedString);
			bw.writeInt32(WorldObject.getNextUidNoIncrement());
			
			// user positions
			bw.writeInt32(lastKnownPositions.Count);
			foreach (ulong l in lastKnownPositions.Keys) {
				bw.writeUInt64(l);
				bw.writeWP(lastKnownPositions[l]);
			}
			
			didException = false;
		} finally {
			bw.Close();
		}
		
		TDLBinaryWriter.WriteValidation(scenarioFileName, didException);
	}
	
	public WorldPosition pickSemiRandomPlayerWorldPosition (ulong steamUid, eSpawnPositionStyle posStyle) {
		// A known player resumes at the saved spot, or within 50 of it when resurrecting. Unknown
		// players start near 300,200,300 within 100.
		if (Singleton.lastKnownPositions.ContainsKey(steamUid)) {
			if (posStyle == eSpawnPositionStyle.eSpawnPositionStyle_Resurrecting) {
				return Singleton.lastKnownPositions[steamUid] + RandomGenerator.Singleton.planarPosition(50);
			} else {
				return Singleton.lastKnownPositions[steamUid];
			}
		}
		return new WorldPosition(300, 200, 300) + RandomGenerator.Singleton.planarPosition(100);
	}
	
	public void flushAllToDisk() {
		store();
		
		foreach (ScenarioBlock sb in blocks.Values) {
			sb.store();
		}
	}
	
	public float multiplayerDebugTimer = 3.0f;
	
	private void storeSomeScenarioBlocks() {
		int i = 0;
		// The cursor wraps when blocks have been removed. Each call stores at most one valid block
		// and then moves on past it, so repeated calls walk the dictionary.
		if (progressiveStoreCount >= blocks.Count) {
			progressiveStoreCount = 0;
		}
		
		foreach (ScenarioBlock sb in blocks.Values) {
			if (i == progressiveStoreCount) {
				progressiveStoreCount++;
				if (sb.isBlockStateGreaterThanOrEqualTo(eScenarioBlockState.SBST_TerrainVaild) && sb.store()) {		// if it stored
					return;
				}
			}
			i++;
		}
		progressiveStoreCount = 0;
	}
	
	public bool canSeeBetween(Vector3 a, Vector3 b) {
		Vector3 ab = b - a;
		Ray ray = new Ray(a, ab.normalized);
		RaycastHit[] hits = Physics.RaycastAll(ray, ab.magnitude);
		foreach (RaycastHit h in hits) {
			// Hits on bbox and Window colliders do not block sight. Any other collider does.
			if ((!h.collider.gameObject.CompareTag("bbox")) && (!h.collider.gameObject.CompareTag("Window"))) {
				return false;
			}
		}
		return true;
	}
	
	public bool canPathBetween(Vector3 a, Vector3 b) {
		Vector3 ab = b - a;
		Ray ray = new Ray(a, ab.normalized);
		RaycastHit[] hits = Physics.RaycastAll(ray, ab.magnitude);
		
		foreach (RaycastHit h in hits) {
			if ((!h.collider.gameObject.CompareTag("bbox")) && (!h.collider.gameObject.CompareTag("Window")) && (!h.collider.gameObject.CompareTag("TDLPlayerControllerGameObject")) && (!h.collider.gameObject.CompareTag("Zombie")) && (!h.collider.gameObject.CompareTag("Door"))) {
				return false;
			}
			
			WorldObject wo = WorldObject.findByGameObject(h.collider.gameObject);
			if (wo) {
				// A world object with one of these tags still blocks unless it is a player, a
				// zombie, has no avatar, is nailable, or is a window.
				if (wo.entity.isPlayer || wo.entity.isZombie || (wo.avatar == null) || wo.entity.nailable || wo.entity.isWindow) {
					continue;
				} else {
					return false;
				}
			}			
		}

		return true;
	}
	
	public void takeNetworkTreeChop(int treeRecUid) {
	}
	
	//  ------------------
	public void checkSomeTreeColliders() {
		if (LocalPlayerManager.p.tdlPlayer == null) {
			return;
		}
		WorldPosition p = LocalPlayerManager.p.tdlPlayer.wp;
		WorldPosition w = new WorldPosition();
		for (int z = -ScenarioBlock.treeColliderInstanceMinDistanceInBlocks; z <= ScenarioBlock.treeColliderInstanceMinDistanceInBlocks; z++) {
			// This scans tree grid cells within treeColliderInstanceMinDistanceInBlocks of the
			// player and adds colliders only to trees that have none, so repeat scans do not
			// duplicate them.
			w.z = p.z + (z*ScenarioBlock.treeListGridCellWidthFloat);
			for (int x = -ScenarioBlock.treeColliderInstanceMinDistanceInBlocks; x <= ScenarioBlock.treeColliderInstanceMinDistanceInBlocks; x++) {
				w.x = p.x + (x*ScenarioBlock.treeListGridCellWidthFloat);
				ScenarioBlock sb = findScenarioBlock(w);
				if (sb != null) {	
					List<TreeRec> l = sb.getTreeGridList(w);
					if (l != null) {
						foreach (TreeRec tr in l) {
							if (tr.colliderInstance == null) {
								tr.colliderInstance = new GameObject("tc" + tr.treePrefabIdx);
								tr.colliderInstance.tag = "treecol";
								WorldPosition w2 = sb.treeRecPosToWorld (tr);
								// The altitude is set to 0 before converting to client space, so
								// every collider is placed at that base height.
								w2.setAltitude(0);
								tr.colliderInstance.transform.position = w2.toClient();
								CapsuleCollider me = tr.colliderInstance.AddComponent<CapsuleCollider>();
								TreeDefinition td = TreeDefinitions.treeDefsByPrototypeIndex[tr.treePrefabIdx];
								me.radius = td.radius;
								me.height = td.height;
								sb.treesWithColliderInstances.Add(tr);
							}
						}
					}
				}
			}
		}
		
		ScenarioBlock psb = Scenario.Singleton.findScenarioBlock(p);
		garbageCollectTreeColliders(psb, p);
		// A player outside the loaded blocks (while the world loads) has no neighbours to check.
		if (psb == null) {
			return;
		}
		ScenarioBlock center = psb;
		psb = Scenario.Singleton.findScenarioBlock(center.m_x + 1, center.m_z);
		garbageCollectTreeColliders(psb, p);
		psb = Scenario.Singleton.findScenarioBlock(center.m_x - 1, center.m_z);
		garbageCollectTreeColliders(psb, p);
		psb = Scenario.Singleton.findScenarioBlock(center.m_x + 1, center.m_z + 1);
		garbageCollectTreeColliders(psb, p);
		psb = Scenario.Singleton.findScenarioBlock(center.m_x - 1, center.m_z + 1);
		garbageCollectTreeColliders(psb, p);
		psb = Scenario.Singleton.findScenarioBlock(center.m_x + 1, center.m_z - 1);
		garbageCollectTreeColliders(psb, p);
		psb = Scenario.Singleton.findScenarioBlock(center.m_x - 1, center.m_z - 1);
		garbageCollectTreeColliders(psb, p);
		psb = Scenario.Singleton.findScenarioBlock(center.m_x, center.m_z - 1);
		garbageCollectTreeColliders(psb, p);
		psb = Scenario.Singleton.findScenarioBlock(center.m_x, center.m_z + 1);
		garbageCollectTreeColliders(psb, p);
	}
	
	void garbageCollectTreeColliders(ScenarioBlock b, WorldPosition w) {
		if (b != null) {
			if (RandomGenerator.Singleton.percent(20) && (b.treesWithColliderInstances.Count > 0)) {
				DebugConsole.Log ("Block " + b.m_x + " " + b.m_z + " tree colliders " + b.treesWithColliderInstances.Count);				
			}			
			Vector3 diff = w.DiffLocal(b.getWorldPositionOfCorner());
			Vector2 v2 = new Vector2(diff.x, diff.z);
			for (int i = 0; i < b.treesWithColliderInstances.Count; i++) {
				TreeRec tr = b.treesWithColliderInstances[i];
				Vector2 trv = tr.blockPosition;
				// Both positions are relative to the block corner. Comparing squared distances
				// avoids a square root.
				float distSq = (trv - v2).sqrMagnitude;
				if (distSq > ScenarioBlock.treeColliderInstanceMaxDistanceSquared) {
					GameObject.Destroy(tr.colliderInstance);
					tr.colliderInstance = null;
					// i is stepped back after RemoveAt so the element that shifted into this slot
					// is still checked.
					b.treesWithColliderInstances.RemoveAt(i);
					i--;
				}
			}
		}
	}
	
	//  --------------
	
}
