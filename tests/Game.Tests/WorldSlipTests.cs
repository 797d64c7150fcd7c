using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// World content that came out wrong: neighbourhoods, saved object lists and buildings, roads,
/// generators read back, zombie updates, grass colours, building coordinates and world switches.
/// </summary>
public class WorldSlipTests : SceneTest
{
	TDLPlayer player { get { return LocalPlayerManager.p.tdlPlayer; } }

	// The first block (away from the spawn, so the game leaves it alone) whose point has the biome.
	ScenarioBlock firstBlockOf(eTerrainBiome biome)
	{
		// Points are scanned 32 to a row from (4,4): i = 33 gives (5,5). The loop never ends if no
		// point has the biome.
		for (int i = 0; ; i++)
			if (TerrainVPoint.findOrCreate(4 + i % 32, 4 + i / 32).m_biome == biome)
				return Scenario.Singleton.findOrCreateScenarioBlock(4 + i % 32, 4 + i / 32);
	}

	// The block's far and then its near pass of the generator, as the block's work queues run them.
	void runPasses(ContentGen g, ScenarioBlock blk)
	{
		// Far first, then near: the near pass relies on what the far pass has queued.
		g.generateOnBlockFar(blk, player);
		g.generateOnBlockNear(blk, player);
	}

	int roadsIn(ScenarioBlock blk)
	{
		return WorldObject.all.Values.OfType<SPRoad>().Count(r => r.ownerBlock == blk);
	}

