using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every generator queued on a ScenarioBlock's far and near work queues. The block runs
/// generateOnBlockFar from its far queue and generateOnBlockNear from its near queue. When a block
/// is saved with work still queued, the block writes m_genId as an int32 and then calls store;
/// ContentGenFactory.make reads the id back and calls load.
/// </summary>
public abstract class ContentGen {
	public eContentGenType m_genId = eContentGenType.CGen_Unknown;

	// Switches for the parts of world generation. Entity reads some of them while the entity table
	// loads, so they are plain statics with their values set here.
	public static bool doCrops = true;
	public static bool doForests = true;
	public static bool doPrison = true;
	public static bool doSuburban = true;
	public static bool doTown = true;
	public static bool doZombies = true;
	public static bool doDoors = true;
	public static bool doWaypoints = true;
	public static bool doDummys = true;
	public static bool doZombieDummys = true;
	public static bool doBBox = true;
	/// <summary>
	/// Limits Suburban and Town to the first block that reaches them (debugging aid).
	/// </summary>
	public static bool onlyOneNeighborhood = false;

	// Debug displays and dumps.
	public static bool showWaypoints = false;
	public static bool showWaypointLinks = false;
	public static bool showDummys = false;
	public static bool debugDumpWaypointInfo = false;
	public static bool debugDumpWaypointInfoSuperDetailed = false;

	/// <summary>
	/// Entity that every SPRoad is made with; it must be a road-class entity.
	/// </summary>
	public const string roadEntityName = "road";
	public const string telephonePoleCategory = "telephonepole_category";
	public const string roadSignCategory = "roadsign_category";
	/// <summary>
	/// Wood board entities are this prefix plus 1..count.
	/// </summary>
	public const string woodBoardPrefix = "item_wood_board_";

	//---------------------------------------------------------------------------------------------------------------------------------

