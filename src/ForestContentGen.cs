/*
 * Fills forest blocks. The far pass is skipped entirely when doForests is off. Otherwise it may
 * queue a cabin, decorates roads and scatters trees from a category chosen by the block's biome.
 * The near pass only turns road reservations into roads.
 */
using UnityEngine;

public class ForestContentGen : ContentGen {
	public ForestContentGen() {
		m_genId = eContentGenType.CGen_Forest;
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
		if (!ContentGen.doForests) {
			return;
		}

		int woodCount = 20; // generate anyway to use rand calls
		// The seed is a constant plus the block coordinates rather than blk.seed, so a block at
		// the same coordinates gets the same forest in every world.
		RandomGenerator rand = new RandomGenerator(43721ul, blk.m_x, blk.m_z);
		if (rand.percent(50)) {
			// Half the blocks get a 50 by 50 cabin lot at the block center with a random heading.
			WorldRect wr = new WorldRect(blk.vp.m_world.x, blk.vp.m_world.z, 50, 50, rand.nextFloatInRange(-180f, 180f), eWorldRectUseFlags.WorldRectUseFlag_Cabin);
			blk.pushToFarWorkList(new BuildingContentGen(wr, eBuildingType.BLDGT_Cabin));
		}
		decorateRoads(blk, rand);
		string nm = "mixed_category";
		// Aspen, pine and maple each get their own category. Any other biome, mixed forest
		// included, keeps mixed_category.
		switch (blk.vp.m_biome) {
		case eTerrainBiome.Biome_AspenForest:
			nm = "aspen_category";
			break;
		case eTerrainBiome.Biome_PineForest:
			nm = "pine_category";
			break;
		case eTerrainBiome.Biome_MapleForest:
			nm = "maple_category";
			break;
		}
		placeSeriesOfInVoronoi(player, woodCount, nm, blk, rand, eWorldObjectGroup.eWorldObjectGroup_FarStatic);
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {
		makeRoadReservationsIntoSPRoads(blk);
		if (!ContentGen.doForests) {
			return;
		}
	}

	//---------------------------------------------------------------------------------------------------------------------------------
}
