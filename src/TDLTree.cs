/*
 * Models a tree as a Hittable placed in the far-static object group. Its store, load and network
 * create-data overrides only call the base versions, so a tree saves and replicates nothing beyond
 * the base state.
 */
using UnityEngine;

public class TDLTree : Hittable
{
    /// <summary>
    /// This constructor is used for disk reads, where load fills the fields afterwards.
    /// </summary>
    public TDLTree()
        : base()
    {
    }

    public TDLTree(int uid, string entityName, WorldPosition wp, Quaternion rot)
        : base(uid, entityName, wp, rot, eWorldObjectGroup.eWorldObjectGroup_FarStatic)
    {
    }

    public TDLTree(int uid, ushort entityVocabularyId, WorldPosition wp, Quaternion rot)
        : base(uid, entityVocabularyId, wp, rot, eWorldObjectGroup.eWorldObjectGroup_FarStatic)
    {
    }

    ~TDLTree()
    {
    }

    public override void store(TDLBinaryWriter bw)
    {
        base.store(bw);
    }

    public override void load(TDLBinaryReader br)
    {
        base.load(br);
    }

    public override void writeNetCreateData(NetMsg m)
    {
        base.writeNetCreateData(m);
    }

    public override void readNetCreateData(NetMsg m, bool noSet)
    {
        base.readNetCreateData(m, noSet);
    }
}
