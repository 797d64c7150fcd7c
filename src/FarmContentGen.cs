/*
 * Builds a farmstead on one terrain block in two passes. The far pass places the barn and silos
 * and marks an 80 by 80 area in the use grid. The near pass adds props, queues a house or cabin,
 * and sows two crop fields that skip any grid cell already flagged. Each pass seeds its own
 * RandomGenerator from the block seed and coordinates. The same block therefore gets the same farm
 * every time, as long as the sequence of rand calls is left unchanged.
 */
using UnityEngine;

public class FarmContentGen : ContentGen {
	public FarmContentGen() {
		m_genId = eContentGenType.CGen_Farm;
	}
	/// <summary>
	/// Rows are crop types. The near pass reads column 0 as the plant sown in the field and column
	/// 3 as the item scattered now and then; an empty string means no item.
	/// </summary>
	private static string[,] g_farmCropTable =
	{
		{"foliage_wheat", "foliage_field_wheat", "foliage_field_wheat_far", ""},
		{"foliage_soybean", "foliage_field_soybean", "foliage_field_soybean_far", ""},
		{"foliage_corn_stalks", "foliage_field_corn_stalks", "foliage_field_cornstalk_far", "item_food_corn"},
		{"foliage_cabbage_leaves", "foliage_field_cabbage_leaves", "foliage_field_cabbage_leaves_far", "item_food_cabbage"}
	};
	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
		// These multipliers differ from the near pass, so far and near draw different sequences
		// for the same block.
		RandomGenerator rand = new RandomGenerator(blk.seed, blk.m_x * 99831, (blk.m_z * 9981));
		WorldPosition cp = new WorldPosition(blk.vp.m_world);
		simpleGameObject(player, cp, blk.vp.m_rotQuat, 100, 0, 100, 0, "barn_old", eWorldObjectGroup.eWorldObjectGroup_FarStatic);

