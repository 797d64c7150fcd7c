/*
 * Models a rectangle on the ground plane with a double-precision center, a width and height along
 * its own axes, and a rotation about the vertical axis. Every constructor except the parameterless
 * one ends in computerDerivedVars, which caches the half sizes, the cosine and sine of the
 * rotation and the terrain altitude at the center, so those fields must be set before it runs. The
 * pairs pointRectRelativeToWorld/pointToRectRelative and rotationOnly/unrotationOnly convert
 * between rect-local and world offsets using those cached values. The containment, overlap and
 * buildability tests sample the four corners or the center through these transforms, and
 * randomPositionInRectangle draws points in local space before mapping them to world space.
 */
using System;
using UnityEngine;

public class WorldRect 
{
    /// <summary>
    /// Marker held in m_distFromVPoint until a real distance is assigned; a distance can't be
    /// negative, so -1 can be told apart from any real value.
    /// </summary>
    static readonly float WORLD_RECT_UNSET = -1;

    // ---------------------------------
    // Data
    // ---------------------------------
    public double m_x;				// world space center x
    public double m_z;				// world space center z
    public float m_altitude;				// height of a depression or so -- specific planar place
    public float m_w;				// unrotated width
    public float m_h;				// unrotated height
    /// <summary>
    /// Half of m_w; computerDerivedVars recomputes it along with m_hHalf, and every corner and
    /// containment test reads these rather than m_w and m_h.
    /// </summary>
    public float m_wHalf;				// unrotated width
    public float m_hHalf;				// unrotated height
    public float m_rotationRad;		// rotation in radians; 0 is z-axis going up -- try "0 pi/2 radians" into radians in you mind, positive turns to the right
    public eWorldRectUseFlags m_useFlag;		// specific use flag
    public float m_distFromVPoint;	// distance from the view point

    // Ignore these two
    public bool m_isNearVpoint;
    public eWorldRectProcessingBits procBits;

    // Derived values
    public float m_cosa;
    /// <summary>
    /// Cosine and sine of m_rotationRad, cached by computerDerivedVars; every coordinate transform
    /// reads them, so assigning m_rotationRad directly leaves them stale.
    /// </summary>
    public float m_sina;
    

    /// <summary>
    /// Shared noise sources for all rects; randomPositionInRectangle reads g_1KM_A in both clumpy
    /// distribution styles.
    /// </summary>
    public static Perlin g_1KM_A = new Perlin(33245677, 1100021);
    public static Perlin g_1KM_B = new Perlin(31245617, 41100021);
    public static Perlin g_100M_A = new Perlin(33249677, 1907021);
    public static Perlin g_100M_B = new Perlin(33225677, 1100321);

    /// <summary>
    /// Leaves a zero-size, unrotated rect at the origin without calling computerDerivedVars, so
    /// m_altitude is not computed; the identity cos/sin values are set by hand so the transforms
    /// still work.
    /// </summary>
    public WorldRect()
    {
        m_x = 0;
        m_z = 0;
        m_w = 0;
        m_h = 0;
        m_rotationRad = 0;
        m_useFlag = eWorldRectUseFlags.WorldRectUseFlag_Empty;
        m_wHalf = m_w * 0.5f;
        m_hHalf = m_h * 0.5f;

        m_cosa = 1;
        m_sina = 0;

        m_distFromVPoint = WORLD_RECT_UNSET;
    }

    /// <summary>
    /// Copies geometry only: the use flag resets to Empty rather than coming from r, and altitude
    /// and the other derived values are recomputed rather than copied.
    /// </summary>
    public WorldRect(WorldRect r)
    {
        m_x = r.m_x;
        m_z = r.m_z;
        m_w = r.m_w;
        m_h = r.m_h;
        m_rotationRad = r.m_rotationRad;
        
        m_useFlag = eWorldRectUseFlags.WorldRectUseFlag_Empty;

        computerDerivedVars();
   }

    public WorldRect(double x, double z, float w, float h, float rotationRad, eWorldRectUseFlags useFlag)
    {
        m_x = x;
        m_z = z;
        m_w = w;
        m_h = h;
        m_rotationRad = rotationRad;
        m_useFlag = useFlag;


        computerDerivedVars();
    }



