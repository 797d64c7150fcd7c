/*
 * Reads zone settings from XML. A ZoneDefinition takes its terrain type and altitude multiplier
 * from attributes and adds a ZoneBiomeAttrs to its choice list for each biome child, where that
 * biome's attributes override set defaults. ZoneBiomeDetail and ZoneBiomeTree each read a name or
 * prefab, plus a count or frequency, from one node.
 */
using UnityEngine;
using System.Xml;


public class ZoneBiomeAttrs
{
  public eTerrainBiome biome;
  public float percent;
  public int lowZeds;
  public int hiZeds;
  
  /// <summary>
  /// These defaults stand for any attribute the biome node leaves out; attributes with other names
  /// are ignored.
  /// </summary>
  public ZoneBiomeAttrs() 
  {
    percent = 10;
    biome = eTerrainBiome.Biome_PineForest;
    lowZeds = 500;
    hiZeds = 1000;
  }

  public void parseFromXml(XmlNode N)
  {   
    foreach (XmlAttribute at in N.Attributes)
    {
      if(at.Name == "type") {
        biome = BiomeDefinition.stringToType(at.Value);   
      }
      else if(at.Name == "percent") {
        percent = System.Single.Parse(at.Value, System.Globalization.CultureInfo.InvariantCulture);
      }
      else if(at.Name == "zeds") {          
        // A slash splits the range, so "200/400" gives 200 low and 400 high, while a single number
        // such as "300" sets both.
        int splitPos = at.Value.IndexOf('/');
        if(splitPos >= 0) {
          lowZeds = System.Int32.Parse(at.Value.Substring(0, splitPos));
          hiZeds = System.Int32.Parse(at.Value.Substring(splitPos + 1));    
        }
        else {
          lowZeds = System.Int32.Parse(at.Value);
          hiZeds = lowZeds;
        }
      }     
     
    }  // foreach
         
  }   // parseFromXml
}   // ZoneBiomeAttrs

public class ZoneBiomeDetail 
{
  public string name;
  public int count;
  
  
  public ZoneBiomeDetail(XmlNode N)
  {
    name = XMLHelpers.getStringValueOrFail(N, "name");
    count = XMLHelpers.getIntValue(N, "count", 0);

    // Counts are held to 0 through 15, so 20 becomes 15 and -3 becomes 0.
    if(count < 0)
      count = 0;
    else if(count > 15)
      count = 15;
  }
}   // ZoneBiomeDetail

public class ZoneBiomeTree
{
  public string prefab;
  public float freq;
  
  
  public ZoneBiomeTree(XmlNode N)
  {
    prefab = XMLHelpers.getStringValueOrFail(N, "prefab");    
    freq = XMLHelpers.getFloatValue(N, "freq", 1.0f);    
  }
}


public class ZoneDefinition
{

  public eVPointType type;  
  public float altitudeMultiplier;
  
  public BiomeChoiceList choices;
  
  public ZoneDefinition()
  {
    type = eVPointType.VPT_TERRAIN_PLAINS;
    altitudeMultiplier = 1.0f;
    choices = new BiomeChoiceList();
  }  // constructor
  
  public override string ToString()
  {
    // The multiplier shows with three decimals, so 1.5 prints as "am=1.500".
    return "Zone: " + type + " am=" + altitudeMultiplier.ToString("##0.000");
  } 

  public void parseFromXml(XmlNode N) {
    XmlNode nt = N.Attributes.GetNamedItem("type");
    // A missing or unknown type leaves the type as it was, which is plains by default.
    if(nt != null) {
      if(nt.Value == "plains")
        type = eVPointType.VPT_TERRAIN_PLAINS;
      else if(nt.Value == "sea")
        type = eVPointType.VPT_TERRAIN_SEA;
      else if(nt.Value == "flat")
        type = eVPointType.VPT_TERRAIN_FLAT;
      else if(nt.Value == "foothills")
        type = eVPointType.VPT_TERRAIN_FOOTHILLS;
      else if(nt.Value == "hills")
        type = eVPointType.VPT_TERRAIN_HILLS;
      else if(nt.Value == "mountains")
        type = eVPointType.VPT_TERRAIN_MOUNTAIN;
      else if(nt.Value == "peaks")
        type = eVPointType.VPT_TERRAIN_PEAKS;
    }
    
    nt = N.Attributes.GetNamedItem("altitudeMultiplier");
    if(nt != null) {
      altitudeMultiplier = System.Single.Parse(nt.Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    foreach(XmlNode child in N.ChildNodes) {
      // Only child nodes named biome are read, and each one starts from the biome defaults.
      if(child.Name=="biome") {
        ZoneBiomeAttrs zba = new ZoneBiomeAttrs();
        zba.parseFromXml(child);
        choices.addChoice(zba);   
        
      }
    }
  }
}
