using System;
using System.Collections.Generic;
using System.IO;


// WorldObjectList  - specifically a list of WorldObjects that are children of a particular ScenarioBlock
//
public class WorldObjectList : Dictionary<Int32, WorldObject>
{
    public ScenarioBlock owner;
    public string        prefabName;
    public eWorldObjectGroup grp;
    /// <summary>
    /// needsWrite and needsRead track sync with the file; both are cleared after any successful
    /// load or store.
    /// </summary>
    public bool          needsWrite;
    public bool          needsRead = true;

    public WorldObjectList(ScenarioBlock sb, string prefabName, eWorldObjectGroup grp)
    {
        this.prefabName = prefabName;
        this.owner      = sb;
        this.grp        = grp;
    }

    public String fileName
    {
        get
        {
            return owner.worldObjectListFileName(prefabName, grp);
        }
    }

    //------------------------------------------------------------------
    // Load all of the child WorldObjects belonging this collection
    //
    public void load()
    {
        if ( !needsRead )
        {
            return;
        }

        // A missing or invalid file leaves needsRead true, so a later load() tries again.
        if ( !TDLBinaryWriter.isValidFile(fileName) )
            return;

        TDLBinaryReader br = new TDLBinaryReader(fileName);
        try
        {
            // A file that fails validation is given up on for good rather than read on every call.
            if ( !br.skipValidation() )
            {
                needsRead = false;              // bogus file, don't retry
                return;
            }

            Int32 sz = br.readInt32(); 
            for ( Int32 ii = 0; ii < sz; ii++ )
            {
                String entityName = br.readString();
                WorldObject wo    = WorldObjectFactory.makeWorldObjectForDiskRead(entityName);
                wo.load(br);
                wo.grp = grp;
                // A disk object replaces any live object with the same uid in the global table.
                WorldObject.all[wo.uid] = wo;

                wo.ensureInScenarioBlock();
            }
        }
        finally
        {
            br.Close();
        }

        needsRead  = false;
        // Reaching this line means every record was read; an exception leaves both flags as they
        // were.
        needsWrite = false;                    // Just read from file so SHOULD already be in sync
    }

    //------------------------------------------------------------------
    // Write all child WorldObjects to the binary list file (if flagged as needing write)
    //    NOTE - Who cares if a worldobject gets saved a few times.
    //           This may STOMP newer world objects with old data.
    //
    public void store()
    {
        if ( !needsWrite )
        {
            return;
        }

        String fn = fileName;
        // Stays true unless every record is written, so WriteValidation can mark a half-written
        // file as failed.
        Boolean tmpFail = true;
        Directory.CreateDirectory(Path.GetDirectoryName(fn));
        TDLBinaryWriter bw = new TDLBinaryWriter(fn);
        try
        {
            // The header is a placeholder that WriteValidation fills in after the file is closed.
            bw.writeValidationHeaderDummy();

            // First, we need to get a count of how many total objects we're actually saving.
            // This should be just a little less than the number of objects in the list
            // (the last few deleted are kept in the list as empty spaces).
            Int32 actualCount = 0;
            // The count is written before the records, so shouldBeSaved must give the same answer
            // in both loops or the reader will misread the file.
            foreach ( WorldObject wo in Values )
            {
                if ( wo.shouldBeSaved() )
                {
                    actualCount++;
                }
            }

            bw.writeInt32(actualCount);
            foreach ( WorldObject wo in Values )
            {
                if ( wo.shouldBeSaved() )
                {
                    wo.store(bw);
                }
            }

            tmpFail = false;
        }
        finally
        {
            bw.Close();
        }

        // This runs after Close so it sees the finished file; a write that throws leaves store
        // before this point.
        TDLBinaryWriter.WriteValidation(fn, tmpFail);

        needsWrite = false;
        needsRead  = false;                    // I just wrote the file, so it needs write but not read
    }
}
