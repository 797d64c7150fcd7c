/*
 * Adds the zombie type, a cached ZombieGameObject component and network smoothing to the Persona
 * base. The type picks the vocabulary word at construction and is written as one byte after the
 * base data, both in saves through store/load and in network create messages, where it follows an
 * AI-state byte. zgo is set when the avatar is instantiated and cleared before it is destroyed;
 * knockback, velocity and speed go through it and have no effect or return zero when it is
 * missing. updateFromNet records the latest network position and registers the zombie in
 * Moveable.lerpingWorldObjects, and lerpFromNetDataIf then uses that data to snap, steer or expire
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Undead enemy. Every constructed instance with a type is registered in allZombies; it leaves the
/// list when it leaves the world (WorldObject.removeFromWorld, a dropped block, a destroyed scenario).
/// </summary>
public class Zombie : Persona
{
    /// <summary>
    /// Static registry of constructed zombies; the typed constructor adds to it.
    /// </summary>
    static public List<Zombie> allZombies = new List<Zombie>();

    public eZombieType zedType;

    public ZombieGameObject zgo;


    /// <summary>
    /// Leaves zedType at its default and does not add the instance to allZombies.
    /// </summary>
    public Zombie()
    {
    }

    ~Zombie()
    {
        allZombies.Remove(this);
    }

    /// <summary>
    /// Starts each typed zombie at 80 hit points, already registered before the constructor
    /// returns.
    /// </summary>
    public Zombie(int u, eZombieType zedType, WorldPosition pos, Quaternion q)
        : base(u,  Vocabulary.findOrAddWord(Zombie.levelToEntityName(zedType)), pos, q,
        eWorldObjectGroup.eWorldObjectGroup_NearDynamic)
    {
        this.zedType = zedType;
        allZombies.Add(this);
        hitPoints = 80f;
    }



    /// <summary>
    /// Caches the ZombieGameObject once the base has created the avatar; zgo stays null if the
    /// avatar lacks that component.
    /// </summary>
    public override GameObject InstantiateGameObject(ref bool madeObject)
    {
        GameObject go = base.InstantiateGameObject(ref madeObject);
        if (avatar)
        {
            zgo = avatar.GetComponent<ZombieGameObject>();
        }
        return go;
    }

    /// <summary>
    /// Clears zgo before the base destroys the avatar, so nothing reads a component of a destroyed
    /// object.
    /// </summary>
    public override bool DestroyGameObject()
    {
        zgo = null;
        return base.DestroyGameObject();
    }

    /// <summary>
    /// Only zombies with hit points left are saved; dead ones are dropped from saves.
    /// </summary>
    public override bool shouldBeSaved()
    {
        return hitPoints > 0;
    }

    /// <summary>
    /// Any value other than Medium or Slow maps to the fast entity.
    /// </summary>
    public static string levelToEntityName(eZombieType z)
    {
        if (z == eZombieType.Zed_Medium)
        {
            return "zombie_medium";
        }
        if (z == eZombieType.Zed_Slow)
        {
            return "zombie_slow";
        }
        return "zombie_fast";
    }

    /// <summary>
    /// The type byte comes after the base data, the same order load reads it in.
    /// </summary>
    public override void store(TDLBinaryWriter bw)
    {
        base.store(bw);
        bw.writeByte((byte)zedType);
    }

    public override void load(TDLBinaryReader br)
    {
        base.load(br);
        zedType = (eZombieType)br.readByte();
    }

    /// <summary>
    /// Writes the AI state byte, or 0 when there is no avatar or component, then the type byte;
    /// readNetCreateData reads both in this order.
    /// </summary>
    public override void writeNetCreateData(NetMsg m)
    {
        base.writeNetCreateData(m);

        
        if (avatar)
        {
            ZombieGameObject zgo = avatar.GetComponent<ZombieGameObject>();
            if (zgo != null)
            {
                m.writeByte((byte)zgo.aiState);
            }
            else
            {
                m.writeByte(0);
            }
        }
        else
        {
            m.writeByte(0);
        }

        m.writeByte((byte)zedType);
    }

    /// <summary>
    /// Both bytes are always consumed, even with noSet, so the message stays aligned for whatever
    /// reads after; with noSet, neither value is applied.
    /// </summary>
    public override void readNetCreateData(NetMsg m, bool noSet)
    {
        base.readNetCreateData(m, noSet);


        eAIState s = (eAIState)m.readByte();
        

        if (!noSet && avatar)
        {
            ZombieGameObject zgo = avatar.GetComponent<ZombieGameObject>();
            if (zgo != null)
            {
                zgo.aiState = s;
            }
        }


        if(noSet)
        {
            m.readByte();
        }
        else
        {
            zedType = (eZombieType)m.readByte();
        }

        
    }

    public override void takeDamage(float d, float knockBackMeters,
        eDamageType t, WorldObject attacker, bool fromNetwork = false)
    {
        base.takeDamage(d, knockBackMeters, t, attacker, fromNetwork);
    }

    /// <summary>
    /// Knockback is handed entirely to the game object and is dropped when zgo is null; the base
    /// class is not called.
    /// </summary>
    public override void takeKnockback(float knockBackMeters,
         eDamageType t, WorldObject attacker)
    {
        if (zgo != null)
        {
            zgo.takeKnockback(knockBackMeters, t, attacker);
        }
    }

    /// <summary>
    /// Each call replaces lastNetPositionFix, so only the latest network position is smoothed
    /// toward, and the uid key keeps one entry per zombie in the lerping table.
    /// </summary>
    public override void updateFromNet(ref WorldPosition w, ref Quaternion q, ref Vector3 velocity, NetworkMessageInfo info)
    {
        lastNetPositionFix = new NetPositionData();
        lastNetPositionFix.lerpStyle = eLerpStyle.eLerpStyle_Lerp;
        lastNetPositionFix.rot = q;
        lastNetPositionFix.wp = new WorldPosition(w);
        lastNetPositionFix.velocity = velocity;
        lastNetPositionFix.timestamp = info.timestamp;

        if (!Moveable.lerpingWorldObjects.ContainsKey(uid))
        {
            Moveable.lerpingWorldObjects.Remove(uid);
            Moveable.lerpingWorldObjects.Add(uid, this);
        }
    }

    /// <summary>
    /// Returns true only when the network data has expired and been discarded; the other paths
    /// return false.
    /// </summary>
    public override bool lerpFromNetDataIf()
    {
        if (uid == ZombieGameObject.zombieDebugUid)
        {
            DebugConsole.Log("Zombire lerp from net: " + uid);
        }

        // Data older than 5 seconds is abandoned: the logical position is taken from the avatar,
        // lastNetPositionFix is cleared, the zombie leaves the lerping table and stops moving.
        float delay = (float)(Network.time - lastNetPositionFix.timestamp);
        if (delay > 5)
        {
            {
                if (avatar)
                {
                    wp = WorldPosition.clientToWorld(avatar.transform.position);
                    rot = avatar.transform.rotation;
                }
            }

            lastNetPositionFix = null;
            Moveable.lerpingWorldObjects.Remove(uid);

            if (zgo != null)
            {
                zgo.desiredVelocity = Vector3.zero;
            }

            return true;

        }

        // Exact data snaps position, rotation and movement targets at once and ends smoothing.
        if (lastNetPositionFix.lerpStyle == eLerpStyle.eLerpStyle_Exact)
        {
            wp = new WorldPosition(lastNetPositionFix.wp);
            rot = lastNetPositionFix.rot;

            if (avatar)
            {
                avatar.transform.position = wp.toClient();
                avatar.transform.rotation = rot;
            }

            if (zgo != null)
            {
                zgo.desiredVelocity = lastNetPositionFix.velocity;
                zgo.desiredFacing = lastNetPositionFix.rot;
            }

            Moveable.lerpingWorldObjects.Remove(uid);
            touchChanged();
        }
        else
        {
            {
                if (avatar)
                {
                    wp = WorldPosition.clientToWorld(avatar.transform.position);
                    rot = avatar.transform.rotation;
                }
            }


            // Predicts where the zombie should be now from the received position plus velocity
            // times the delay, then builds a steering velocity from the received velocity plus
            // DiffLocal between that prediction and the current position.
            WorldPosition dadp = lastNetPositionFix.wp + (lastNetPositionFix.velocity * delay);

            Vector3 vd = lastNetPositionFix.velocity + dadp.DiffLocal(wp);


            // Snaps when the steering speed exceeds five times the larger of the received speed
            // and 3: with a received speed of 2 the limit is 15, and with 4 it is 20.
            if (vd.sqrMagnitude
                > 25f
                    * (Mathf.Max(
                    (lastNetPositionFix.velocity.sqrMagnitude),
                     9f)
                        ))
            {
                wp = new WorldPosition(dadp);
                rot = lastNetPositionFix.rot;
                touchChanged();
                if (avatar)
                {
                    avatar.transform.position = wp.toClient();
                    avatar.transform.rotation = rot;
                }

                if (zgo != null)
                {
                    zgo.desiredVelocity = lastNetPositionFix.velocity;
                    zgo.desiredFacing = lastNetPositionFix.rot;
                }
            }
            else
            {
                // Otherwise the zombie stays in the lerping table for the next call and the game
                // object moves with the steering velocity.
                if (zgo != null)
                {
                    zgo.desiredVelocity = vd;

                    zgo.desiredFacing =
                        lastNetPositionFix.rot;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Base death handling runs first, then the avatar's component starts its death behavior.
    /// </summary>
    public override void startDie(eDamageType t, WorldObject attacker)
    {
        DebugConsole.Log("Zombie died.");

        base.startDie(t, attacker);

        if (avatar != null)
        {
            ZombieGameObject zgo = avatar.GetComponent<ZombieGameObject>();
            zgo.beginDie();
        }
    }

    /// <summary>
    /// Reads velocity from zgo.cc; returns zero when either is missing, as after DestroyGameObject.
    /// </summary>
    public override Vector3 getVelocity()
    {
        if (zgo == null || zgo.cc == null)
        {
            return Vector3.zero;
        }

        return zgo.cc.velocity;
    }

    public override float getSpeed()
    {
        if (zgo == null || zgo.cc == null)
        {
            return 0.0f;
        }

        return zgo.cc.velocity.magnitude;
    }
}