    /// <summary>
    /// Covers one whole scenario block: each center coordinate is the block's world start plus half
    /// a block, with no rotation and the Invalid flag.
    /// </summary>
    public WorldRect(ScenarioBlock b)
    {
        m_x = Scenario.BlockIndexToWorldDistance(b.m_x) + ScenarioBlock.HALF_BLOCK_SIZED;
        m_z = Scenario.BlockIndexToWorldDistance(b.m_z) + ScenarioBlock.HALF_BLOCK_SIZED;

        m_w = ScenarioBlock.BLOCK_SIZEF;
        m_h = ScenarioBlock.BLOCK_SIZEF;
        m_rotationRad = 0;
        m_useFlag = eWorldRectUseFlags.WorldRectUseFlag_Invalid;

        computerDerivedVars();
    }

    /// <summary>
    /// Must run after any change to size, rotation or center; it also resets m_distFromVPoint to
    /// unset and samples terrain altitude at the truncated center through
    /// TerrainVPoint.findOrCreate for the block holding it, so each construction touches terrain
    /// generation.
    /// </summary>
    void computerDerivedVars()
    {
        m_wHalf = m_w * 0.5f;
        m_hHalf = m_h * 0.5f;
        m_cosa = Mathf.Cos(m_rotationRad);
        m_sina = Mathf.Sin(m_rotationRad);
    
        m_distFromVPoint = WORLD_RECT_UNSET;


        TerrainVPoint vp = TerrainVPoint.findOrCreate(Scenario.WorldDistanceToBlockIndex(m_x),
            Scenario.WorldDistanceToBlockIndex(m_z));

        m_altitude = TerrainGenerator.computeAltitudeByPerlinAndBiomeType((int)m_x, (int)m_z, vp);
    }

    /// <summary>
    /// The insets apply to both sides, so each dimension loses twice the inset: a 10 by 6 rect
    /// shrunk by (1, 0.5) becomes 8 by 5 at the same center and rotation, with the use flag reset
    /// to Empty.
    /// </summary>
    public WorldRect shrink(float xInset, float zInset)
    {
        return new WorldRect(m_x, m_z, m_w - xInset * 2, m_h - zInset * 2, m_rotationRad, eWorldRectUseFlags.WorldRectUseFlag_Empty);
    }

    /// <summary>
    /// Negates the insets, so expand(1, 0.5) on a 10 by 6 rect gives 12 by 7.
    /// </summary>
    public WorldRect expand(float xInset, float zInset)
    {
        return shrink(-xInset, -zInset);
    }

    /// <summary>
    /// Moves the point into rect-local axes and tests half-open ranges: with width 10, local x of
    /// -5 is inside but 5 is not, so a point on an edge shared by two abutting rects of the same
    /// rotation belongs to only one.
    /// </summary>
    public bool contains(WorldPosition wp)
    {
        float dx, dz;
        pointToRectRelative(wp.x, wp.z,
            out dx,
            out dz);
        
        return dx >= -m_wHalf && dx < m_wHalf &&
               dz >= -m_hHalf && dz < m_hHalf;
    }

    /// <summary>
    /// Returns the quarter of this rect on its local negative x and negative z side: for 20 by 10
    /// the new center is at local (-5, -2.5) with size 10 by 5, spanning local x -10..0 and z
    /// -5..0.
    /// </summary>
    public WorldRect halfRect()
    {
        double wx, wz;
        pointRectRelativeToWorld(-m_wHalf * 0.5f, -m_hHalf * 0.5f,
            out wx, out wz);
        
        return new WorldRect(wx, wz,
             m_wHalf, m_hHalf, m_rotationRad, eWorldRectUseFlags.WorldRectUseFlag_Empty);
    }

    /// <summary>
    /// Steps whole tiles along the rect's own rotated axes: dx = 1 moves the center m_w along local
    /// x, dz = -1 moves it m_h back along local z, with size and rotation unchanged.
    /// </summary>
    private WorldRect offsetTiledRect(int dx, int dz)
    {
        double wx, wz;

        pointRectRelativeToWorld(dx * m_w, dz * m_h,
            out wx, out wz);


        return new WorldRect(wx, wz, m_w, m_h, m_rotationRad, eWorldRectUseFlags.WorldRectUseFlag_Empty);
    }

