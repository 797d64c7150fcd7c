using System.IO;
using UnityEngine;

/// <summary>
/// Does the conversion of a binary stream in to a ContentGen object, should package load.  It looks at the first 
/// 4 bytes to create the appropriate object, then feeds itself in to that object's load function.
/// </summary>
public class ContentGenFactory {

	private ContentGenFactory() {
	}

    //----------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Factory that creates ContentGen classes based upon an input binary stream.  Uses the first 4 bytes to determine what
    /// kind of ContentGen will be created, from then passes it's own stream to the classes load method.
    /// </summary>
    /// <param name="br">TDLBinaryReader over data written by a TDLBinaryWriter, possibly coming from disk or remote location.</param>
    /// <returns>something that inherits from a ContentGen</returns>
    public static ContentGen make(TDLBinaryReader br) {
        // The first 4 bytes are the type id that each subclass writes from m_genId; everything
        // after belongs to that subclass's load.
        eContentGenType tp = (eContentGenType)br.readInt32();
        ContentGen rv = null;

        if (tp == eContentGenType.CGen_SBSetup) {
            rv = new SBContentGen();
        } else if (tp == eContentGenType.CGen_City) {
            rv = new CityContentGen();
        } else if (tp == eContentGenType.CGen_Farm) {
            rv = new FarmContentGen();
        } else if (tp == eContentGenType.CGen_Forest) {
            rv = new ForestContentGen();
        } else if (tp == eContentGenType.CGen_Grassland) {
            rv = new GrasslandContentGen();
        } else if (tp == eContentGenType.CGen_Prison) {
            rv = new PrisonContentGen();
        } else if (tp == eContentGenType.CGen_Rockland) {
            rv = new RocklandContentGen();
        } else if (tp == eContentGenType.CGen_Suburban) {
            rv = new SuburbanContentGen();
        } else if (tp == eContentGenType.CGen_Town) {
            rv = new TownContentGen();
        } else if (tp == eContentGenType.CGen_Zombie) {
            rv = new ZombieContentGen();
        } else if (tp == eContentGenType.CGen_Building) {
            rv = new BuildingContentGen();
        } else {
            // An unknown id aborts the load instead of returning null. The dummy type is not
            // listed, so it cannot be rebuilt from a stream here.
            throw new IOException("Invlaid ContentGen ID. Did the sub-class forget to set the m_genId? id=" + tp);
        }
        rv.load(br);
        return rv;
    }
}