	public abstract void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player);

	public abstract void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player);

	/// <summary>
	/// Writes the generator's own state; the type id is written by the caller before this.
	/// </summary>
	public virtual void store(TDLBinaryWriter bw) {
	}

	public virtual void load(TDLBinaryReader br) {
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	/// <summary>
	/// Places one entity (or a name resolved from a category) offset by dx, dy, dz in the frame of
	/// origin and rot, standing dy above the ground there, turned yRotDeg about its up axis.
	/// Returns null when the category resolves to "none".
	/// </summary>
	public WorldObject simpleGameObject(TDLPlayer player, WorldPosition origin, Quaternion rot, float dx, float dy, float dz, float yRotDeg, string entityName, eWorldObjectGroup grp) {
		WorldPosition wp = new WorldPosition(origin, rot, dx, dy, dz, true);
		return makeResolved(entityName, wp, rot * Quaternion.Euler(0, yRotDeg, 0), grp);
	}

	/// <summary>
	/// Places one entity (or a name resolved from a category) at wp as given, raised by yOffset;
	/// the position is not snapped to the ground.
	/// </summary>
	public static WorldObject simpleGameObject(TDLPlayer player, WorldPosition wp, Quaternion rot, float yOffset, string entityName, eWorldObjectGroup grp) {
		WorldPosition p = new WorldPosition(wp);
		p.y += yOffset;
		return makeResolved(entityName, p, rot, grp);
	}

	private static WorldObject makeResolved(string entityName, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp) {
		string name = CategoryReader.resolveName(entityName);
		if (name == "none") {
			return null;
		}
		return WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), name, wp, rot, grp);
	}

	public static Quaternion randomPlanarRot(RandomGenerator rand) {
		return rand.randomPlanarRotation();
	}

	/// <summary>
	/// Drops one wood board at p, one of count board entities (woodBoardPrefix + 1..count), with a
	/// random heading; index is the board's place in a pile and lifts it a little above the ones
	/// before. The choice is seeded from p and index, so a pile comes out the same every time.
	/// </summary>
	public static void randomWoodBoard(TDLPlayer player, WorldPosition p, int count, int index) {
		RandomGenerator rand = new RandomGenerator((ulong)(index * 7919 + 1), Math.Abs(p.x), Math.Abs(p.z));
		string name = woodBoardPrefix + rand.nextInRange(1, count + 1);
		WorldPosition wp = new WorldPosition(p);
		wp.y += 0.05f + index * 0.05f;
		simpleGameObject(player, wp, rand.randomPlanarRotation(), 0, name, eWorldObjectGroup.eWorldObjectGroup_NearDynamic);
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	/// <summary>
	/// Puts telephone poles (SPRoad.addDecorations) along every connected segment of the roads
	/// reserved by the block's vp; each block's vp is decorated by that block's far pass only.
	/// </summary>
	public void decorateRoads(ScenarioBlock blk, RandomGenerator rand) {
		blk.vp.ensureGenerateReservations();
		foreach (RoadCluster rc in blk.vp.m_roadReservations) {
			for (int i = 0; i + 1 < rc.m_points.Count; i++) {
				if (rc.m_points[i].connected) {
					SPRoad.addDecorations(rc.m_points[i], rc.m_points[i + 1], telephonePoleCategory, roadSignCategory, rand);
				}
			}
		}
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	/// <summary>
	/// Turns every road cluster reserved by the block's vp into an SPRoad at the cluster's position
	/// (y 0). The block levelled the road corridors and marked them in the use grid while building
	/// its terrain. A cluster that already has a road at its position in the block (made by an
	/// earlier pass, or loaded) is skipped, so each road is made once.
	/// </summary>
	public void makeRoadReservationsIntoSPRoads(ScenarioBlock blk) {
		blk.vp.ensureGenerateReservations();
		if (blk.vp.m_roadReservations.Count == 0) {
			return;
		}

		// A road lies at its cluster's position, the vp, so it belongs to this block.
		List<WorldPosition> existing = new List<WorldPosition>();
		foreach (Dictionary<string, WorldObjectList> d in new Dictionary<string, WorldObjectList>[] { blk.farStatic, blk.nearStatic, blk.nearDynamic }) {
			foreach (WorldObjectList l in d.Values) {
				foreach (WorldObject wo in l.Values) {
					if (wo.isRoad) {
						existing.Add(wo.wp);
					}
				}
			}
		}

		foreach (RoadCluster rc in blk.vp.m_roadReservations) {
			WorldPosition wp = rc.wp;
			bool made = false;
			foreach (WorldPosition e in existing) {
				if (e.x == wp.x && e.z == wp.z) {
					made = true;
					break;
				}
			}
			if (made) {
				continue;
			}

			SPRoad road = new SPRoad(WorldObject.getNextUid(), roadEntityName, wp, Quaternion.identity,
				new List<RoadPoint>(rc.m_points), new List<RoadIntersection>(rc.m_intersections));
			road.ensureInScenarioBlock();
			existing.Add(road.wp);
		}
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	/// <summary>
	/// count draws of a random point in this block that lies in the block's Voronoi cell; points on
	/// used grid cells or outside the cell place nothing.
	/// </summary>
	public void placeSeriesOfInVoronoi(TDLPlayer player, int count, string categoryName, ScenarioBlock blk, RandomGenerator rand, eWorldObjectGroup grp) {
		WorldRect area = new WorldRect(blk);
		for (int i = 0; i < count; i++) {
			WorldPosition wp = randomPointIn(area, rand);
			Quaternion rot = rand.randomPlanarRotation();
			if (!blk.vp.containsPoint(wp)) {
				continue;
			}
			placeOne(categoryName, wp, rot, grp);
		}
	}

	/// <summary>
	/// count draws of a random point in the (rotated) rect; points on used grid cells place
	/// nothing.
	/// </summary>
	public void placeSeriesOfInWorldRect(TDLPlayer player, int count, string categoryName, WorldRect wr, RandomGenerator rand, eWorldObjectGroup grp) {
		for (int i = 0; i < count; i++) {
			WorldPosition wp = randomPointIn(wr, rand);
			Quaternion rot = rand.randomPlanarRotation();
			placeOne(categoryName, wp, rot, grp);
		}
	}

	private static WorldPosition randomPointIn(WorldRect wr, RandomGenerator rand) {
		float dx = rand.nextFloatInRange(-wr.m_wHalf, wr.m_wHalf);
		float dz = rand.nextFloatInRange(-wr.m_hHalf, wr.m_hHalf);
		return wr.pointRectRelativeToWorld(dx, dz, true);
	}

	/// <summary>
	/// Resolves the category for one item. Entities that are terrain tree prototypes become a
	/// TreeRec in the tree grid of the block at wp; everything else becomes a world object.
	/// </summary>
	private static void placeOne(string categoryName, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp) {
		if (Scenario.Singleton.getGridFlag(wp)) {
			return;
		}
		string name = CategoryReader.resolveName(categoryName);
		if (name == "none") {
			return;
		}
		Entity e = Entity.GetEntityByName(name);
		if (e.isPrototypedTree) {
			addTreeRec(e, wp);
		} else {
			WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), name, wp, rot, grp);
		}
	}

	private static void addTreeRec(Entity e, WorldPosition wp) {
		ScenarioBlock sb = Scenario.Singleton.findScenarioBlock(wp);
		if (sb == null) {
			return;
		}
		List<TreeRec> cell = sb.getTreeGridList(wp);
		TreeRec tr = new TreeRec();
		tr.truid = WorldObject.getNextUid();
		tr.treePrefabIdx = e.terrainTreePrototypeIndex;
		TreeDefinition td;
		tr.damage = TreeDefinitions.treeDefsByPrototypeIndex.TryGetValue(tr.treePrefabIdx, out td) ? td.hitPoints : 100f;
		WorldPosition corner = sb.getWorldPositionOfCorner();
		tr.blockPosition = new Vector2((float)(wp.x - corner.x), (float)(wp.z - corner.z));
		cell.Add(tr);
		sb.treesNeedFlush = true;
		sb.needsWrite = true;
	}
}
