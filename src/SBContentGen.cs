/*
 * Sets up each block. It picks the generator type for the block's biome and queues one fresh copy
 * on the far work queue and one on the near queue. It always adds a zombie generator to the near
 * queue, and it places transmission towers on every third row of blocks. It carries no state, so
 * store and load write and read nothing.
 */
using UnityEngine;

public class SBContentGen : ContentGen {
	public SBContentGen() {
		m_genId = eContentGenType.CGen_SBSetup;
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	private static readonly int POWER_TOWER_MODULUS = 3;
	/// <summary>
	/// Three spacings add up to about 1024; towers sit at corner x + 30, 371.33 and 712.67.
	/// </summary>
	private static readonly double POWER_TOWER_SPACE = 341.3333;
    private static readonly int POWER_TOWER_COUNT = 3;
    private static readonly float POWER_TOWER_OFFSET = 30;

    //---------------------------------------------------------------------------------------------------------------------------------

    public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
		// All four forest biomes map to the same forest generator. A biome not listed in this
		// chain gets only the zombie generator.
		if(blk.vp.m_biome == eTerrainBiome.Biome_AspenForest) {
			blk.farWorkQueue.Enqueue(new ForestContentGen());
			blk.nearWorkQueue.Enqueue(new ForestContentGen());
		}
		else if (blk.vp.m_biome == eTerrainBiome.Biome_MixedForest) {
			blk.farWorkQueue.Enqueue(new ForestContentGen());
			blk.nearWorkQueue.Enqueue(new ForestContentGen());

		} else if (blk.vp.m_biome == eTerrainBiome.Biome_PineForest) {
			blk.farWorkQueue.Enqueue(new ForestContentGen());
			blk.nearWorkQueue.Enqueue(new ForestContentGen());
		} else if (blk.vp.m_biome == eTerrainBiome.Biome_MapleForest) {
			blk.farWorkQueue.Enqueue(new ForestContentGen());
			blk.nearWorkQueue.Enqueue(new ForestContentGen());
		} else if (blk.vp.m_biome == eTerrainBiome.Biome_FarmLand) {
			blk.farWorkQueue.Enqueue(new FarmContentGen());
			blk.nearWorkQueue.Enqueue(new FarmContentGen());
		} else if (blk.vp.m_biome == eTerrainBiome.Biome_Prison) {
			blk.farWorkQueue.Enqueue(new PrisonContentGen());
			blk.nearWorkQueue.Enqueue(new PrisonContentGen());
		} else if (blk.vp.m_biome == eTerrainBiome.Biome_City) {
			blk.farWorkQueue.Enqueue(new CityContentGen());
			blk.nearWorkQueue.Enqueue(new CityContentGen());
		} else if (blk.vp.m_biome == eTerrainBiome.Biome_Suburban) {
			blk.farWorkQueue.Enqueue(new SuburbanContentGen());
			blk.nearWorkQueue.Enqueue(new SuburbanContentGen());
		} else if (blk.vp.m_biome == eTerrainBiome.Biome_Town) {
			blk.farWorkQueue.Enqueue(new TownContentGen());
			blk.nearWorkQueue.Enqueue(new TownContentGen());
		} else if (blk.vp.m_biome == eTerrainBiome.Biome_Grassland) {
			blk.farWorkQueue.Enqueue(new GrasslandContentGen());
			blk.nearWorkQueue.Enqueue(new GrasslandContentGen());
		} else if (blk.vp.m_biome == eTerrainBiome.Biome_RockLands) {
			blk.farWorkQueue.Enqueue(new RocklandContentGen());
			blk.nearWorkQueue.Enqueue(new RocklandContentGen());
		}

		blk.nearWorkQueue.Enqueue(new ZombieContentGen());

		// C# % keeps the sign of m_z, so rows 1, 4, 7 and so on match, while no negative row ever
		// gives 1.
		if(blk.m_z % POWER_TOWER_MODULUS == 1) {
			WorldPosition cp = blk.getWorldPositionOfCorner();
			for (int i = 0; i < POWER_TOWER_COUNT; i++) {
				// The y given here is replaced by setAltitude before a tower is placed. The z
				// position sits 300 past the corner.
				WorldPosition towerWp = new WorldPosition(cp.x + (i * POWER_TOWER_SPACE) + POWER_TOWER_OFFSET, ScenarioBlock.DEFAULT_ALTITUDEF, cp.z + 300d);
				// Towers go only on forest, rockland and grassland blocks; other blocks on a
				// matching row get none.
				if (blk.vp.m_biome == eTerrainBiome.Biome_AspenForest || blk.vp.m_biome == eTerrainBiome.Biome_MapleForest 
					|| blk.vp.m_biome == eTerrainBiome.Biome_MixedForest || blk.vp.m_biome == eTerrainBiome.Biome_PineForest  
					|| blk.vp.m_biome == eTerrainBiome.Biome_RockLands || blk.vp.m_biome == eTerrainBiome.Biome_Grassland) {
					towerWp.setAltitude(0.5f);
					ContentGen.simpleGameObject(player, towerWp, Quaternion.identity, 0f, "prop_transtower", eWorldObjectGroup.eWorldObjectGroup_FarStatic);
				}
			}
		}
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {
	}

	public override void store(TDLBinaryWriter bw) {

	}

	public override void load(TDLBinaryReader br) {

	}
}
