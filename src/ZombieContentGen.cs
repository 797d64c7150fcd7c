/*
 * Spawns zombies on a block during the near pass only: it draws a count from the block's range,
 * places each zombie at a clumped random spot, and makes it slow or medium.
 */
using UnityEngine;

public class ZombieContentGen : ContentGen
{
		public ZombieContentGen() {
		  m_genId = eContentGenType.CGen_Zombie;      
		}

		public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
		}
    
		public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {  
       
      if(!ContentGen.doZombies) 
        return;
      
      // Seeded from the block seed and position, so the same block gives the same count and spots.
      RandomGenerator R = new RandomGenerator(blk.seed, blk.m_x*99417, blk.m_z*4115);
      int zombieCount = R.nextInRange(blk.vp.m_zombiesPerSqKmLow, blk.vp.m_zombiesPerSqKmHigh+1);
      WorldRect sblkRect = new WorldRect(blk);
      
      // Integer division, so a draw of 25 becomes 8, while 10 or fewer stays as drawn.
      if(zombieCount > 10) {
       zombieCount /= 3;
      }
      
      try {
       for(int k=0; k < zombieCount; k++) {
          WorldPosition wp = sblkRect.randomPositionInRectangle(R, true, eDistributionStyle.DistribStyle_ClumpyDistributionKm);
          wp.y += 2.0f + R.nextFloatInRange(0f, 15f);  
          spawnZombie(R, wp, false);
       }
      } catch {
        // An exception ends the loop, and zombies made before it stay.
        DebugConsole.LogError("Zombie gen failed.");
      }
		}                                                                       
    
    public static WorldObject spawnZombie(RandomGenerator gen, WorldPosition wp, bool forceSlow) {
  		eZombieType ztype = eZombieType.Zed_Medium;
  		
		int x=gen.nextInRange(0, 100+1);
		// A draw below 30, or forceSlow, gives a slow zombie; every other draw gives a medium one.
		if((x<30) || (forceSlow == true)) 
		  ztype = eZombieType.Zed_Slow;		
      WorldObject wobj = new Zombie(WorldObject.getNextUid(), ztype, wp, gen.randomPlanarRotation());	
		wobj.ensureInScenarioBlock();
      return wobj;
    }  // spawnZombie    

}
