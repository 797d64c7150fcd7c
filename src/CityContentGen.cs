/*
 * Fills a city block with content from its vp's reservations, in two passes. The far pass walks
 * each reserved lot by use flag. Building lots are queued on the block's far work list as building
 * generators. A water tower is placed at once. Park lots get random trees when forests are
 * enabled. Lots with any other flag stay empty. The near pass turns the reserved road clusters
 * into roads.
 */
using UnityEngine;

/// <summary>
/// City blocks: the far pass turns the vp's reserved lots into buildings (offices, grocery stores,
/// small stores, houses), a water tower or park trees; the near pass makes the roads.
/// </summary>
public class CityContentGen : ContentGen {
	public CityContentGen() {
		m_genId = eContentGenType.CGen_City;
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
		// This runs before m_usageReservations is read, as every reader of the vp's reservations
		// in these files does.
		blk.vp.ensureGenerateReservations();
		foreach (WorldRect r in blk.vp.m_usageReservations) {
			generateForALot(blk, player, r);
		}
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {
		// A cluster that already has a road at its position is skipped, so running this pass again
		// makes no duplicate roads.
		makeRoadReservationsIntoSPRoads(blk);
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	private void generateForALot(ScenarioBlock blk, TDLPlayer player, WorldRect r) {
		if (r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_Office) {
			// The building is not made here; the block runs the queued generator later from its
			// far work list.
			blk.pushToFarWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_Offices));
		} else if (r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_GroceryStore) {
			blk.pushToFarWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_GroceryStore));
		} else if (r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_Swerts) {
			blk.pushToFarWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_SmallStore));
		} else if (r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_House) {
			blk.pushToFarWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_House));
		} else if (r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_WaterTower) {
			WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), "prop_watertower_modern", r.getCenterWorldPosition(),
				r.getRotationQuat(), eWorldObjectGroup.eWorldObjectGroup_NearStatic, 0f);
		} else if (r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_ParkSmall || r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_ParkLarge) {
			if (ContentGen.doForests) {
				// The seed comes from the block seed and the lot's x and z, so a lot draws the
				// same trees each time it is generated.
				RandomGenerator rand = new RandomGenerator(blk.seed, r.m_x * 985431d, r.m_z * 99741d);
				// These are draws, not trees: a draw on a used grid cell, or whose category
				// resolves to "none", places nothing.
				int n = r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_ParkLarge ? 80 : 20;
				placeSeriesOfInWorldRect(player, n, "mixed_category", r, rand, eWorldObjectGroup.eWorldObjectGroup_NearStatic);
			}
		}
	}
}
