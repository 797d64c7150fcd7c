/*
 * Holds one biome's settings, starting from fixed defaults that parseFromXml then overwrites from
 * the attributes of an XML node; any attribute the node lacks keeps its earlier value.
 */
using System;
using UnityEngine;
using System.Xml;

public class BiomeAttrs
{
	public eTerrainBiome biome;
	public float percent;
	public int lowZeds;
	public int hiZeds;
	public string category;

	public BiomeAttrs() 
	{
		percent = 10;
		biome = eTerrainBiome.Biome_PineForest;
		lowZeds = 500;
		hiZeds = 1000;
		category = "pineforest";
	}

	public void parseFromXml(XmlNode N)
	{
		// Attributes are read in document order, so a repeated name lets the last one win, and
		// unrecognised attribute names are ignored.
		foreach(XmlAttribute A in N.Attributes) {
			if(A.Name == "type") {
				if(A.Value == "grassland") {
					biome = eTerrainBiome.Biome_Grassland;
				} else if(A.Value == "pineforest") {
					biome = eTerrainBiome.Biome_PineForest;
				} else if(A.Value == "aspenforest") {
					biome = eTerrainBiome.Biome_AspenForest;
				} else if(A.Value == "mapleforest") {
					biome = eTerrainBiome.Biome_MapleForest;
				} else if(A.Value == "mixedforest") {
					biome = eTerrainBiome.Biome_MixedForest;
				} else if(A.Value == "rocklands") {
					biome = eTerrainBiome.Biome_RockLands;
				} else if(A.Value == "farmland") {
					biome = eTerrainBiome.Biome_FarmLand;
				} else if(A.Value == "suburban") {
					biome = eTerrainBiome.Biome_Suburban;
				} else if(A.Value == "town") {
					biome = eTerrainBiome.Biome_Town;
				} else if(A.Value == "city") {
					biome = eTerrainBiome.Biome_City;
				} else if(A.Value == "prison") {
					biome = eTerrainBiome.Biome_Prison;
				} else {
					biome = eTerrainBiome.Biome_PineForest;
				}
			} else if(A.Name == "percent") {
				// Single.Parse and Int32.Parse throw on bad text; the file writes a decimal point
				// whatever the machine's locale.
				percent = Single.Parse(A.Value, System.Globalization.CultureInfo.InvariantCulture);
			} else if(A.Name == "zeds") {
				// A value like "500/1000" gives lowZeds 500 and hiZeds 1000, while a plain "700"
				// sets both to 700.
				int index = A.Value.IndexOf('/');
				if(index >= 0) {
					lowZeds = Int32.Parse(A.Value.Substring(0,index));
					hiZeds = Int32.Parse(A.Value.Substring(index+1));
				} else {
					lowZeds = Int32.Parse(A.Value);
					hiZeds = lowZeds;
				}
			} else if(A.Name == "gtype") {
				// gtype sets category separately from type, so the two can disagree.
				category = A.Value;
			}
		}
	}
}