    /// <summary>
    /// Converts the radian rotation to degrees about the vertical axis, so pi/2 becomes 90.
    /// </summary>
    public Quaternion getRotationQuat()
    {
        return Quaternion.Euler(0, 180.0f / (float)Math.PI * m_rotationRad, 0);
    }

    /// <summary>
    /// The y of 100 is fixed, not the terrain height; callers that need ground height set it
    /// themselves, as isHouseBuildable does.
    /// </summary>
    public WorldPosition getCenterWorldPosition()
    {
        return new WorldPosition(m_x, 100f, m_z);
    }

    /// <summary>
    /// Rotates a rect-local offset by the cached angle and adds the center. With rotation pi/2 (cos
    /// 0, sin 1), local (0, 1) maps to the center plus (1, 0) in world x,z, and local (1, 0) maps
    /// to the center plus (0, -1), matching a right turn.
    /// </summary>
    public void pointRectRelativeToWorld(float rrX, float rrZ, 
        out double wX, out double wZ)
    {
        wZ = m_z + rrZ * m_cosa - rrX * m_sina;
        wX = m_x + rrX * m_cosa + rrZ * m_sina;
    }

    /// <summary>
    /// Produces the same point as the out-parameter overload. Keep the two in step if either
    /// changes.
    /// </summary>
    public WorldPosition pointRectRelativeToWorld(float rrX, float rrZ, bool setYToAltitude)
    {
        double oz = rrZ * m_cosa - rrX * m_sina;
        double ox = rrX * m_cosa + rrZ * m_sina;
        double wz = m_z + oz;
        double wx = m_x + ox;

        // Without setYToAltitude, y stays fixed at 100; with it, the scenario's altitude at the
        // world point replaces it.
        float ald = 100f;
        if(setYToAltitude)
        {
            ald = Scenario.Singleton.altitudeAt(new WorldPosition(wx,
                ald, wz));
        }

        return new WorldPosition(wx, ald, wz);
    }

    /// <summary>
    /// Inverse of pointRectRelativeToWorld: subtracts the center, narrows to float, then rotates by
    /// the negated angle. Sending the result back through the forward transform returns the
    /// original point, up to float precision.
    /// </summary>
    public void pointToRectRelative(double worldX, double worldZ, 
        out float boxX, out float boxZ)
    {
        float wx = (float)(worldX - m_x);
        float wz = (float)(worldZ - m_z);

        boxZ = wz * m_cosa - wx * -m_sina;
        boxX = wx * m_cosa + wz * -m_sina;
    }

    /// <summary>
    /// Same rotation as pointRectRelativeToWorld without adding the center, for offsets and
    /// directions.
    /// </summary>
    public void rotationOnly(float dx, float dz, 
        out float newX, out float newZ)
    {
        newZ = dz * m_cosa - dx * m_sina;
        newX = dx * m_cosa + dz * m_sina;
    }

    /// <summary>
    /// Inverse of rotationOnly, matching pointToRectRelative without the center subtraction.
    /// </summary>
    public void unrotationOnly(float dx, float dz, 
        out float newX, out float newZ)
    {
        newZ = dz * m_cosa - dx * -m_sina;
        newX = dx * m_cosa + dz * -m_sina;
    }

    /// <summary>
    /// Offset on x and z only, with y zero, narrowed to float.
    /// </summary>
    public Vector3 relativeToScenarioBlockCenter(ScenarioBlock sb)
    {
        WorldPosition wp = sb.getWorldPositionOfCenter();
        return new Vector3((float)(m_x - wp.x), 0,
            (float)(m_z - wp.z));
    }

    public Vector3 relativeToScenarioBlockCorner(ScenarioBlock sb)
    {
        WorldPosition wp = sb.getWorldPositionOfCorner();
        return new Vector3((float)(m_x - wp.x), 0,
            (float)(m_z - wp.z));
    }

