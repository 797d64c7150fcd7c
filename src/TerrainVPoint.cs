using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Voronoi point of one block index: a seed point placed at random in the middle part of the
/// block, with a heading, a zone (eVPointType) and a biome. The cell of a point is the area nearer
/// to it than to any other point. Everything comes from the world seed and the block index, so a
/// point is the same every time it is made.
/// </summary>
public class TerrainVPoint
{
	/// <summary>
	/// The point lies at least this far inside its block, so the cells around a spot are always
	/// among the 3x3 blocks around it.
	/// </summary>
	static readonly float VPOINT_BLOCK_MARGIN = 256f;

	static readonly float ROAD_EXTRUSION_WIDTH = 4f;
	static readonly float ROAD_POINT_SPACING = 40f;
	static readonly float LOT_SPACING = 30f;
	static readonly float LOT_WIDTH = 22f;
	static readonly float LOT_DEPTH = 26f;
	static readonly float LOT_BLOCK_MARGIN = 16f;

	/// <summary>
	/// Zones in rising order; the zone noise walks along this list.
	/// </summary>
	static readonly eVPointType[] ZONE_ORDER = {
		eVPointType.VPT_TERRAIN_SEA,
		eVPointType.VPT_TERRAIN_FLAT,
		eVPointType.VPT_TERRAIN_PLAINS,
		eVPointType.VPT_TERRAIN_FOOTHILLS,
		eVPointType.VPT_TERRAIN_HILLS,
		eVPointType.VPT_TERRAIN_MOUNTAIN,
		eVPointType.VPT_TERRAIN_PEAKS,
	};

	static Dictionary<uint, TerrainVPoint> points = new Dictionary<uint, TerrainVPoint>();

	public int m_bx;
	public int m_bz;
	public ulong m_seed;
	public WorldPosition m_world;
	public float m_rotationRad;
	public Quaternion m_rotQuat;
	public eVPointType m_type;
	public eTerrainBiome m_biome;
	public float m_altitudeMultiplier;
	public int m_zombiesPerSqKmLow;
	public int m_zombiesPerSqKmHigh;

	/// <summary>
	/// Lots of this point (House, Swerts, Office, WaterTower, ParkSmall, ParkLarge), made by
	/// ensureGenerateReservations; each lies inside this point's block and cell.
	/// </summary>
	public LinkedList<WorldRect> m_usageReservations = new LinkedList<WorldRect>();
	/// <summary>
	/// Roads of this point: one cluster of strips from the point to halfway to each neighbouring
	/// point it is joined to (the neighbour makes the other half), crossing at the point.
	/// </summary>
	public List<RoadCluster> m_roadReservations = new List<RoadCluster>();
	bool reservationsMade = false;

	TerrainVPoint(int bx, int bz)
	{
		m_bx = bx;
		m_bz = bz;
		m_seed = TerrainGenerator.hashSeed(TerrainGenerator.worldSeed, bx, bz);
		RandomGenerator r = new RandomGenerator(m_seed);

		float inner = ScenarioBlock.BLOCK_SIZEF - 2 * VPOINT_BLOCK_MARGIN;
		m_world = new WorldPosition(Scenario.BlockIndexToWorldDistance(bx) + VPOINT_BLOCK_MARGIN + r.nextReal() * inner, 0,
			Scenario.BlockIndexToWorldDistance(bz) + VPOINT_BLOCK_MARGIN + r.nextReal() * inner);
		m_rotationRad = r.nextFloatInRange(0f, 2f * Mathf.PI);
		m_rotQuat = Quaternion.Euler(0, m_rotationRad * Mathf.Rad2Deg, 0);

		// Zone: the zone noise picks one of the zones the config defines, in rising order.
		List<eVPointType> zoneTypes = new List<eVPointType>();
		foreach (eVPointType t in ZONE_ORDER) {
			if (ContentGenConfig.zones.ContainsKey(t)) {
				zoneTypes.Add(t);
			}
		}
		ZoneDefinition zone = null;
		if (zoneTypes.Count > 0) {
			m_type = zoneTypes[(int)(TerrainGenerator.zoneNoise01(bx, bz) * zoneTypes.Count)];
			zone = ContentGenConfig.zones[m_type];
		} else {
			m_type = eVPointType.VPT_TERRAIN_PLAINS;
		}
		m_altitudeMultiplier = (zone != null) ? zone.altitudeMultiplier : 1f;

		// Biome: one of the zone's choices, weighted by percent.
		ZoneBiomeAttrs attrs = (zone != null) ? zone.choices.chooseBiome(r) : null;
		if (attrs == null) {
			attrs = new ZoneBiomeAttrs();
		}
		m_biome = attrs.biome;
		m_zombiesPerSqKmLow = attrs.lowZeds;
		m_zombiesPerSqKmHigh = Math.Max(attrs.lowZeds, attrs.hiZeds);
	}

	public static TerrainVPoint findOrCreate(int xIdx, int zIdx)
	{
		uint key = Scenario.XZWorldIndexToCombinedKey(xIdx, zIdx);
		TerrainVPoint vp;
		if (!points.TryGetValue(key, out vp)) {
			vp = new TerrainVPoint(xIdx, zIdx);
			points[key] = vp;
		}
		return vp;
	}

