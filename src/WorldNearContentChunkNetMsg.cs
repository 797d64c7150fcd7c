/*
 * Carries one slice of the near objects of one entity kind in a scenario block, either the static
 * or the dynamic list. The sender writes the block indices, the entity's vocabulary index, the
 * dynamic flag and a count. It then writes a header and create data for each object from position
 * start onward. The receiver reads the same fields, reuses or creates each object and places it in
 * its block, and at the end marks the block's near content valid. A large list can be split across
 * several messages through start and count.
 */
using UnityEngine;

public class WorldNearContentChunkNetMsg : NetMsg {
    private int sbXIdx,sbZIdx;
    private string entityName;
    private bool dynamic;
    private int start, count;
    
    public WorldNearContentChunkNetMsg() : 
        base(eNetMsgId.eNetMsgId_WorldNearContentChunkNetMsg, false, true) {
    }
    
    public WorldNearContentChunkNetMsg(int sbXIdx, int sbZIdx, string entityName, bool dynamic, 
                                         int start, int count)
        : base(eNetMsgId.eNetMsgId_WorldNearContentChunkNetMsg, false, true) {
        
        this.sbXIdx = sbXIdx;
        this.sbZIdx = sbZIdx;
        this.entityName = entityName;
        this.dynamic = dynamic;
        this.start = start;
        this.count = count;
    }
    
    public override void prepPacket() {
        base.prepPacket(); 
        
        writeShort( (short)sbXIdx);
        writeShort( (short)sbZIdx);
        
        string n = entityName;
        // Only the vocabulary lookup uses "player"; the block's lists below are still indexed by
        // the original entityName.
        if ( n == "TDLPlayerControllerGameObject") {
            n = "player";
        }
        
        ushort uIdx = Vocabulary.findWord(n);
        writeUShort(uIdx);
        
        writeBool( dynamic );
        
        ScenarioBlock sBlock = Scenario.Singleton.findScenarioBlock(sbXIdx, sbZIdx);
        DebugConsole.Assert( sBlock != null, "WorldNearContentChunkNetMsg must have a valid ScenarioBlock.");
        // The block must already hold valid near content, because the objects are read from its
        // lists.
        DebugConsole.Assert( sBlock.isBlockStateGreaterThanOrEqualTo(eScenarioBlockState.SBST_NearContentValid), 
                    "WorldNearContentChunkNetMsg must have valid far data.");
       
        WorldObjectList woList = null;
        if (dynamic) {
            woList = sBlock.nearDynamic[entityName];
        } else {
            woList = sBlock.nearStatic[entityName];            
        }
        writeInt24( count );
        
        int i = 0;
        // Objects before start are skipped but still counted, and the loop stops once i reaches
        // start + count. For example, start 40 with count 20 writes items 40 through 59.
        foreach( WorldObject wo in woList.Values) {                
            if (i >= start) {
                writeWorldObjectHeaderChunk( wo );
                wo.writeNetCreateData(this);
            }
            
            i++;
            if ( i >= start + count) {
                break;
            }
        }
    }
    
    public override void takePacket() {
        sbXIdx = readShort();
        sbZIdx = readShort();
        
        ushort uIdx = readUShort();
        // An unknown index drops the rest of the message and leaves the block state unchanged.
        if ( !Entity.entities.ContainsKey(uIdx)) {
            DebugConsole.Log("WorldNearContentChunkNetMsg: Illegal entity index. "+uIdx);
            return;
        }
        Entity e = Entity.entities[uIdx];
            
        dynamic = readBool();    
        
        ScenarioBlock sBlock = Scenario.Singleton.findOrCreateScenarioBlock( sbXIdx, sbZIdx);
        
        int c = readInt24();
        // A count above the chunk limit is refused before any object is created.
        if ( c > ScenarioBlock.MAX_ENTITIES_IN_CHUNK) {
            DebugConsole.Log("WorldNearContentChunkNetMsg: Illegal chunk count. "+c);
            return;
        }
        for(int i=0; i<c; i++) {
            int uid = 0;
            WorldPosition wp = null;
            Quaternion q = Quaternion.identity;
            readWorldObjectHeaderChunk( e, sBlock, ref uid, 
                                        ref wp, ref q);
            
            // An object already known by uid is reused, and only unknown uids go to the factory,
            // with the group chosen by the dynamic flag.
            WorldObject newWo = WorldObject.findWorldObjectByUid(uid);
            if ( newWo == null ) {
                
                if ( dynamic) {
                    newWo = WorldObjectFactory.makeWorldObjectFromNet( uid,
                                 uIdx,
                                 wp,
                                 q,
                                 eWorldObjectGroup.eWorldObjectGroup_NearDynamic);
                } else {
                    newWo = WorldObjectFactory.makeWorldObjectFromNet( uid,                                                         
                                 uIdx,
                                 wp,
                                 q,
                                 eWorldObjectGroup.eWorldObjectGroup_NearStatic);
                }
             
            }
            
            // Create data is read for reused objects too, which keeps the stream aligned for the
            // next object.
            newWo.readNetCreateData(this, newWo.isLocalPlayer);
            newWo.ensureInScenarioBlock();
            
            // inform the LocalPlayerManager that a world part has been added...
            LocalPlayerManager.p.informPartAdded(newWo);
        }
        // The state is raised only after every object in the chunk has been read.
        sBlock.upgradeBlockState( eScenarioBlockState.SBST_NearContentValid);
    }
}
