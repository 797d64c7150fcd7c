/*
 * Gives grassland blocks roads only. The far pass decorates them using a RandomGenerator fixed by
 * a constant and the block coordinates, ignoring blk.seed. The near pass turns road reservations
 * into roads.
 */
using UnityEngine;

public class GrasslandContentGen : ContentGen {
	public GrasslandContentGen() {
		m_genId = eContentGenType.CGen_Grassland;
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
		RandomGenerator rand = new RandomGenerator(417321ul, blk.m_x, blk.m_z);
		decorateRoads(blk, rand);
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {
		makeRoadReservationsIntoSPRoads(blk);
	}

	//---------------------------------------------------------------------------------------------------------------------------------
}
