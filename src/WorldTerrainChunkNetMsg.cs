/*
 * Sends the terrain of one scenario block: its compressed height bytes, its compressed grid-use
 * flags and the trees of each cell in its tree grid. Each byte array is sent as an int24 length
 * followed by the raw bytes. Each tree cell is sent as a ushort count followed by ten bytes per
 * tree. The receiver rebuilds the arrays and tree lists within size limits, applies the heights to
 * the terrain, flags the trees for a flush and marks the terrain valid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldTerrainChunkNetMsg : NetMsg {
    private int sbXIdx,sbZIdx;
    
    public WorldTerrainChunkNetMsg() : 
        base(eNetMsgId.eNetMsgId_WorldTerrainChunkNetMsg, false, true) {
    }
    
    public WorldTerrainChunkNetMsg(int sbXIdx, int sbZIdx)
        : base(eNetMsgId.eNetMsgId_WorldTerrainChunkNetMsg, false, true) {
        
        this.sbXIdx = sbXIdx;
        this.sbZIdx = sbZIdx;
    }
    
    public override void prepPacket() {
        base.prepPacket(); 
        
        writeShort( (short)sbXIdx);
        writeShort( (short)sbZIdx);
        
        ScenarioBlock sBlock = Scenario.Singleton.findScenarioBlock(sbXIdx, sbZIdx);
        DebugConsole.Assert( sBlock != null, "WorldTerrainChunkNetMsg must have a valid ScenarioBlock.");
        DebugConsole.Assert( sBlock.isBlockStateGreaterThanOrEqualTo(eScenarioBlockState.SBST_TerrainVaild), 
                    "WorldTerrainChunkNetMsg must have valid terrain data.");
        
        
        // compressedH must already exist, and its length is sent first so the receiver knows how
        // many bytes to take.
        writeInt24(sBlock.compressedH.Length);
        for(int i=0; i<sBlock.compressedH.Length; i++) {
            writeByte(sBlock.compressedH[i]);
        }
        
        // The flags are compressed fresh before sending, so the bytes reflect the block's current
        // grid-use state.
        sBlock.compressGridUseFlags();
        writeInt24( sBlock.compressedGridUseFlags.Length);
        for(int i=0; i<sBlock.compressedGridUseFlags.Length; i++) {
            writeByte(sBlock.compressedGridUseFlags[i]);
        }
        
        for(int i=0; i< ScenarioBlock.treeListGridSize; i++) {
            for(int j=0; j< ScenarioBlock.treeListGridSize; j++) {
                List<TreeRec> list = sBlock.treeList[i,j];
                writeUShort( (ushort)list.Count);

                for(int k=0; k< list.Count; k++) {
                    TreeRec rec = list[k];            
                    writeInt32( rec.truid );
                    writeByte( (byte)rec.treePrefabIdx );
                    writeByte( (byte)rec.damage );
                    // Positions are scaled by blockPositionQuanta and truncated to short, and the
                    // receiver divides by the same quanta. Precision is therefore one quanta step,
                    // and the scaled value must fit in a short.
                    writeShort((short) (rec.blockPosition.x * TreeRec.blockPositionQuanta) );
                    writeShort((short) (rec.blockPosition.y * TreeRec.blockPositionQuanta) );
                }
            }
        }
    }
    
    public override void takePacket() {
        sbXIdx = readShort();
        sbZIdx = readShort();
        
        ScenarioBlock sBlock = Scenario.Singleton.findOrCreateScenarioBlock( sbXIdx, sbZIdx);
        
        int c = readInt24();
		// An oversized length stops reading before anything in the block has changed, and the
		// terrain state is not upgraded.
		if ( c > 32768) {			
			DebugConsole.LogWarning("Too large of packet data requested: WorldTerrainChunkNetMsg - terrain : "+c);
			return;
		}
        if ( c > 0) {
            sBlock.compressedH = new byte[c];
            for(int i=0; i<c; i++) {
                sBlock.compressedH[i] = readByte();
            }
            sBlock.createHArrayFromCompressedH();
        } else {
            // A zero length clears the array and skips decoding.
            sBlock.compressedH = null;
        }

        c = readInt24();
		
		       
		// When this limit stops reading, the heights have already been stored and decoded, but the
		// terrain state is not upgraded.
		if ( c > 32000) {			
			DebugConsole.LogWarning("Too large of packet data requested: WorldTerrainChunkNetMsg - use grid : "+c);
			return;
		}		
        if ( c > 0) {
            sBlock.compressedGridUseFlags = new byte[c];
            for(int i=0; i<c; i++) {
                sBlock.compressedGridUseFlags[i] = readByte();
            }
            sBlock.decompressGridUseFlags();
        } else {
            sBlock.compressedGridUseFlags = null;
        }


        
        // The old tree lists are cleared before a full new grid replaces them.
        sBlock.clearTreeListIf();
        
        sBlock.treeList = new List<TreeRec>[ScenarioBlock.treeListGridSize,ScenarioBlock.treeListGridSize];
        for(int i=0; i< ScenarioBlock.treeListGridSize; i++) {
            for(int j=0; j< ScenarioBlock.treeListGridSize; j++) {
                List<TreeRec> list = sBlock.treeList[i,j] = new List<TreeRec>();
                
                ushort treesInChunk = readUShort();
				// More than 1000 trees in one cell ends reading here, which skips the terrain
				// update and the state upgrade below.
				if ( treesInChunk > 1000) {
					DebugConsole.LogWarning("Too large of packet data requested: WorldTerrainChunkNetMsg - tree grid chunk : "+treesInChunk);
					return;
				}
			
                for(ushort k=0; k< treesInChunk; k++) {
                    TreeRec rec = new TreeRec();
                    
                    rec.truid = readInt32();
                    rec.treePrefabIdx = readByte();
                    rec.damage = readByte();                    
                    rec.blockPosition.x = (float)readShort() / (float)TreeRec.blockPositionQuanta;
                    rec.blockPosition.y = (float)readShort() / (float)TreeRec.blockPositionQuanta;
                    
                    list.Add(rec);
                }
            }
        }
               
        // This runs only after all three sections have been read.
        sBlock.altitudesToTerrain();
        sBlock.treesNeedFlush = true;
        sBlock.upgradeBlockState( eScenarioBlockState.SBST_TerrainVaild);
    }
}