    /// <summary>
    /// Samples local offsets uniformly within the half sizes, optionally reshapes them by style,
    /// then maps them to world space through the rotation.
    /// </summary>
    public WorldPosition randomPositionInRectangle(RandomGenerator gen, bool setYAltitude, eDistributionStyle distStyle)
    {
        float dx, dz;
        float inset = 0;
        float hw = m_wHalf - inset;
        float hh = m_hHalf - inset;
        

        // Shrinks the sampling range to 80 percent so points stay away from the edges: a half
        // width of 10 gives offsets in -8..8.
        if (distStyle == eDistributionStyle.DistribStyle_CenterBiased)
        {
            hw *= 0.8f;
            hh *= 0.8f;
        }

        dx = gen.nextFloatInRange(-(hw),
            (hw));
        dz = gen.nextFloatInRange(-(hh),
            (hh));


        // Adds a smooth noise offset, the sum of two noise samples at different scales taken at
        // the candidate's world position, times 500, so nearby candidates shift alike and points
        // gather into clumps.
        if (distStyle == eDistributionStyle.DistribStyle_ClumpyDistributionKm)
        {
            float ox = g_1KM_A.smoothNoise2D((float)(m_x + dx) / 1057.0f,
                (float)(m_z + dz) / 875.0f) +
                g_1KM_A.smoothNoise2D((float)(m_x + dx) / 601.0f,
                (float)(m_z + dz) / 597.0f);

            float oz = g_1KM_A.smoothNoise2D((float)(m_x + dx) / 1021.0f,
                (float)(m_z + dz) / 971.0f) +
                g_1KM_A.smoothNoise2D((float)(m_x + dx) / 301.0f,
                (float)(m_z + dz) / 497.0f);

            ox *= 500.0f;
            oz *= 500.0f;

            dx += ox;
            dz += oz;

            // Folds an overshoot back by one half size rather than taking a modulo: with hw 50, dx
            // 30 plus an offset of 40 gives 70, which becomes 20.
            if (dx > hw)
            {
                dx -= hw;
            }
            else if (dx < -hw)
            {
                dx += hw;
            }


            if (dz > hh)
            {
                dz -= hh;
            }
            else if (dz < -hh)
            {
                dz += hh;
            }
        }
        else if (distStyle == eDistributionStyle.DistribStyle_ClumpyDistribution100m)
        {
            // Same scheme with finer noise scales and a multiplier of 50 instead of 500, giving
            // smaller offsets and tighter clumps.
            float ox = g_1KM_A.smoothNoise2D((float)(m_x + dx) / 107.0f,
                (float)(m_z + dz) / 85.0f) +
                g_1KM_A.smoothNoise2D((float)(m_x + dx) / 1.0f,
                (float)(m_z + dz) / 57.0f);

            float oz = g_1KM_A.smoothNoise2D((float)(m_x + dx) / 121.0f,
                (float)(m_z + dz) / 91.0f) +
                g_1KM_A.smoothNoise2D((float)(m_x + dx) / 31.0f,
                (float)(m_z + dz) / 47.0f);

            ox *= 50.0f;
            oz *= 50.0f;

            dx += ox;
            dz += oz;

            if (dx > hw)
            {
                dx -= hw;
            }
            else if (dx < -hw)
            {
                dx += hw;
            }

            if (dz > hh)
            {
                dz -= hh;
            }
            else if (dz < -hh)
            {
                dz += hh;
            }
        }

            // Styles other than the two clumpy ones, such as center-biased, skip the reshaping and
            // use the uniform sample as drawn.
            return pointRectRelativeToWorld(dx, dz, setYAltitude);
    }

    /// <summary>
    /// Checks the four rotated corners in turn and fails as soon as one sits more than 2.5 above or
    /// below the center's ground height or lies outside blk: a center at 10 with a corner at 12.6
    /// fails.
    /// </summary>
    public bool isHouseBuildable(ScenarioBlock blk)
    {
        WorldPosition c = getCenterWorldPosition();

        // setAltitude(0) puts the center on the ground, and the last constructor argument puts
        // each corner on the ground, so ground heights are compared.
        c.setAltitude(0f);

        Quaternion q = Quaternion.Euler(0, 180.0f / (float)Math.PI * m_rotationRad, 0);


        WorldPosition w = new WorldPosition(c, q, m_wHalf, 0, m_hHalf, true);

        if (Mathf.Abs(c.y - w.y) > 2.5f) return false;

        if (!blk.containsWorldPoint(w))
            return false;

        w = new WorldPosition(c, q, -m_wHalf, 0, m_hHalf, true);
        if (Mathf.Abs(c.y - w.y) > 2.5f) return false;

        if (!blk.containsWorldPoint(w))
            return false;

        w = new WorldPosition(c, q, -m_wHalf, 0, -m_hHalf, true);
        if (Mathf.Abs(c.y - w.y) > 2.5f) return false;

        if (!blk.containsWorldPoint(w))
            return false;

        w = new WorldPosition(c, q, m_wHalf, 0, -m_hHalf, true);
        if (Mathf.Abs(c.y - w.y) > 2.5f) return false;

        if (!blk.containsWorldPoint(w))
            return false;

        return true;
    }