	/// <summary>
	/// The point of the block that holds wp.
	/// </summary>
	public static TerrainVPoint findOrCreate(WorldPosition wp)
	{
		return findOrCreate(wp.xIdx(), wp.zIdx());
	}

	/// <summary>
	/// Forgets every point (the world seed changed).
	/// </summary>
	public static void clearAll()
	{
		points.Clear();
	}

	/// <summary>
	/// The point whose cell holds wp: the nearest of the points of the 3x3 blocks around it.
	/// </summary>
	public static TerrainVPoint findNearest(WorldPosition wp)
	{
		int bx = wp.xIdx();
		int bz = wp.zIdx();
		TerrainVPoint best = null;
		double bestD = double.MaxValue;
		for (int j = -1; j <= 1; j++) {
			for (int i = -1; i <= 1; i++) {
				TerrainVPoint p = findOrCreate(bx + i, bz + j);
				double d = p.m_world.distFlatToSquared(wp);
				if (d < bestD) {
					bestD = d;
					best = p;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// True when wp lies in this point's Voronoi cell.
	/// </summary>
	public bool containsPoint(WorldPosition wp)
	{
		return findNearest(wp) == this;
	}

	public eTerrainBiome getBiomeOfWorldPoint(WorldPosition wp)
	{
		return findNearest(wp).m_biome;
	}

	static bool isSettled(eTerrainBiome b)
	{
		return b == eTerrainBiome.Biome_Suburban || b == eTerrainBiome.Biome_Town || b == eTerrainBiome.Biome_City
			|| b == eTerrainBiome.Biome_FarmLand || b == eTerrainBiome.Biome_Prison;
	}

	/// <summary>
	/// Whether the points of two neighbouring blocks are joined by a road. Both points decide the
	/// same from the world seed and the pair, so each makes its half.
	/// </summary>
	static bool roadBetween(TerrainVPoint a, TerrainVPoint b)
	{
		if (a.m_biome == eTerrainBiome.Biome_Sea || b.m_biome == eTerrainBiome.Biome_Sea) {
			return false;
		}
		int pct = 35;
		if (isSettled(a.m_biome) && isSettled(b.m_biome)) {
			pct = 100;
		} else if (isSettled(a.m_biome) || isSettled(b.m_biome)) {
			pct = 70;
		}
		ulong h = TerrainGenerator.hashSeed(TerrainGenerator.worldSeed ^ 0x524f414453UL,
			Math.Min(a.m_bx, b.m_bx) * 3 + Math.Min(a.m_bz, b.m_bz), Math.Max(a.m_bx, b.m_bx) * 5 + Math.Max(a.m_bz, b.m_bz) * 7);
		return (int)(h % 100) < pct;
	}

	/// <summary>
	/// Makes the roads and, for suburban, town and city points, the lots along them. Runs once;
	/// later calls do nothing.
	/// </summary>
	public void ensureGenerateReservations()
	{
		if (reservationsMade) {
			return;
		}
		reservationsMade = true;

		RandomGenerator r = new RandomGenerator(m_seed ^ 0x4c4f5453UL);
		RoadCluster cluster = new RoadCluster();
		List<Vector2[]> segments = new List<Vector2[]>();	// road centre lines, relative to m_world
		int[,] dirs = { { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 } };
		for (int i = 0; i < 4; i++) {
			TerrainVPoint n = findOrCreate(m_bx + dirs[i, 0], m_bz + dirs[i, 1]);
			if (!roadBetween(this, n)) {
				continue;
			}
			Vector2 to = new Vector2((float)(n.m_world.x - m_world.x), (float)(n.m_world.z - m_world.z)) * 0.5f;
			int steps = Mathf.Max(1, Mathf.CeilToInt(to.magnitude / ROAD_POINT_SPACING));
			for (int s = 0; s <= steps; s++) {
				Vector2 p = to * ((float)s / steps);
				cluster.m_points.Add(new RoadPoint(m_world.x + p.x, m_world.z + p.y, ROAD_EXTRUSION_WIDTH, s < steps));
			}
			segments.Add(new Vector2[] { Vector2.zero, to });
		}
		if (segments.Count >= 3) {
			cluster.m_intersections.Add(new RoadIntersection(m_world.x, m_world.z, ROAD_EXTRUSION_WIDTH * 3, ROAD_EXTRUSION_WIDTH * 3, m_rotationRad));
		}
		if (cluster.m_points.Count > 0) {
			m_roadReservations.Add(cluster);
		}

		if (m_biome != eTerrainBiome.Biome_Suburban && m_biome != eTerrainBiome.Biome_Town && m_biome != eTerrainBiome.Biome_City) {
			return;
		}
		bool waterTowerDone = false;
		foreach (Vector2[] seg in segments) {
			Vector2 dir = seg[1].normalized;
			Vector2 perp = new Vector2(dir.y, -dir.x);
			float len = seg[1].magnitude;
			for (float t = LOT_SPACING; t < len - LOT_WIDTH * 0.5f; t += LOT_SPACING) {
				for (int side = -1; side <= 1; side += 2) {
					eWorldRectUseFlags use = chooseLotUse(r, ref waterTowerDone);
					float depth = (use == eWorldRectUseFlags.WorldRectUseFlag_ParkLarge) ? LOT_DEPTH * 2 : LOT_DEPTH;
					Vector2 c = dir * t + perp * (side * (ROAD_EXTRUSION_WIDTH + 6f + depth * 0.5f));
					// The lot's +z side (its front) faces the road.
					Vector2 face = perp * (-side);
					WorldRect lot = new WorldRect(m_world.x + c.x, m_world.z + c.y, LOT_WIDTH, depth, Mathf.Atan2(face.x, face.y), use);
					if (use != eWorldRectUseFlags.WorldRectUseFlag_Empty && lotFits(lot)) {
						m_usageReservations.AddLast(lot);
					}
				}
			}
		}
	}

	eWorldRectUseFlags chooseLotUse(RandomGenerator r, ref bool waterTowerDone)
	{
		int p = r.nextInRange(0, 100);
		if (!waterTowerDone && p < 3) {
			waterTowerDone = true;
			return eWorldRectUseFlags.WorldRectUseFlag_WaterTower;
		}
		if (m_biome == eTerrainBiome.Biome_Suburban) {
			if (p < 75) return eWorldRectUseFlags.WorldRectUseFlag_House;
			if (p < 80) return eWorldRectUseFlags.WorldRectUseFlag_Swerts;
			if (p < 88) return eWorldRectUseFlags.WorldRectUseFlag_ParkSmall;
			if (p < 91) return eWorldRectUseFlags.WorldRectUseFlag_ParkLarge;
		} else {
			if (p < 50) return eWorldRectUseFlags.WorldRectUseFlag_House;
			if (p < 65) return eWorldRectUseFlags.WorldRectUseFlag_Swerts;
			if (p < (m_biome == eTerrainBiome.Biome_City ? 92 : 80)) return eWorldRectUseFlags.WorldRectUseFlag_Office;
			if (p < 88) return eWorldRectUseFlags.WorldRectUseFlag_ParkSmall;
			if (m_biome == eTerrainBiome.Biome_City && p < 97) return eWorldRectUseFlags.WorldRectUseFlag_GroceryStore;
		}
		return eWorldRectUseFlags.WorldRectUseFlag_Empty;
	}

	/// <summary>
	/// A lot is kept when it lies inside this point's block (with a margin) and cell, clear of the
	/// roads and of the lots kept before it.
	/// </summary>
	bool lotFits(WorldRect lot)
	{
		double x0 = Scenario.BlockIndexToWorldDistance(m_bx) + LOT_BLOCK_MARGIN;
		double z0 = Scenario.BlockIndexToWorldDistance(m_bz) + LOT_BLOCK_MARGIN;
		double x1 = Scenario.BlockIndexToWorldDistance(m_bx + 1) - LOT_BLOCK_MARGIN;
		double z1 = Scenario.BlockIndexToWorldDistance(m_bz + 1) - LOT_BLOCK_MARGIN;
		for (int k = 0; k < 4; k++) {
			WorldPosition c = lot.pointRectRelativeToWorld((k & 1) == 0 ? -lot.m_wHalf : lot.m_wHalf, (k & 2) == 0 ? -lot.m_hHalf : lot.m_hHalf, false);
			if (c.x < x0 || c.x >= x1 || c.z < z0 || c.z >= z1) {
				return false;
			}
			if (roadDistance(c) < ROAD_EXTRUSION_WIDTH + 2f) {
				return false;
			}
		}
		if (!lot.isInside(this) || roadDistance(lot.getCenterWorldPosition()) < ROAD_EXTRUSION_WIDTH + 2f) {
			return false;
		}
		foreach (WorldRect other in m_usageReservations) {
			if (lot.isAnyPartInsideRect(other) || other.isAnyPartInsideRect(lot) || lot.isCenterInsideRect(other)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Planar distance from wp to the nearest road centre line of this point.
	/// </summary>
	float roadDistance(WorldPosition wp)
	{
		float best = float.MaxValue;
		foreach (RoadCluster rc in m_roadReservations) {
			for (int i = 0; i + 1 < rc.m_points.Count; i++) {
				RoadPoint a = rc.m_points[i];
				if (!a.connected) {
					continue;
				}
				RoadPoint b = rc.m_points[i + 1];
				Vector2 ab = new Vector2((float)(b.x - a.x), (float)(b.z - a.z));
				Vector2 ap = new Vector2((float)(wp.x - a.x), (float)(wp.z - a.z));
				float t = Mathf.Clamp01(Vector2.Dot(ap, ab) / Mathf.Max(ab.sqrMagnitude, 0.0001f));
				best = Mathf.Min(best, (ap - ab * t).magnitude);
			}
		}
		return best;
	}

	public override string ToString()
	{
		return "VP(" + m_bx + "," + m_bz + ") " + m_type + " " + m_biome;
	}
}
