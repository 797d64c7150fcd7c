/*
 * Lays out town content on a scenario block in two passes. The far pass claims the block as the
 * neighborhood, makes sure its usage reservations exist, and hands each reserved lot to
 * generateForALot. The near pass claims the block the same way and turns its road reservations
 * into roads. generateForALot chooses by the lot's use flag: houses, small stores and offices
 * queue a BuildingContentGen on both the far and near work lists, a water tower is placed at once,
 * and a small park is filled from a seeded generator when forests are on.
 */
using UnityEngine;

public class TownContentGen : ContentGen
{
		public TownContentGen() {
		  m_genId = eContentGenType.CGen_Town;      
		}

		public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
        // The neighborhood block is shared with SuburbanContentGen, so whichever generator reaches
        // a block first makes it the single neighborhood when onlyOneNeighborhood is set.
        if((SuburbanContentGen.neighborhoodBlock != null) && (SuburbanContentGen.neighborhoodBlock != blk) && (ContentGen.onlyOneNeighborhood == true)) {
          return;  // don't do more than one      
        }                    
        // The claim is made before the doTown check, so the block is held as the neighborhood even
        // when doTown is off.
        SuburbanContentGen.neighborhoodBlock = blk;  // ugly, but true nonetheless
      
        if(!ContentGen.doTown) {
          return;
        }
  
        // The reservations are built here if needed, since the loop below reads them directly.
        blk.vp.ensureGenerateReservations();
        
        foreach(WorldRect r in blk.vp.m_usageReservations) {
            generateForALot(blk, player, r); 
        } // for
		}                                  
    
		public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {        
        if((SuburbanContentGen.neighborhoodBlock != null) && (SuburbanContentGen.neighborhoodBlock != blk) && (ContentGen.onlyOneNeighborhood == true)) {
          return;  // don't do more than one      
        }                    
        SuburbanContentGen.neighborhoodBlock = blk;  // ugly, but true nonetheless
                                  
        if(!ContentGen.doTown) {
          return;
        }           
        makeRoadReservationsIntoSPRoads(blk);
		}                                  
  
    
  
    public void generateForALot(ScenarioBlock blk, TDLPlayer player, WorldRect r) {     
    
       // A lot whose flag matches none of these branches, or a small park while doForests is off,
       // gets nothing.
       if(r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_House) {
        blk.pushToFarWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_House));
        blk.pushToNearWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_House));
        
       } else if(r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_Swerts) {
        blk.pushToFarWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_SmallStore));
        blk.pushToNearWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_SmallStore));
        
       } else if(r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_Office) {
        blk.pushToFarWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_Offices));
        blk.pushToNearWorkList(new BuildingContentGen(r, eBuildingType.BLDGT_Offices));
        
       } else if(r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_WaterTower) {
         string asset="prop_watertower_modern";
         WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), asset, r.getCenterWorldPosition(), r.getRotationQuat(), eWorldObjectGroup.eWorldObjectGroup_NearStatic, 0f);     
         
       } else if((r.m_useFlag == eWorldRectUseFlags.WorldRectUseFlag_ParkSmall) && (ContentGen.doForests)) {
        // Seeding from the block seed and the lot's scaled position gives the same park layout for
        // the same block seed and lot.
        RandomGenerator R = new RandomGenerator(blk.seed, r.m_x*985431, r.m_z * 99741);
        placeSeriesOfInWorldRect(player, 20, "mixed_category", r, R, eWorldObjectGroup.eWorldObjectGroup_NearStatic);
       }
    }

}
