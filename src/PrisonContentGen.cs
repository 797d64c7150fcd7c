/*
 * Lays out a fenced compound on a prison block, placed relative to the block center in the block's
 * rotated frame. The far pass places two watchtowers. The near pass places five watchtowers, then
 * an outer and an inner rectangle of 10-unit fence segments with one gate on the x = 150 and x =
 * 140 sides, then two hex walls and a sign. Both passes return at once when doPrison is off.
 */
using UnityEngine;

public class PrisonContentGen : ContentGen {
    public PrisonContentGen() {
        m_genId = eContentGenType.CGen_Prison;
    }

    //---------------------------------------------------------------------------------------------------------------------------------

    public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
        if(!ContentGen.doPrison) { return; }

        WorldPosition cp = blk.vp.m_world;
        float x_len = 150f;
        float z_len = 170f;
        float x_adj = 20f;
        float z_adj = -10f;

        string ng = "prop_prison_watchtower";
        // With these values the towers land at (130, 150) with rotation -90 and at (10, -150) with
        // rotation 90. x_adj also serves as the z inset.
        simpleGameObject(player, cp, blk.vp.m_rotQuat, x_len - x_adj, 0, z_len - x_adj, -90, ng, eWorldObjectGroup.eWorldObjectGroup_FarStatic);
        simpleGameObject(player, cp, blk.vp.m_rotQuat, z_adj + x_adj, 0, -z_len + x_adj, 90, ng, eWorldObjectGroup.eWorldObjectGroup_FarStatic);
    }

    //---------------------------------------------------------------------------------------------------------------------------------

    public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {
        if(!ContentGen.doPrison) { return; }        
        
        makeRoadReservationsIntoSPRoads(blk);

        WorldPosition cp = blk.vp.m_world;
        Quaternion rt = blk.vp.m_rotQuat;

        float outer_x = 150f, inner_x = 140f;
        float outer_z = 170f, inner_z = 160f;
        float _x_shift = -10f;
        float _z_shift = 0f;

        // wp is the block center moved -10 along the block's local x. Every tower and fence below
        // is offset from wp, not from cp.
        WorldPosition wp = new WorldPosition(cp, blk.vp.m_rotQuat, _x_shift, 0, 0, true);

        float wall_h = 60f;
        float segment_l = 10f;

        float half_segment = segment_l / 2f;

        float x_adj = 20f;
        float gate_z = 5f;

        float p1 = _x_shift;
        float p2 = 0f;

        // Tower offsets from wp are (10, 150), (130, -150), (10, 0), (130, -20) and (130, 20).
        this.simpleGameObject(player, wp, rt, p1 + x_adj, 0, p2 + outer_z - x_adj, 90, "prop_prison_watchtower", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
        this.simpleGameObject(player, wp, rt, outer_x - x_adj, 0, p2 - outer_z + x_adj, -90, "prop_prison_watchtower", eWorldObjectGroup.eWorldObjectGroup_NearStatic);

        this.simpleGameObject(player, wp, rt, p1 + x_adj, 0, p2 - 0, 90, "prop_prison_watchtower", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
        this.simpleGameObject(player, wp, rt, outer_x - x_adj, 0, p2 - 20, -90, "prop_prison_watchtower", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
        this.simpleGameObject(player, wp, rt, outer_x - x_adj, 0, p2 + 20, -90, "prop_prison_watchtower", eWorldObjectGroup.eWorldObjectGroup_NearStatic);

        //------------------------------------------

        float side;

        // Outer x = 150 side: side runs from -165 to 165 in steps of 10, giving 34 segments. Only
        // side = 5 lies within 2 of gate_z, so exactly one gate replaces a fence. Changing
        // segment_l or outer_z can shift the sequence off 5 and lose the gate.
        for (side = -outer_z + half_segment; side <= outer_z - half_segment; side += segment_l) {
            if(Mathf.Abs(side - gate_z) < 2f) {
                simpleGameObject(player, wp, rt, outer_x, 0, side, 90, "prop_prison_gate", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
            } else {
                simpleGameObject(player, wp, rt, outer_x, 0, side, 90, "prop_prison_fence", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
            }
        }

        // The outer west side sits at x = p1 = -10 and has no gate.
        for (side = -outer_z + half_segment; side <= outer_z - half_segment; side += segment_l) {
            simpleGameObject(player, wp, rt, p1, 0, side, 90, "prop_prison_fence", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
        }

        // The outer north and south sides run x from -5 to 145, 16 segments each at z = ±170, with
        // rotation 0 instead of 90.
        for (side = p1 + half_segment; side <= outer_x - half_segment; side += segment_l) {
            simpleGameObject(player, wp, rt, side, 0, outer_z, 0, "prop_prison_fence", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
        }

        for (side = p1 + half_segment; side <= outer_x - half_segment; side += segment_l) {
            simpleGameObject(player, wp, rt, side, 0, -outer_z, 0, "prop_prison_fence", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
        }

        // Inner rectangle: side runs from -155 to 155 at x = 140, giving 32 segments, with the
        // gate again at side = 5.
        for (side = -inner_z + half_segment; side <= inner_z - half_segment; side += segment_l) {
            if (Mathf.Abs(side - gate_z) < 2f) {
                simpleGameObject(player, wp, rt, inner_x, 0, side, 90, "prop_prison_gate", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
            } else {
                simpleGameObject(player, wp, rt, inner_x, 0, side, 90, "prop_prison_fence", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
            }
        }

        // The inner west side sits at p2 = 0, 10 units inside the outer one.
        for (side = -inner_z + half_segment; side <= inner_z - half_segment; side += segment_l) {
            simpleGameObject(player, wp, rt, p2, 0, side, 90, "prop_prison_fence", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
        }

        // The inner north and south sides run x from 5 to 135, 14 segments each at z = ±160.
        for (side = p2 + half_segment; side <= inner_x - half_segment; side += segment_l) {
            simpleGameObject(player, wp, rt, side, 0, inner_z, 0, "prop_prison_fence", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
        }

        for (side = p2 + half_segment; side <= inner_x - half_segment; side += segment_l) {
            simpleGameObject(player, wp, rt, side, 0, -inner_z, 0, "prop_prison_fence", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
        }

        float hexWallOff = 10f;
        float wall_x = -10f;
        float half_wall = 2;
        float sideway_wall = 3;
        // wp2 starts from cp, not wp. It lies 150 + 10 - 10 - 2 = 148 along local x and -3 along
        // z.
        WorldPosition wp2 = new WorldPosition(cp, rt, outer_x + hexWallOff + wall_x - half_wall, 0, -sideway_wall, true);
        // wall_h is used here as the x offset, so both hex walls sit 60 units out from wp, at z =
        // 65 and z = -65.
        this.simpleGameObject(player, wp, rt, wall_h, 0, 65f, 0, "prison_hex_east", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
        this.simpleGameObject(player, wp, rt, wall_h, 0, -65f, 0, "prison_hex_west", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
        this.simpleGameObject(player, wp2, rt, 9.7f, 0, 11 , 140, "prison_sign_elias", eWorldObjectGroup.eWorldObjectGroup_NearStatic);
    }
}
