using System;
using UnityEngine;
using System.Collections.Generic;

// class for containing an instance of a clump of grass.
public class GrassClump
    {
    /// <summary>
    /// dx and dz are fixed offsets in [-CustomBubbleFar, CustomBubbleFar] from a lattice of period
    /// 2 × CustomBubbleFar. fallOffSalt decides how far into the fade band the clump stays visible.
    /// </summary>
    public GameObject inst;
    public float dx;
    public float dz;
    public byte fallOffSalt;
    }

/// <summary>
/// Shows grass around the local player in one of two styles: Custom moves pooled clumps, and Hybrid
/// repaints terrain detail density.
/// </summary>
public class GrassBubbleManager : MonoBehaviour
    {
    
    /// <summary>
    /// Set in Awake. Start and Update read GrassStyle through it.
    /// </summary>
    public static GrassBubbleManager Instance;

    /// <summary>
    /// Starts true so the first hybrid update always repaints.
    /// </summary>
    public static bool forceRegen = true;

    // Grass Render Style settings
    public eGrassRenderStyle GrassStyle = eGrassRenderStyle.eGrassRenderStyle_Hybrid;

    public float HybridMoveDistance = 50f;

    public bool HybridUseGrass1 = true;
    public bool HybridUseGrass2 = true;
    public bool HybridUseWeed1 = true;
    public bool HybridUseWeed2 = true;
    public bool HybridUseTall1 = true;
    public bool HybridUseTall2 = true;

    public int CustomMaxGrassClumpsPerType = 1000;
    public int CustomUpdatesPerTypePerTick = 10;

    public float CustomBubbleNear = 100f;
    public float CustomBubbleFar = 200f;
    [NonSerialized]
    public WorldPosition lastPlayerHybridPosition = new WorldPosition();
    
    public float DetailMutiplier = 1f;
    private float PrevDetailMutiplier = 1f;

    [NonSerialized]
    // keys golden ratio id, values are lists of clones of that grass
    public Dictionary<int, List<GrassClump>> grassObjectLists = new Dictionary<int, List<GrassClump>>();

    private double bubbleFarX2;
    private float FarNearDiff;
    private int progressiveIndex;
    public void Awake()
		{
		Instance = this; 
		}


    void Start()
        {
        // fail safe values
        CustomMaxGrassClumpsPerType = Mathf.Clamp(CustomMaxGrassClumpsPerType, 2, 10000);
        CustomUpdatesPerTypePerTick = Mathf.Clamp(CustomUpdatesPerTypePerTick, 1, CustomMaxGrassClumpsPerType / 2);
        // Updates per tick are kept between 1 and half the pool, then the pool is rounded down to
        // a multiple of them so the slices wrap exactly. For example, 1000 clumps at 30 per tick
        // becomes 990 clumps in 33 slices.
        CustomMaxGrassClumpsPerType = CustomUpdatesPerTypePerTick * (CustomMaxGrassClumpsPerType / CustomUpdatesPerTypePerTick); //rounds to multiple of update #

        // Far is kept at least 10 beyond near so FarNearDiff, the divisor of the fade, is never
        // below 10.
        if (CustomBubbleFar < CustomBubbleNear + 10f)
            {
            CustomBubbleFar = CustomBubbleNear + 10f;
            }

        // This runs after the clamps above, since GenerateClumpLists sizes the pools from them.
        if (Instance.GrassStyle == eGrassRenderStyle.eGrassRenderStyle_Custom)
            {
            GenerateClumpLists();
            }
        else if (Instance.GrassStyle == eGrassRenderStyle.eGrassRenderStyle_Hybrid)
            {
            GenerateHybridDetails();
            }

        }

    void Update()
        {
        if (Instance.GrassStyle == eGrassRenderStyle.eGrassRenderStyle_Custom)
            {
            UpdateSomeClumps();
            }
        else if (Instance.GrassStyle == eGrassRenderStyle.eGrassRenderStyle_Hybrid)
            {
            UpdateHybridDetails();
            }
        }


    void OnApplicationQuit()
        {

        // Every pooled clump is destroyed on quit and the lists are emptied.
        foreach (List<GrassClump> clumpType in grassObjectLists.Values)
            {
            foreach (GrassClump clump in clumpType)
                {
                Destroy(clump.inst);
                clump.inst = null;
                }
            clumpType.Clear();
            }
        grassObjectLists.Clear();
        }

    public void GenerateHybridDetails()
        {
        forceRegen = true;
        }




    public void GenerateClumpLists()
        {
        bubbleFarX2 = CustomBubbleFar * 2;
        FarNearDiff = CustomBubbleFar - CustomBubbleNear;

        foreach (GrassDefinition def in GrassDefinitions.grassDefs.Values)
            {
            string n = "gc" + def.idx;
            List<GrassClump> grassTypeChildren = new List<GrassClump>();
            grassObjectLists[def.idx] = grassTypeChildren;

            GameObject parent = new GameObject("gcGrp" + def.idx);

            for (int qIdx = 0; qIdx < CustomMaxGrassClumpsPerType; qIdx++)
                {
                GrassClump clump = new GrassClump();
                clump.inst = Instantiate(def.grassClone) as GameObject;
                clump.inst.name = n;
                clump.inst.transform.parent = parent.transform;

                clump.dx = RandomGenerator.Singleton.nextFloatInRange(-CustomBubbleFar, CustomBubbleFar);
                clump.dz = RandomGenerator.Singleton.nextFloatInRange(-CustomBubbleFar, CustomBubbleFar);
                clump.fallOffSalt = (byte)RandomGenerator.Singleton.nextInRange(0, 256);

                clump.inst.SetActive(false);
                clump.inst.transform.rotation = RandomGenerator.Singleton.randomPlanarRotation();
                grassTypeChildren.Add(clump);
                }
            }
        }

    // update a slice of the clumps of each grass type each tick
    public void UpdateSomeClumps()
        {

        if (GrassStyle != eGrassRenderStyle.eGrassRenderStyle_Custom || LocalPlayerManager.p.tdlPlayer == null || LoadingScreen.visible)
            return;

        foreach (List<GrassClump> clumps in grassObjectLists.Values)
            {
            // progressiveIndex is shared by every type, and all pools have the same size. Each
            // tick touches the same slice of each type, so a full pass takes
            // CustomMaxGrassClumpsPerType / CustomUpdatesPerTypePerTick ticks, 100 with the
            // defaults.
            for (int i = progressiveIndex; (i < clumps.Count) && (i < progressiveIndex + CustomUpdatesPerTypePerTick); i++)
                {

                GrassClump Clump = clumps[i];


                // Each clump keeps a fixed world x of dx plus a multiple of 2 × far, picked to lie
                // within far of the player, so it jumps by 2 × far only when it crosses the bubble
                // edge, where its flat distance is at least far and it is hidden. With far 200 and
                // player x 1000, the base is 800, so dx −150 gives 650, which is below 800 and
                // becomes 1050.
                double cloneX = (bubbleFarX2) * System.Math.Floor(LocalPlayerManager.p.tdlPlayer.wp.x / (bubbleFarX2)) + Clump.dx;
                if (cloneX < LocalPlayerManager.p.tdlPlayer.wp.x - CustomBubbleFar)
                    {
                    cloneX += bubbleFarX2;
                    }

                double cloneZ = (bubbleFarX2) * System.Math.Floor(LocalPlayerManager.p.tdlPlayer.wp.z / (bubbleFarX2)) + Clump.dz;
                if (cloneZ < LocalPlayerManager.p.tdlPlayer.wp.z - CustomBubbleFar)
                    {
                    cloneZ += bubbleFarX2;
                    }

                WorldPosition clonewp = new WorldPosition(cloneX, 0, cloneZ);
                float DistToClone = (float)LocalPlayerManager.p.tdlPlayer.wp.distFlatTo(clonewp);

                if (DistToClone < CustomBubbleNear)
                    {
                    clonewp.setAltitude(0);
                    Clump.inst.transform.position = clonewp.toClient();
                    Clump.inst.SetActive(true);
                    }
                else if (DistToClone >= CustomBubbleFar)
                    {
                    // Hidden clumps are still moved so they stay at their lattice spot.
                    Clump.inst.SetActive(false);
                    Clump.inst.transform.position = clonewp.toClient();
                    }
                else
                    {
                    // In the fade band sal rises from 0 at near to 255 at far, and a clump shows
                    // while its salt is at least sal. With near 100, far 200 and distance 150, sal
                    // is 127, so about half the clumps show.
                    byte sal = ((byte)(255f * (DistToClone - CustomBubbleNear) / FarNearDiff));
                    if (Clump.fallOffSalt >= sal)
                        {
                        clonewp.setAltitude(0);
                        Clump.inst.transform.position = clonewp.toClient();
                        Clump.inst.SetActive(true);
                        }
                    else
                        {
                        Clump.inst.SetActive(false);
                        Clump.inst.transform.position = clonewp.toClient();
                        }
                    }
                }
            }

        progressiveIndex += CustomUpdatesPerTypePerTick;
        if (progressiveIndex >= CustomMaxGrassClumpsPerType)
            {
            progressiveIndex = 0;
            }
        }

    // Uses Terrain System detail grass
    //(doodads are still in this mode)
    public void UpdateHybridDetails()
        {

        if (GrassStyle != eGrassRenderStyle.eGrassRenderStyle_Hybrid || LocalPlayerManager.p.tdlPlayer == null || LoadingScreen.visible)
            return;


        // check to see if the detail grass needs to be recalculated
        // forceRegen bypasses this test so we can force an immediate update
        if (PrevDetailMutiplier != DetailMutiplier)
            {
            forceRegen = true;
            PrevDetailMutiplier = DetailMutiplier;
            }
		// A repaint happens when the multiplier has changed, when forceRegen is set, or once the
		// player has moved HybridMoveDistance on the plane since the last repaint.
		if (!forceRegen)
			{
			if (lastPlayerHybridPosition.DiffLocalPlanar(LocalPlayerManager.p.tdlPlayer.wp).magnitude < HybridMoveDistance)
				return;
			}
		
        forceRegen = false;
        Debug.Log("Regen grass around player.");
        lastPlayerHybridPosition = LocalPlayerManager.p.tdlPlayer.wp;//local is fine

        // figure out the detail layer indices for the center of the player
        Terrain globalTerr = TheDeadLinger.tdl.globalTerrain;
        TerrainData globalTerrData = globalTerr.terrainData;
        Vector2 playertd = ScenarioBlock.worldPositionToTerrain(LocalPlayerManager.p.tdlPlayer.wp);
        // The radius in detail cells covers the terrain's detail draw distance plus the move
        // allowed before the next repaint, so the painted area never runs out before the next one.
        float unitsToStudy = (globalTerr.detailObjectDistance + HybridMoveDistance) / ScenarioBlock.metersPerDetailPoint;

        // set a bouding box to define which piece of the zone's detail layer to study
        int mincx = Mathf.Clamp((int)((playertd.x * globalTerrData.detailWidth) - unitsToStudy), 0, globalTerrData.detailWidth - 1);
        // Bounds are clamped to the detail map, so near an edge the region is cut short.
        int mincy = Mathf.Clamp((int)((playertd.y * globalTerrData.detailHeight) - unitsToStudy), 0, globalTerrData.detailHeight - 1);
        int maxcx = Mathf.Clamp((int)((playertd.x * globalTerrData.detailWidth) + unitsToStudy), 0, globalTerrData.detailWidth - 1);
        int maxcy = Mathf.Clamp((int)((playertd.y * globalTerrData.detailHeight) + unitsToStudy), 0, globalTerrData.detailHeight - 1);

		// Only prototype indices 0 to 5 have toggles, so any detail type beyond them is never
		// repainted.
		int numberDetailTypes = globalTerrData.detailPrototypes.Length;

		// for each detail type to be painted...
        for (int dtIdx = 0; dtIdx < numberDetailTypes; dtIdx++)
            {

            // check which detail types are enabled
            if ( !((HybridUseGrass1 && dtIdx == 0)
            ||(HybridUseGrass2 && dtIdx == 1)
            ||(HybridUseWeed1 && dtIdx == 2)
            ||(HybridUseWeed2 && dtIdx == 3)
            ||(HybridUseTall1 && dtIdx == 4)
            ||(HybridUseTall2 && dtIdx == 5)))
                continue;

            // read the region to be updated
            int[,] newDetailLayer = globalTerrData.GetDetailLayer(mincx, mincy,(maxcx-mincx)+ 1, (maxcy - mincy) + 1, dtIdx);

            // for every detail unit in the update area
            for (int cy = mincy; cy <= maxcy; ++cy)
                {
				// Unity detail arrays are indexed [y, x], so here cy walks rows from mincy and cx
				// walks columns from mincx.
				float y1t01 = ((float)cy) / ((float)globalTerrData.detailHeight);

                for (int cx = mincx; cx <= maxcx; ++cx)
                    {
					float x1t01 = ((float)cx) / ((float)globalTerrData.detailWidth);

					// find containing scenario to adjust density (nearest block -> is outside of all z.blocks if == nullptr)
                    WorldPosition wp = ScenarioBlock.terrainPositionToWorldPosition(new Vector2(x1t01,y1t01));

					// Cells outside every scenario block are cleared. Inside one, the block's
					// value is scaled by DetailMutiplier and truncated, so 3 at 0.5 paints 1.
					ScenarioBlock blk = Scenario.Singleton.findScenarioBlock(wp);
                    if(blk == null)
                        {
                        // if the spot is outside of the scenario blocks, just turn it off
                        newDetailLayer[cy - mincy, cx - mincx] = 0;
                        }
                    else
                        {
						// adjust the detail value of this detail by this scenario block's density setting
                        newDetailLayer[cy - mincy, cx - mincx] = (int)(blk.getDetailValue(wp, dtIdx) * DetailMutiplier);
                        }
                    }
                }
			// set the new values for the detail layer
			TheDeadLinger.tdl.globalTerrain.terrainData.SetDetailLayer ( mincx, mincy, dtIdx, newDetailLayer );
            }
        }
    }