	Building makeBuilding(WorldPosition wp, float yawDeg)
	{
		return (Building)WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), "building_house", wp, Quaternion.Euler(0, yawDeg, 0), eWorldObjectGroup.eWorldObjectGroup_NearDynamic);
	}

	// Stores the objects as the block's list file of that group and entity, then reads the file back.
	void storeAndLoad(ScenarioBlock blk, eWorldObjectGroup grp, params WorldObject[] objects)
	{
		// The file is named after the first object's entity, so every object passed should share
		// it; an empty list throws here.
		WorldObjectList l = new WorldObjectList(blk, objects[0].entity.entityName, grp);
		foreach (WorldObject o in objects)
			l[o.uid] = o;
		// Both flags must be set, or store and load do nothing; loading puts new instances in
		// WorldObject.all.
		l.needsWrite = true;
		l.store();
		l.needsRead = true;
		l.load();
	}

	[Fact]
	public void withOneNeighborhoodTheFirstSuburbGetsItsLotsAndRoadsAndTheTownNone()
	{
		enterSoloWorld();
		// The flag is static, so finally resets it for the other tests.
		ContentGen.onlyOneNeighborhood = true;
		try {
			ScenarioBlock suburb = firstBlockOf(eTerrainBiome.Biome_Suburban), town = firstBlockOf(eTerrainBiome.Biome_Town);
			runPasses(new SuburbanContentGen(), suburb);
			Assert.NotEmpty(suburb.nearWorkQueue.OfType<BuildingContentGen>());
			Assert.NotEqual(0, roadsIn(suburb));
			runPasses(new TownContentGen(), town);
			// The town must get no building generator queued.
			Assert.Empty(town.farWorkQueue.OfType<BuildingContentGen>());
			Assert.Equal(0, roadsIn(town));
		} finally {
			ContentGen.onlyOneNeighborhood = false;
		}
	}

	[Fact]
	public void withOneNeighborhoodTheFirstTownGetsItsRoadsAndTheSuburbNone()
	{
		enterSoloWorld();
		// Static flag, reset in finally.
		ContentGen.onlyOneNeighborhood = true;
		try {
			ScenarioBlock suburb = firstBlockOf(eTerrainBiome.Biome_Suburban), town = firstBlockOf(eTerrainBiome.Biome_Town);
			runPasses(new TownContentGen(), town);
			Assert.NotEqual(0, roadsIn(town));
			runPasses(new SuburbanContentGen(), suburb);
			Assert.Equal(0, roadsIn(suburb));
		} finally {
			ContentGen.onlyOneNeighborhood = false;
		}
	}

	[Fact]
	public void nearObjectsReadFromTheirListFileKeepTheirGroup()
	{
		enterSoloWorld();
		WorldObject near = WorldObject.all.Values.First(o => o.grp == eWorldObjectGroup.eWorldObjectGroup_NearStatic && !o.isPlayer && o.ownerBlock != null);
		storeAndLoad(near.ownerBlock, near.grp, near);
		WorldObject back = WorldObject.all[near.uid];
		Assert.NotSame(near, back);
		Assert.Equal(eWorldObjectGroup.eWorldObjectGroup_NearStatic, back.grp);
	}

	[Fact]
	public void aBuildingSavedWithoutItsDoorsLeavesTheNextRecordWhole()
	{
		enterSoloWorld();
		ScenarioBlock blk = Scenario.Singleton.findOrCreateScenarioBlock(8, 8);
		WorldPosition wp = blk.getWorldPositionOfCenter();
		// The first house is made and saved while its prefab (with one door) is missing.
		Entity house = Entity.GetEntityByName("building_house");
		GameObject prefab = house.prefab;
		house.prefab = null;
		Building doorless = makeBuilding(wp, 0);
		// The prefab is put back before the second house is made, so only the first house lacks
		// its door.
		house.prefab = prefab;
		// 40 m east of the first house.
		Building next = makeBuilding(new WorldPosition(wp, 40, 0, 0), 0);
		storeAndLoad(blk, eWorldObjectGroup.eWorldObjectGroup_NearDynamic, doorless, next);
		WorldObject back = WorldObject.all[next.uid];
		Assert.NotSame(next, back);
		Assert.Equal(next.wp.x, back.wp.x);
		Assert.Equal(next.wp.z, back.wp.z);
	}

	[Fact]
	public void aTurnedBuildingMarksItsBoundingBoxWhereItStands()
	{
		enterSoloWorld();
		ScenarioBlock blk = Scenario.Singleton.findOrCreateScenarioBlock(8, 8);
		WorldPosition wp = blk.getWorldPositionOfCenter();
		Building b = makeBuilding(wp, 90);
		// A long box (2 x 16 m) 20 m in front of the building; turned 90 degrees it lies along +x.
		b.entity.bboxes.Clear();
		// Turned 90 degrees, the box is centred 20 m east and spans x 12 to 28, z -1 to 1: so x 20
		// and 27 are inside, while z 8 and the old spot at z -20 are outside.
		b.entity.bboxes.Add(new BBoxData(new Bounds(new Vector3(0, 2.5f, 20), new Vector3(2, 5, 16))));
		b.addBBoxAreasIf(blk.vp.m_usageReservations);
		Assert.True(Scenario.Singleton.getGridFlag(new WorldPosition(wp, 20, 0, 0)));
		Assert.True(Scenario.Singleton.getGridFlag(new WorldPosition(wp, 27, 0, 0)));
		Assert.False(Scenario.Singleton.getGridFlag(new WorldPosition(wp, 20, 0, 8)));
		Assert.False(Scenario.Singleton.getGridFlag(new WorldPosition(wp, 0, 0, -20)));
	}

	[Fact]
	public void aRoadOnAHillsideLaysItsMeshOnItsPoints()
	{
		enterSoloWorld();
		WorldPosition wp = new WorldPosition(player.wp.x, 0, player.wp.z).setAltitude(0);
		// Two points 40 m apart along x, 4 m wide, so vertices must stay within z ±2.
		List<RoadPoint> points = new List<RoadPoint> { new RoadPoint(wp.x, wp.z, 4, true), new RoadPoint(wp.x + 40, wp.z, 4, false) };
		SPRoad road = new SPRoad(WorldObject.getNextUid(), ContentGen.roadEntityName, wp, Quaternion.identity, points, new List<RoadIntersection>());
		road.ensureInScenarioBlock();
		for (int i = 0; i < 300 && !road.avatar; i++)
			run("frames 1");
		Vector3 c = wp.toClient();
		foreach (Vector3 v in road.avatar.GetComponent<MeshFilter>().mesh.vertices) {
			Vector3 p = road.avatar.transform.position + v;
			Assert.InRange(p.x, c.x - 0.1f, c.x + 40.1f);
			Assert.InRange(p.z, c.z - 2.1f, c.z + 2.1f);
			// Every vertex must sit 0.1 to 0.2 above the ground under it.
			Assert.InRange(p.y - Scenario.Singleton.altitudeAt(WorldPosition.clientToWorld(p)), 0.1f, 0.2f);
		}
	}

	[Fact]
	public void aLevelledSpanMarksTheGroundOnlyToHalfItsWidthAndHalfItsBorder()
	{
		enterSoloWorld();
		ScenarioBlock blk = Scenario.Singleton.findOrCreateScenarioBlock(8, 8);
		WorldPosition c = blk.getWorldPositionOfCenter();
		Scenario.Singleton.levelLinearSpan(blk, new WorldPosition(c, -30, 0, 0), new WorldPosition(c, 30, 0, 0), 20, 10, 10, 10, 10);
		// 20 m wide: 10 m each side, then 5 m of border before its weight falls to a half.
		for (int dx = -20; dx <= 20; dx += 4)
			for (int dz = 16; dz <= 40; dz += 4)
				Assert.False(Scenario.Singleton.getGridFlag(new WorldPosition(c, dx, 0, dz)), dx + " " + dz);
	}

	[Fact]
	public void aStoredTownGeneratorIsMadeAgainFromTheStream()
	{
		string fn = Path.Combine(dataDir, "work.bin");
		TDLBinaryWriter bw = new TDLBinaryWriter(fn);
		ContentGen town = new TownContentGen();
		// The id is written first because the factory reads it to choose which generator to make.
		bw.writeInt32((int)town.m_genId);
		town.store(bw);
		bw.Close();
		TDLBinaryReader br = new TDLBinaryReader(fn);
		try {
			Assert.IsType<TownContentGen>(ContentGenFactory.make(br));
		} finally {
			br.Close();
		}
	}

	[Fact]
	public void aRemoteZombieTakesTheAiStateItsOwnerSends()
	{
		enterSoloWorld();
		Zombie z = (Zombie)ZombieContentGen.spawnZombie(RandomGenerator.Singleton, new WorldPosition(player.wp, 10, 0, 0).setAltitude(1), false);
		for (int i = 0; i < 300 && !z.avatar; i++)
			run("frames 1");
		run("frames 1");
		ZombieGameObject zgo = z.avatar.GetComponent<ZombieGameObject>();
		z.ownerPlayer = player.uid + 1;		// another peer owns it
		zgo.aiState = eAIState.Ais_Attacking;
		ZombieUpdateNetMsg m = new ZombieUpdateNetMsg(zgo);
		// The message captured Attacking; switching the local state to Idle means only the packet
		// can bring Attacking back.
		zgo.aiState = eAIState.Ais_Idle;
		m.prepPacket();
		NetMsg.routeTakePacket(NetMsg.xmitData.Take(m.idx).ToArray(), new NetworkMessageInfo());
		run("frames 1");
		Assert.Equal(eAIState.Ais_Attacking, zgo.aiState);
	}

	[Fact]
	public void grassBentByHeightColoursEveryVertex()
	{
		GameObject prefab = Resources.Load("3dModels/foliage") as GameObject;
		Mesh blades = new Mesh();
		// Vertex heights are 0 and 0.5 with maxheight 0.5, so alpha runs 0 at the base to 1 at the
		// top, and red is 1 throughout.
		blades.vertices = new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 0.5f, 0), new Vector3(1, 0, 0), new Vector3(1, 0.5f, 0) };
		prefab.AddComponent<MeshFilter>().sharedMesh = blades;
		XmlDocument doc = new XmlDocument();
		doc.LoadXml("<grass name='tall' resource='3dModels/foliage' render='grass' bendmode='byheight' maxheight='0.5'/>");
		GrassDefinition g = new GrassDefinition(0, doc.DocumentElement);
		Color[] colors = g.grassClone.GetComponent<MeshFilter>().mesh.colors;
		Assert.Equal(new float[] { 1, 1, 1, 1 }, colors.Select(c => c.r));
		Assert.Equal(new float[] { 0, 1, 0, 1 }, colors.Select(c => c.a));
	}

	[Fact]
	public void theTreeColliderCheckPassesOverAPlayerOutsideTheLoadedBlocks()
	{
		enterSoloWorld();
		// 40 blocks east, outside every loaded block; the check must return without throwing.
		player.wp = new WorldPosition(player.wp, 40 * ScenarioBlock.BLOCK_SIZEF, 0, 0);
		Assert.Null(Scenario.Singleton.findScenarioBlock(player.wp));
		Scenario.Singleton.checkSomeTreeColliders();
	}

	[Fact]
	public void aWaypointUpstairsMapsToWorldAndBackAtItsHeight()
	{
		enterSoloWorld();
		Building b = makeBuilding(Scenario.Singleton.findOrCreateScenarioBlock(8, 8).getWorldPositionOfCenter(), 30);
		Vector3 upstairs = new Vector3(2, 3, -1);
		WorldPosition w = b.toWorldCoords(upstairs);
		// A turn about y leaves the height alone, so the waypoint is 3 above the building.
		Assert.Equal(b.wp.y + 3, w.y, 3);
		Vector3 back = b.toRelativeCoords(w);
		Assert.Equal(upstairs.x, back.x, 3);
		Assert.Equal(upstairs.y, back.y, 3);
		Assert.Equal(upstairs.z, back.z, 3);

		// The same after the building is turned by a network update.
		WorldPosition at = b.wp;
		Quaternion turned = Quaternion.Euler(0, 120, 0);
		Vector3 still = Vector3.zero;
		b.updateFromNet(ref at, ref turned, ref still, new NetworkMessageInfo());
		back = b.toRelativeCoords(b.toWorldCoords(upstairs));
		Assert.Equal(upstairs.x, back.x, 3);
		Assert.Equal(upstairs.z, back.z, 3);
	}

	[Fact]
	public void aRouteGoesRoundAWindowWhenThatIsCheaper()
	{
		WaypointSet s = new WaypointSet();
		s.addWaypoint(1, Vector3.zero);
		s.addWaypoint(2, new Vector3(1, 0, 0));
		s.addWaypoint(3, new Vector3(1, 0, 10));
		s.addWaypoint(4, new Vector3(0, 0, 5));
		s.addWaypointLinkPair(1, 2, eWaypointLinkType.eWaypointLinkType_None, 1);
		s.addWaypointLinkPair(2, 3, eWaypointLinkType.eWaypointLinkType_Window, 1);
		s.addWaypointLinkPair(1, 4, eWaypointLinkType.eWaypointLinkType_None, 1);
		s.addWaypointLinkPair(4, 3, eWaypointLinkType.eWaypointLinkType_None, 1);
		s.solveAllRoutes();
		// From 3 towards 1: the window and then 1 m, or two open 5 m stretches.
		Assert.Equal(4, s.waypoints[3].routesToOtherWaypoints[1]);
	}

	[Fact]
	public void anotherWorldDoesNotGetTheLastWorldsObjects()
	{
		enterSoloWorld("first", "seed1");
		WorldObject old = WorldObject.all.Values.First(o => !o.isPlayer && !o.isRoad);
		WorldSetupMenu.activateGUI();
		run("frames 1");
		int nameField = GUIHost.Controls.First(c => c.kind == "TextField").index;
		// The seed field is two control indices after the name field.
		run("type " + nameField + " second", "type " + (nameField + 2) + " seed2", "click Create");
		// A new object made with the old uid in the new world must be a new instance.
		WorldObject made = WorldObjectFactory.makeWorldObject(old.uid, old.entity.entityName, player.wp, Quaternion.identity, old.grp);
		Assert.NotSame(old, made);
	}
}
