/*
 * Scatters rocks from the rockland category: 15 over the block's rect in the far pass and 2000
 * over its Voronoi cell in the near pass. Both passes seed the same constant-plus-coordinates
 * generator. The near pass therefore starts from the sequence that the far pass first hands to
 * decorateRoads.
 */
using UnityEngine;

public class RocklandContentGen : ContentGen {
	public RocklandContentGen() {
		m_genId = eContentGenType.CGen_Rockland;
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
		int woodCount = 15; // generate anyway to use rand calls
		RandomGenerator rand = new RandomGenerator(43321ul, blk.m_x, blk.m_z);
		decorateRoads(blk, rand);
		WorldRect wr = new WorldRect(blk);
		placeSeriesOfInWorldRect(player, woodCount, "rockland_category", wr, rand, eWorldObjectGroup.eWorldObjectGroup_FarStatic);
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {
		makeRoadReservationsIntoSPRoads(blk);
		int woodCount = 2000;
		// blk.seed plays no part here, so the rock layout depends only on the block coordinates.
		RandomGenerator rand = new RandomGenerator(43321ul, blk.m_x, blk.m_z);
		placeSeriesOfInVoronoi(player, woodCount, "rockland_category", blk, rand, eWorldObjectGroup.eWorldObjectGroup_NearStatic);
	}

	//---------------------------------------------------------------------------------------------------------------------------------
}
