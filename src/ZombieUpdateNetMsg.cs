/*
 * Carries one zombie's uid, world position, rotation, velocity, type and AI state to other peers.
 * On receipt the zombie is looked up by uid; if it is unknown, it is created only when its
 * position falls in a block this peer has. The zombie is then updated from the packet and the
 * message is relayed. Static counters tally sends and receives.
 */
using UnityEngine;

public class ZombieUpdateNetMsg : NetMsg {
    
    public static int receives;
    
    int uid;
    WorldPosition wp;
    Quaternion q;
    Vector3 velocity;
    eZombieType zt;
    eAIState ais;
    
    public ZombieUpdateNetMsg()  : 
        base( eNetMsgId.eNetMsgId_ZombieUpdateNetMsg, true, true) {
    }
    
    public ZombieUpdateNetMsg(ZombieGameObject z) : 
        base( eNetMsgId.eNetMsgId_ZombieUpdateNetMsg, true, true ) {
        
        uid = z.zombieWorldObject.uid;
        wp = new WorldPosition( z.zombieWorldObject.wp );
        q = z.zombieWorldObject.rot;
        zt = z.zombieWorldObject.zedType;
        ais = z.aiState;
        velocity = z.zombieWorldObject.getVelocity();
        
    }
    
    public static int sends = 0;
    
    #region overrides
    
    public override void prepPacket() {
        sends++;
        base.prepPacket();
                
        writeInt32(uid);
        writeWP(wp);
        writeQuat(q);
        writeVector3(velocity);
        writeByte( (byte)zt );
        writeByte( (byte)ais );
        
    }
    
    public override void takePacket() {
        receives++;
        uid = readInt32();
        wp = readWP();
        q = readQuat();
        velocity = readVector3();
        zt = (eZombieType)readByte();
        ais = (eAIState)readByte();
            
   
        Zombie z = WorldObject.findWorldObjectByUid(uid) as Zombie;
        
        // if zombie does not exist...create it first
        ScenarioBlock sBlock = Scenario.Singleton.findScenarioBlock(wp);
        // A zombie outside any known block is not created, so its update is dropped, but the relay
        // below still happens.
        if ( !z ) {
            if ( sBlock != null ) {
                z = new Zombie(uid, zt, wp, q);
                z.ensureInScenarioBlock();
            }
        }
        
        if ( z ) {
            z.updateFromNet( ref wp, ref q, ref velocity, info);
            // The AI state is applied only when the zombie has a game object.
            if ( z.zgo != null ) {
                z.zgo.aiState = ais;
            }
        }
        
        relayServerToClientsIf( "ZombieUpdateNetMsg");
    }
    #endregion overrides
}