		// Mark the entire block, so no one else will try to plop something
		WorldRect wr = new WorldRect(blk.vp.m_world.x, blk.vp.m_world.z, 80, 80, blk.vp.m_rotationRad, eWorldRectUseFlags.WorldRectUseFlag_House);
		Scenario.Singleton.setUseGrid(wr);
		decorateRoads(blk, rand);
		simpleGameObject(player, cp, blk.vp.m_rotQuat, 70, 0, 70, 0, "silo_grain", eWorldObjectGroup.eWorldObjectGroup_FarStatic);
		// A second silo appears half the time, jittered by up to 5 units in x.
		if (rand.percent(50)) {
			simpleGameObject(player, cp, blk.vp.m_rotQuat, 70 + rand.nextFloatInRange(-5, 5), 0, 55, 0, "silo_grain", eWorldObjectGroup.eWorldObjectGroup_FarStatic);
		}
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {
		RandomGenerator rand = new RandomGenerator(blk.seed, blk.m_x * 99211, (blk.m_z * 48611));
		makeRoadReservationsIntoSPRoads(blk); // are near only

		WorldPosition cp = new WorldPosition(blk.vp.m_world);

		// Places 8 to 20 bales at almost one spot, each 0.1 further back in z; for example, the
		// bale with index 9 sits at z = 69.1.
		int numHayBailes = rand.nextInRange(8, 20);
		for (int index = 0; index < numHayBailes; index++) {
			simpleGameObject(player, cp, blk.vp.m_rotQuat, 80, 0, 70 - (index * 0.1f), 0, "prop_hay_bale_box", eWorldObjectGroup.eWorldObjectGroup_NearDynamic);
		}

		numHayBailes = rand.nextInRange(15, 20);
		for (int index = 0; index < numHayBailes; index++) {
			WorldPosition p = new WorldPosition(cp, ContentGen.randomPlanarRot(rand), 80, 0, 80 - (index * 0.1f), true);
			ContentGen.randomWoodBoard(player, p, 3, index);
		}

		// This lot rect is not written to the use grid here. A 5% roll queues a cabin, otherwise a
		// house, on the block's near work list.
		WorldRect wr = new WorldRect(cp.x, cp.z, 64, 64, blk.vp.m_rotationRad, eWorldRectUseFlags.WorldRectUseFlag_House);
		if (rand.percent(5)) {
			blk.pushToNearWorkList(new BuildingContentGen(wr, eBuildingType.BLDGT_Cabin));
		} else {
			blk.pushToNearWorkList(new BuildingContentGen(wr, eBuildingType.BLDGT_House));
		}
		simpleGameObject(player, cp, blk.vp.m_rotQuat, 34, 0, 0, 0, "prop_mailbox_home", eWorldObjectGroup.eWorldObjectGroup_NearStatic);

		if (rand.percent(2)) {
			simpleGameObject(player, cp, blk.vp.m_rotQuat, 34, 0, -1, 0, "prop_realestatesign", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
		}

		// yard defs
		string nm = CategoryReader.resolveName("mixed_category");
		if (nm != "none") simpleGameObject(player, cp, blk.vp.m_rotQuat, 0, 0, 30, 0, nm, eWorldObjectGroup.eWorldObjectGroup_NearStatic);
		nm = CategoryReader.resolveName("mixed_category");
		if (nm != "none") simpleGameObject(player, cp, blk.vp.m_rotQuat, -20, 0, 30, 0, nm, eWorldObjectGroup.eWorldObjectGroup_NearStatic);
		nm = CategoryReader.resolveName("mixed_category");
		if (nm != "none") simpleGameObject(player, cp, blk.vp.m_rotQuat, -10, 0, 13, 0, nm, eWorldObjectGroup.eWorldObjectGroup_NearStatic);
		nm = CategoryReader.resolveName("mixed_category");
		if (nm != "none") simpleGameObject(player, cp, blk.vp.m_rotQuat, -15, 0, -15, 0, nm, eWorldObjectGroup.eWorldObjectGroup_NearStatic);

		// Picks a row of the crop table. The same draw supplies both the plant and the item for
		// the first field.
		int ctype = rand.nextInRange(0, g_farmCropTable.GetLength(0));
		string fieldCrop = g_farmCropTable[ctype, 0];
		string fieldCropSeed = g_farmCropTable[ctype, 3];
		bool isWheat = fieldCrop.IndexOf("wheat") >= 0;

		int fieldCropStep = 3;
		if (ContentGen.doCrops) {
			WorldRect fields = new WorldRect(cp.x, cp.z, 600, 600, blk.vp.m_rotationRad, eWorldRectUseFlags.WorldRectUseFlag_Empty);
			int fieldStart = 20;
			int fieldEnd = 300;
			// Rows 20, 23, ... 299 and columns -300 to 297 in steps of 3 give up to 94 × 200 =
			// 18,800 candidate spots, each jittered by up to 1 unit along the column.
			for (int row = fieldStart; row < fieldEnd; row += fieldCropStep) {
				for (int col = -fieldEnd; col < fieldEnd; col += fieldCropStep) {
					WorldPosition crop = fields.pointRectRelativeToWorld(col + rand.nextFloatInRange(-1, 1), row, true);

					// see if we overran the first crop row
					if (crop.y > 0 && blk.vp.containsPoint(crop) && !Scenario.Singleton.getGridFlag(crop)) {
						// About 1% of wheat spots become a round hay bale. Otherwise, when the row
						// has an item, drawing the single value 4 from the 0 to 200 range swaps it
						// in, roughly 1 spot in 200.
						if (isWheat && rand.percent(1)) {
							simpleGameObject(player, crop, randomPlanarRot(rand), 0, "prop_hay_bale_round", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
						} else if (fieldCropSeed.Length > 0 && rand.nextInRange(0, 200) == 4) {
							simpleGameObject(player, crop, randomPlanarRot(rand), 0, fieldCropSeed, eWorldObjectGroup.eWorldObjectGroup_NearStatic);
						} else {
							if (isWheat) // lift the stalks 25 cm to stop clipping hell
								crop.y += 0.25f;
							simpleGameObject(player, crop, randomPlanarRot(rand), 0, fieldCrop, eWorldObjectGroup.eWorldObjectGroup_NearStatic);
						}
					}
				}
			}

			// The second field re-rolls the plant, and hay bales appear only if a coin flip also
			// passes. fieldCropSeed still holds the first roll's item.
			ctype = rand.nextInRange(0, g_farmCropTable.GetLength(0));
			fieldCrop = g_farmCropTable[ctype, 0];
			isWheat = rand.percent(50) && fieldCrop.IndexOf("wheat") >= 0;
			for (int row = fieldStart; row < fieldEnd; row += fieldCropStep) {
				for (int col = -fieldEnd; col < fieldEnd; col += fieldCropStep) {
					// Mirrors the first field onto negative rows, jitters along the row instead of
					// the column, and places into the near dynamic group.
					WorldPosition crop = fields.pointRectRelativeToWorld(col, -row + rand.nextFloatInRange(-1, 1), true);
					
					// see if we overran the first crop row
					if (crop.y > 0 && blk.vp.containsPoint(crop) && !Scenario.Singleton.getGridFlag(crop)) {
						if (isWheat && rand.percent(1)) {
							// Bales in this field are raised 2 units.
							simpleGameObject(player, crop + new Vector3(0, 2, 0), randomPlanarRot(rand), 0, "prop_hay_bale_round", eWorldObjectGroup.eWorldObjectGroup_NearDynamic);
						} else if (fieldCropSeed.Length > 0 && rand.nextInRange(0, 200) == 4) {
							simpleGameObject(player, crop, randomPlanarRot(rand), 0, fieldCropSeed, eWorldObjectGroup.eWorldObjectGroup_NearDynamic);
						} else {
							simpleGameObject(player, crop, randomPlanarRot(rand), 0, fieldCrop, eWorldObjectGroup.eWorldObjectGroup_NearDynamic);
						}
					}
				}
			}
		}
		if (ContentGen.doForests) {
			// Adds one to five more picks from the mixed category, spread over the block's Voronoi
			// cell.
			placeSeriesOfInVoronoi(player, rand.nextInRange(1, 5), "mixed_category", blk, rand, eWorldObjectGroup.eWorldObjectGroup_NearStatic);
		}
	}
}
