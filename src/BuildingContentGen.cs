using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds one building on one lot: levels the lot, and when the levelled lot is buildable inside
/// the block, places a building of the lot's type at its centre, turned with the lot, and marks
/// its bounding boxes in the use grid. Generators queue the same lot in the far and the near list
/// (two instances); the second finds the building already standing at the lot centre and does
/// nothing, so a lot is built once.
/// </summary>
public class BuildingContentGen : ContentGen {
	/// <summary>
	/// Buildings placed by all BuildingContentGens since start (debug display).
	/// </summary>
	public static int houseCount = 0;

	private WorldRect m_lot;
	private eBuildingType m_type;

	/// <summary>
	/// Each building type picks its entity from this category (indexed by eBuildingType).
	/// </summary>
	private static readonly string[] g_typeCategories = {
		"house_category",
		"smallstore_category",
		"offices_category",
		"grocerystore_category",
		"cabin_category"
	};

	/// <summary>
	/// For ContentGenFactory; load fills the lot and type.
	/// </summary>
	public BuildingContentGen() {
		m_genId = eContentGenType.CGen_Building;
	}

	public BuildingContentGen(WorldRect wr, eBuildingType type) {
		m_genId = eContentGenType.CGen_Building;
		m_lot = wr;
		m_type = type;
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
		build(blk);
	}

	public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {
		build(blk);
	}

	private void build(ScenarioBlock blk) {
		if (isBuilt()) {
			return;
		}
		Scenario.Singleton.levelRect(blk, m_lot, 10f, 10f, true);
		if (!m_lot.isHouseBuildable(blk)) {
			DebugConsole.Log("Lot not buildable: " + m_type + " at " + m_lot.getCenterWorldPosition());
			return;
		}
		string name = CategoryReader.resolveName(g_typeCategories[(int)m_type]);
		if (name == "none") {
			return;
		}
		WorldPosition wp = new WorldPosition(m_lot.m_x, 0, m_lot.m_z);
		wp.setAltitude(0);
		WorldObject wo = WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), name, wp, m_lot.getRotationQuat(), eWorldObjectGroup.eWorldObjectGroup_NearDynamic);
		Building b = wo as Building;
		if (b != null) {
			b.addBBoxAreasIf(blk.vp.m_usageReservations);
		}
		houseCount++;
	}

	/// <summary>
	/// A building already stands exactly at the lot centre (made by the other pass, or loaded); it
	/// belongs to the block that holds the lot centre.
	/// </summary>
	private bool isBuilt() {
		ScenarioBlock sb = Scenario.Singleton.findScenarioBlock(m_lot.getCenterWorldPosition());
		if (sb == null) {
			return false;
		}
		foreach (Dictionary<string, WorldObjectList> d in new Dictionary<string, WorldObjectList>[] { sb.farStatic, sb.nearStatic, sb.nearDynamic }) {
			foreach (WorldObjectList l in d.Values) {
				foreach (WorldObject wo in l.Values) {
					if (wo.isBuilding && wo.wp.x == m_lot.m_x && wo.wp.z == m_lot.m_z) {
						return true;
					}
				}
			}
		}
		return false;
	}

	//---------------------------------------------------------------------------------------------------------------------------------

	public override void store(TDLBinaryWriter bw) {
		// Same layout as TDLBinaryReader.readWorldRect.
		bw.writeDouble(m_lot.m_x);
		bw.writeDouble(m_lot.m_z);
		bw.writeFloat(m_lot.m_w);
		bw.writeFloat(m_lot.m_h);
		bw.writeFloat(m_lot.m_rotationRad);
		bw.writeByte((byte)m_lot.m_useFlag);
		bw.writeByte((byte)m_type);
	}

	public override void load(TDLBinaryReader br) {
		m_lot = br.readWorldRect();
		m_type = (eBuildingType)br.readByte();
	}
}
