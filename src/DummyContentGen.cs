/*
 * Places a stored list of dummy objects around an anchor position and rotation when a block is
 * generated near the player; the far pass places nothing. Each entry's category is resolved to a
 * concrete name, and its offset and rotation are turned by the anchor rotation. Zombie entries
 * spawn only while doZombieDummys is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class DummyContentGen: ContentGen {
    List<DummyData> dummys;
    WorldPosition wp;
    Quaternion rot;
    public DummyContentGen(List<DummyData> d, WorldPosition wp, Quaternion rot) {
        dummys = d;
        this.wp = new WorldPosition(wp);
        this.rot = rot;
        m_genId = eContentGenType.CGen_Dummy;
    }

    //---------------------------------------------------------------------------------------------------------------------------------

    public override void generateOnBlockFar(ScenarioBlock blk, TDLPlayer player) {
    }

    //--------------------------------------------------------------------------------------------------------------------------------

    public override void generateOnBlockNear(ScenarioBlock blk, TDLPlayer player) {
        foreach (DummyData dd in dummys) {
            // resolveName turns the category into an object name. The result "none" means this
            // entry is skipped.
            string name = CategoryReader.resolveName(dd.categoryName);
            if (name != "none") {
                // The offset and the entry's own rotation are both turned by rot. For example,
                // with rot = Quaternion.Euler(0, 90, 0), a (1, 0, 0) offset becomes (0, 0, -1).
                Vector3 nv = rot * dd.position;
                Quaternion nr = rot * dd.rotation;
                WorldPosition nwp = wp + nv;
                ushort t = Vocabulary.findWord(name);
                Entity e = Entity.entities[t];
                // The entity record reached through the vocabulary id decides whether the entry
                // counts as a zombie.
                if (e.isZombie) {
                    if (doZombieDummys) {
                        WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), name, nwp, nr, eWorldObjectGroup.eWorldObjectGroup_NearDynamic);
                    }
                } else {
                    WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), name, nwp, nr, eWorldObjectGroup.eWorldObjectGroup_NearDynamic);
                }
            }
        }
    }
}
