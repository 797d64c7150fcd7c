/*
 * Builds world objects from entity vocabulary ids, picking the concrete class from the entity's
 * flags; the first flag that is true wins. The name overloads turn the name into an id with
 * Vocabulary.findWord, and the altitude overloads set y from the terrain before delegating.
 * makeWorldObject and makeWorldObjectFromNet return the existing object when the uid is already in
 * WorldObject.all, and both give moveable objects a local owner when not a client.
 * makeWorldObjectForDiskRead returns a blank instance with only its entity set, which the caller
 * then fills with load.
 */
using System;
using UnityEngine;

public class WorldObjectFactory
{
    public static WorldObject makeWorldObject(int uid, string entityName, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp)
    {
        ushort vid = Vocabulary.findWord(entityName);
        return makeWorldObject(uid, vid, wp, rot, grp);
    }

    //------------------------------------------------------------------
    public static WorldObject makeWorldObject(int uid, ushort entityVocabularyId, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp)
    {
        // When the uid already exists, the stored object comes back unchanged and the position,
        // rotation and group arguments are ignored.
        if ( WorldObject.all.ContainsKey(uid) )
        {
            return WorldObject.all[uid];
        }

        DebugConsole.Assert(Entity.entities.ContainsKey(entityVocabularyId), "Unknown entity vocabulary ID");
        Entity entity = Entity.entities[entityVocabularyId];
        WorldObject wo = null;

        // The flags are tested in this order, so an entity with more than one flag set becomes the
        // first matching type.
        if ( entity.isGun )
        {
            wo = new Gun(uid, entityVocabularyId, wp, rot, grp);
        }
        else if ( entity.isZombie )
        {
            wo = new Zombie(uid, entity.zedClass, wp, rot);
        }
        else if ( entity.isRoad )
        {
            // Roads are refused here, while makeWorldObjectFromNet builds them from the entity
            // name.
            throw new Exception("SPRoad can not be made as a single object from the WorldObjectFactory.");
        }
        else if ( entity.isBuilding )
        {
            wo = new Building(uid, entityVocabularyId, wp, rot);
        }
        else if (entity.isTree)
        {
            wo = new TDLTree(uid, entityVocabularyId, wp, rot);
        }
        else if ( entity.isPlayer )
        {
            DebugConsole.LogWarning("WARNING - Attempt to create TDLPlayer instance in wrong place in code!!!!!");
            // This return skips the ownership step and ensureInScenarioBlock below.
            return new TDLPlayer(LocalPlayerManager.p.tdlPlayer.netPlayer, entity.entityName, uid, wp, rot, "unknown");
        }
        else if ( entity.isMoveable )
        {
            wo = new Moveable(uid, entityVocabularyId, wp, rot, grp);
        }
        else
        {
            wo = new WorldObject(uid, entityVocabularyId, wp, rot, grp);
        }

        // When this side is not a network client, a moveable object is owned by the local player's
        // uid.
        if (wo.isMoveable && !Network.isClient)
        {
            (wo as Moveable).ownerPlayer = LocalPlayerManager.p.tdlPlayer.uid;
        }

        // Only this path calls ensureInScenarioBlock; the network path returns without it.
        wo.ensureInScenarioBlock();

        return wo;
    }

    //------------------------------------------------------------------
    public static WorldObject makeWorldObjectFromNet(int uid, ushort entityVocabularyId, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp)
    {
        if ( WorldObject.all.ContainsKey(uid) )
        {
            return WorldObject.all[uid];
        }

        DebugConsole.Assert(Entity.entities.ContainsKey(entityVocabularyId), "Unknown entity vocabulary ID");
        Entity entity = Entity.entities[entityVocabularyId];

        WorldObject wo = null;
        if ( entity.isGun )
        {
            wo = new Gun(uid, entityVocabularyId, wp, rot, grp);
        }
        else if ( entity.isZombie )
        {
            wo = new Zombie(uid, entity.zedClass, wp, rot);
        }
        else if ( entity.isRoad )
        {
            // Unlike makeWorldObject, this path allows roads and builds them from the entity name.
            wo = new SPRoad(uid, entity.entityName, wp, rot);
        }
        else if ( entity.isBuilding )
        {
            wo = new Building(uid, entityVocabularyId, wp, rot);
        }
        else if (entity.isTree)
        {
            wo = new TDLTree(uid, entityVocabularyId, wp, rot);
        }
        else if ( entity.isPlayer )
        {
            // The player gets the fixed name "player" and returns before the ownership step.
            return new TDLPlayer("player", uid, wp, rot, "unknown");
        }
        else if ( entity.isMoveable )
        {
            wo = new Moveable(uid, entityVocabularyId, wp, rot, grp);
        }
        else
        {
            wo = new WorldObject(uid, entityVocabularyId, wp, rot, grp);
        }

        if (wo.isMoveable && !Network.isClient)
        {
            (wo as Moveable).ownerPlayer = LocalPlayerManager.p.tdlPlayer.uid;
        }

        return wo;
    }

    //------------------------------------------------------------------
    public static WorldObject makeWorldObject(int uid, ushort entityVocabularyId, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp, float altitudeOffset)
    {
        // setAltitude changes the caller's wp in place, setting y to terrain height plus the
        // offset; for example, terrain at 12 with an offset of 1.5 gives y = 13.5.
        wp.setAltitude(altitudeOffset);
        return makeWorldObject(uid, entityVocabularyId, wp, rot, grp);
    }

    //------------------------------------------------------------------
    public static WorldObject makeWorldObject(int uid, string entityName, WorldPosition wp, Quaternion rot, eWorldObjectGroup grp, float altitudeOffset)
    {
        // The altitude is set before the name lookup, so the id overload receives the adjusted
        // position.
        wp.setAltitude(altitudeOffset);
        return makeWorldObject(uid, entityName, wp, rot, grp);
    }

    //------------------------------------------------------------------
    public static WorldObject makeWorldObjectForDiskRead(string entityName)
    {
        ushort entityVocabularyId = Vocabulary.findWord(entityName);

        DebugConsole.Assert(Entity.entities.ContainsKey(entityVocabularyId), "Unknown entity vocabulary ID");
        Entity entity = Entity.entities[entityVocabularyId];
        WorldObject wo = null;

        // Parameterless constructors are used here, so uid, position and the other fields stay
        // unset until load runs.
        if ( entity.isGun )
        {
            wo = new Gun();
        }  
        else if ( entity.isZombie )
        {
            wo = new Zombie();
        }
        else if ( entity.isRoad )
        {
            wo = new SPRoad();
        }
        else if ( entity.isBuilding )
        {
            wo = new Building();
        }
        else if (entity.isTree)
        {
            wo = new TDLTree();
        }
        else if ( entity.isPlayer )
        {
            // Disk world files cannot hold players, so a player entity throws instead of building
            // an object.
            throw new TDLFileDataException("Invalid to store/load TDLPlayer to disk world files.");
        }
        else if ( entity.isMoveable )
        {
            wo = new Moveable();
        }
        else
        {
            wo = new WorldObject();
        }

        // Only the entity is attached here, and the caller's load supplies the rest of the state.
        wo.entity = entity;
        return wo;
    }
}
