/*
 * Turns suburban blocks into lots. When onlyOneNeighborhood is set, the first block to run either
 * pass claims neighborhoodBlock, and any other block then returns early. The claim is taken even
 * when doSuburban is off. The near pass ensures reservations and terrain altitudes, lays roads,
 * then hands each usage reservation to generateForALot, which queues buildings or places props
 * according to the lot's use flag.
 */
using UnityEngine;

public class SuburbanContentGen : ContentGen {
    public SuburbanContentGen() {
        m_genId = eContentGenType.CGen_Suburban;
    }

    //---------------------------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// The block that holds the one neighborhood when onlyOneNeighborhood is set; both its far and
    /// its near pass run. Scenario.Destroy clears it for the next world.
    /// </summary>
    public static ScenarioBlock neighborhoodBlock = null;

    public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
        // only one neighborhood per scenario file ensure parse order then....
        if (neighborhoodBlock != null && neighborhoodBlock != blk && ContentGen.onlyOneNeighborhood) {
            return;
        } else {
            neighborhoodBlock = blk;
        }
        if (!ContentGen.doSuburban) {
            return;
        }
    }

    //---------------------------------------------------------------------------------------------------------------------------------

    public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {
        // only one neighborhood per scenario file ensure parse order then....
        if (neighborhoodBlock != null && neighborhoodBlock != blk && ContentGen.onlyOneNeighborhood) {
            return;
        } else {
            neighborhoodBlock = blk;
        }
        if (!ContentGen.doSuburban) {
            return;
        }

        //This call only once. Should not be needed in antoher place.
        blk.vp.ensureGenerateReservations();
        blk.ensureTerrainAltitudesAreValid(); // we moved the sbrk in SBRK_SCENARIO_PARSING
        makeRoadReservationsIntoSPRoads(blk);

        // Lots are handled in list order, after the reservation, altitude and road calls above
        // have run.
        foreach (WorldRect r in blk.vp.m_usageReservations) {
            generateForALot(blk, player, r);
        }
    }

    //---------------------------------------------------------------------------------------------------------------------------------

    private void generateForALot(ScenarioBlock blk, TDLPlayer player, WorldRect r) {
        // Houses and small stores are queued on both the far and the near list. Water towers are
        // placed at once, parks get trees only when doForests is on, and any other flag adds
        // nothing.
        if (r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_House) {
            blk.pushToFarWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_House));
            blk.pushToNearWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_House));
        } else if (r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_Swerts) {
            blk.pushToFarWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_SmallStore));
            blk.pushToNearWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_SmallStore));
        } else if (r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_WaterTower) {
            // Placed straight away at the lot center with the lot's rotation, into the near static
            // group.
            WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), "prop_watertower_modern", r.getCenterWorldPosition(),
                r.getRotationQuat(), eWorldObjectGroup.eWorldObjectGroup_NearStatic, 0f);
        } else if (r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_ParkSmall) {
            if (ContentGen.doForests) {
                // Seeded from blk.seed and the lot's x and z, so a park gets the same trees each
                // time. Large parks get 80 trees and small ones 20.
                RandomGenerator rand = new RandomGenerator(blk.seed, r.m_x * 985431d, (r.m_z * 99741d));
                placeSeriesOfInWorldRect(player, 20, "mixed_category", r, rand, eWorldObjectGroup.eWorldObjectGroup_NearStatic);
            }
        } else if (r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_ParkLarge) {
            if (ContentGen.doForests) {
                RandomGenerator rand = new RandomGenerator(blk.seed, r.m_x * 985431d, (r.m_z * 99741d));
                placeSeriesOfInWorldRect(player, 80, "mixed_category", r, rand, eWorldObjectGroup.eWorldObjectGroup_NearStatic);
            }
        }
    }

    //---------------------------------------------------------------------------------------------------------------------------------
}