    /// <summary>
    /// Returns the spread of terrain altitude over the four corners of the unrotated box around the
    /// center, sampled at truncated integer coordinates: corner heights 3, 5, 4 and 9 give 6.
    /// </summary>
    public float calcVariation(TerrainVPoint vp)
    {
        float va, vb, vc, vd;
        float vmax, vmin;

        va = TerrainGenerator.computeAltitudeByPerlinAndBiomeType((int)(m_x - m_wHalf), (int)(m_z - m_hHalf), vp);
        vb = TerrainGenerator.computeAltitudeByPerlinAndBiomeType((int)(m_x + m_wHalf), (int)(m_z - m_hHalf), vp);
        vc = TerrainGenerator.computeAltitudeByPerlinAndBiomeType((int)(m_x - m_wHalf), (int)(m_z + m_hHalf), vp);
        vd = TerrainGenerator.computeAltitudeByPerlinAndBiomeType((int)(m_x + m_wHalf), (int)(m_z + m_hHalf), vp);


        vmax = Mathf.Max(Mathf.Max(va, vb), Mathf.Max(vc, vd));
        vmin = Mathf.Min(Mathf.Min(va, vb), Mathf.Min(vc, vd));

        return vmax - vmin;
    }


    /// <summary>
    /// Requires each of the four rotated corners to be inside v, stopping at the first that isn't.
    /// </summary>
    public bool isInside(TerrainVPoint v)
    {
        WorldPosition wp;

        wp = pointRectRelativeToWorld(m_wHalf, m_hHalf, false);
        if (!v.containsPoint(wp))
        {
            return false;
        }

        wp = pointRectRelativeToWorld(-m_wHalf, -m_hHalf, false);
        if (!v.containsPoint(wp))
        {
            return false;
        }
        wp = pointRectRelativeToWorld(m_wHalf, -m_hHalf, false);
        if (!v.containsPoint(wp))
        {
            return false;
        }

        wp = pointRectRelativeToWorld(-m_wHalf, m_hHalf, false);
        if (!v.containsPoint(wp))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same corner test, checked against a scenario block.
    /// </summary>
    public bool isInsideScenarioBlock(ScenarioBlock blk)
    {
        WorldPosition wp;

        wp = pointRectRelativeToWorld(m_wHalf, m_hHalf, false);
        if (!blk.containsWorldPoint(wp))
        {
            return false;
        }

        wp = pointRectRelativeToWorld(-m_wHalf, -m_hHalf, false);
        if (!blk.containsWorldPoint(wp))
        {
            return false;
        }
        wp = pointRectRelativeToWorld(m_wHalf, -m_hHalf, false);
        if (!blk.containsWorldPoint(wp))
        {
            return false;
        }
        
        wp = pointRectRelativeToWorld(-m_wHalf, m_hHalf, false);
        if (!blk.containsWorldPoint(wp))
        {
            return false;
        }
        return true;
    }

    public bool isCenterInsideScenarioBlock(ScenarioBlock blk)
    {
        return blk.containsWorldPoint(getCenterWorldPosition());
    }

    /// <summary>
    /// True as soon as any rotated corner lies in blk, with extra passed to the block's test; only
    /// corners are sampled, so an overlap that contains none of this rect's corners returns false.
    /// </summary>
    public bool isAnyPartInsideScenarioBlock(ScenarioBlock blk, float extra)
    {
        WorldPosition wp;

        wp = pointRectRelativeToWorld(m_wHalf, m_hHalf, false);
        if (blk.containsWorldPoint(wp, extra))
        {
            return true;
        }
         
        wp = pointRectRelativeToWorld(-m_wHalf, -m_hHalf, false);
        if (blk.containsWorldPoint(wp, extra))
        {
            return true;
        }

        wp = pointRectRelativeToWorld(m_wHalf, -m_hHalf, false);
        if (blk.containsWorldPoint(wp, extra))
        {
            return true;
        }
 
        wp = pointRectRelativeToWorld(-m_wHalf, m_hHalf, false);
        if (blk.containsWorldPoint(wp, extra))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each corner must pass r.contains, which uses r's rotation and half-open edges, so a rect
    /// tested against an identical copy returns false because its positive corners land on excluded
    /// edges.
    /// </summary>
    public bool isInsideRect(WorldRect r)
    {
        WorldPosition wp;

        wp = pointRectRelativeToWorld(-m_wHalf, -m_hHalf, false);
        if (!r.contains(wp))
        {
            return false;
        }
        wp = pointRectRelativeToWorld(m_wHalf, -m_hHalf, false);
        if (!r.contains(wp))
        {
            return false;
        }
        wp = pointRectRelativeToWorld(m_wHalf, m_hHalf, false);
        if (!r.contains(wp))
        {
            return false;
        }

        wp = pointRectRelativeToWorld(-m_wHalf, m_hHalf, false);
        if (!r.contains(wp))
        {
            return false;
        }
        return true;
    }

    public bool isCenterInsideRect(WorldRect r)
    {
        return r.contains(getCenterWorldPosition());
    }

    /// <summary>
    /// Same corner sampling as isAnyPartInsideScenarioBlock, tested with r.contains.
    /// </summary>
    public bool isAnyPartInsideRect(WorldRect r)
    {
        WorldPosition wp;
        wp = pointRectRelativeToWorld(-m_wHalf, -m_hHalf, false);

        if (r.contains(wp))
        {
            return true;
        }
        
        wp = pointRectRelativeToWorld(m_wHalf, -m_hHalf, false);
        if (r.contains(wp))
        {
            return true;
        }
       
        wp = pointRectRelativeToWorld(m_wHalf, m_hHalf, false);
        if (r.contains(wp))
        {
            return true;
        }

        wp = pointRectRelativeToWorld(-m_wHalf, m_hHalf, false);
        if (r.contains(wp))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses no state of this rect: it snaps the point to its block index and returns the unrotated,
    /// block-sized rect centered in that block, so index 3 gives a center at 3 * BLOCK_SIZE +
    /// HALF_BLOCK_SIZE.
    /// </summary>
    public WorldRect makeScenarioBlockWorldRectThatContainsPoint(WorldPosition wp)
    {
        int cx = Scenario.WorldDistanceToBlockIndex(wp.x);
        int cz = Scenario.WorldDistanceToBlockIndex(wp.z);

        double wx = (cx * ScenarioBlock.BLOCK_SIZE) + ScenarioBlock.HALF_BLOCK_SIZE;
        double wz = (cz * ScenarioBlock.BLOCK_SIZE) + ScenarioBlock.HALF_BLOCK_SIZE;


        return new WorldRect(wx, wz,
            ScenarioBlock.BLOCK_SIZEF, ScenarioBlock.BLOCK_SIZEF,
            0, eWorldRectUseFlags.WorldRectUseFlag_Empty);
    }

    /// <summary>
    /// Hands this rect to the scenario's use grid.
    /// </summary>
    public void markUseGrid()
    {
        Scenario.Singleton.setUseGrid(this);
    }

    /// <summary>
    /// True when the Level bit is set in procBits, whatever other bits are also set; hasMarkUseFlag
    /// tests the MarkUsed bit the same way.
    /// </summary>
    public bool hasLevelFlag
    {
        get
        {
            return ((procBits & eWorldRectProcessingBits.eWorldRectProcessingBits_Level)
                == (eWorldRectProcessingBits.eWorldRectProcessingBits_Level));
        }
    }

    public bool hasMarkUseFlag
    {
        get
        {
            return ((procBits & eWorldRectProcessingBits.eWorldRectProcessingBits_MarkUsed)
                == eWorldRectProcessingBits.eWorldRectProcessingBits_MarkUsed);
        }
    }

    /// <summary>
    /// True only when procBits equals None exactly.
    /// </summary>
    public bool hasNoProcFlags
    {
        get
        {
            return (procBits == eWorldRectProcessingBits.eWorldRectProcessingBits_None);
        }
    }
}
