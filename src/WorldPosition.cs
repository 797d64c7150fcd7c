using System;
using UnityEngine;

/*
 * Vector3 HAS A UNITY BUG WITH CONVERTING BETWEEN FLOAT AND DOUBLE
 *   a = b;   should be a == b but not always true
 *   tests for equality in code similar to a == b won't always be true.
 */

/* Now when I need absolute world pos --  double xzDistToClient(WorldPosition test) with cameraWorldPos */
//
// THIS CLASS IS ABOUT THE ABSOLUTE WORLD POSITION. NEVER THINK OF BLOCK POSITION OR ANYTHING BLOCK RELATED IN THIS CLASS.
//
public class WorldPosition
{
    // always use regular vector world position (y component) for altitude
    // altitude will always be in regular sync
    public double x;
    /// <summary>
    /// y is a float and holds altitude, while x and z are doubles so large world coordinates keep
    /// their precision.
    /// </summary>
    public float y;
    public double z;

    public WorldPosition()
    {
        x = 0;
        y = 0;
        z = 0;
    }

    public WorldPosition(double xx, float yy, double zz)
    {
        x = xx;
        y = yy;
        z = zz;
    }

    public WorldPosition(WorldPosition wp)
    {
        x = wp.x;
        y = wp.y;
        z = wp.z;
    }
    
    public WorldPosition(WorldPosition wp, double dx, float dy, double dz)
    {
        x = wp.x + dx;
        y = wp.y + dy;
        z = wp.z + dz;
    }

    public WorldPosition(int xidx, int zidx, Vector3 pos)
    {
        // Block index times block size plus a local offset; with a BLOCK_SIZE of 100, index 3 and
        // offset 12.5 give x = 312.5.
        x = xidx * ScenarioBlock.BLOCK_SIZE + pos.x;
        y = pos.y;
        z = zidx * ScenarioBlock.BLOCK_SIZE + pos.z;
    }

    public WorldPosition(int xidx, int zidx, float xx, float yy, float zz)
    {
        x = xidx * ScenarioBlock.BLOCK_SIZE + xx;
        y = yy;
        z = zidx * ScenarioBlock.BLOCK_SIZE + zz;
    }

    public WorldPosition(WorldPosition origin, Quaternion quat, float dx, float dy, float dz, bool setAltitudeFlag)
    {
        Vector3 vec = new Vector3(dx, dy, dz);
        // The rotated offset is added to the origin; setAltitudeFlag instead makes dy a height
        // above terrain.
        vec         = quat * vec;
        x           = origin.x + vec.x;
        y           = origin.y + vec.y;
        z           = origin.z + vec.z;

        if (setAltitudeFlag)
            this.setAltitude(dy);
    }

    //============================================  
    // CLIENT MUST SET THIS CENTER EVERY FRAME ON.
    // g_ClientWorldCenter shoud always be the camera's current world position

    public static WorldPosition g_ClientWorldCenter = new WorldPosition(0, 0, 0);

    public static readonly float MAX_PLAYER_DISTANCE_EITHER_AXIS = 1000;

    /// <summary>
    /// Client coordinates are relative to the camera center on x and z so float precision holds
    /// near the camera; y is passed through unchanged.
    /// </summary>
    public static Vector3 worldToClient(WorldPosition wp)
    {
        return new Vector3((float)(wp.x - g_ClientWorldCenter.x), wp.y, (float)(wp.z - g_ClientWorldCenter.z));
    }

    public static Vector3 worldToClient(double x, float y, double z)
    {
        return new Vector3((float)(x - g_ClientWorldCenter.x), y, (float)(z - g_ClientWorldCenter.z));
    }

    public static Vector2 worldXZToClient(double wx, double wz)
    {
        return new Vector2((float)(wx - g_ClientWorldCenter.x), (float)(wz - g_ClientWorldCenter.z));
    }

    public bool isZero
    {
        get
        {
            // This is exact float equality, so a value just off zero after arithmetic is not zero.
            return x == 0 && y == 0 && z == 0;
        }
    }
    //=======================================================================================

    public static WorldPosition clientToWorld(Vector3 cp)
    {
        // The sum also adds the center's y, so y is reset to the client y, which already is the
        // world altitude.
        WorldPosition wp  = (g_ClientWorldCenter + cp);
        wp.y = cp.y;
        return wp;
    }

    public static WorldPosition clientToWorld(float clientX, float clientZ)
    {
        WorldPosition wp = (g_ClientWorldCenter + new Vector3(clientX, 0, clientZ));
        return wp;
    }

    //-------------------------------------------
    //Set altitude to terrain height + voffset
    public WorldPosition setAltitude(float voffset)
    {
        // Needs Scenario.Singleton to exist, and it changes this instance and returns it for
        // chaining.
        y = Scenario.Singleton.altitudeAt(this) + voffset;
        return this;
    }

    public override string ToString()
    {
        return String.Format("WP:{0:####0.0} {1:####0.0} {2:####0.0}", x, y, z);
    }

    public Vector3 toClient()
    {
        return worldToClient(this);
    }

    public int idxCalc(double d)
    {
        // Floor keeps negative values in the right block: with a size of 100, -0.5 gives index -1
        // and not 0.
        double result = (Math.Floor(d / ScenarioBlock.BLOCK_SIZED));   // world x/z always be positive
        return (int)result;
    }

    public int xIdx()
    {
        return idxCalc(x);
    }

    public int zIdx()
    {
        return idxCalc(z);
    }

    public double xBlockBase()
    {
        return xIdx() * ScenarioBlock.BLOCK_SIZED;
    }

    public double zBlockBase()
    {
        return zIdx() * ScenarioBlock.BLOCK_SIZED;
    }

    public float xBlockOffset()
    {
        // The offset lies in [0, BLOCK_SIZED); for x = 312.5 with a size of 100 it is 12.5.
        return (float)(x - xBlockBase());
    }

    public float zBlockOffset()
    {
        return (float)(z - zBlockBase());
    }

    public double distTo(WorldPosition other)
    {
        return Math.Sqrt(distToSquared(other));
    }

    public double distToSquared(WorldPosition other)
    {
        double xDiff    = x - other.x;
        // yDiff is a float, so vertical error is at float precision while x and z stay double.
        float  yDiff    = y - other.y;
        double zDiff    = z - other.z;
        return xDiff * xDiff + yDiff * yDiff + zDiff * zDiff;
    }
    

    // planar distance to squared
    public double distFlatToSquared(WorldPosition other)
    {
        double xDiff    = x - other.x;
        double zDiff    = z - other.z;
        return xDiff * xDiff + zDiff * zDiff;
    }

    // planar distance to squared
    public double distFlatToSquared(double ox, double oz)
    {
        double xDiff    = x - ox;
        double zDiff    = z - oz;
        return xDiff * xDiff + zDiff * zDiff;
    }

    // planar distance to
    public double distFlatTo(WorldPosition other)
    {
        double xDiff = x - other.x;
        double zDiff = z - other.z;
        return Math.Sqrt(xDiff * xDiff + zDiff * zDiff);
    }

    public bool nearlyEqual(WorldPosition other)
    {
        // Each axis must be within 0.1 separately; this is a box test, not a distance test.
        return Math.Abs(x - other.x) < 0.1 && Mathf.Abs(y - other.y) < 0.1f && Math.Abs(z - other.z) < 0.1;
    }

    public void plus(float dx, float dy, float dz)
    {
        x += dx;
        y += dy;
        z += dz;
    }

    public void plus(double dx, float dy, double dz)
    {
        x += dx;
        y += dy;
        z += dz;
    }

    public void plus(Vector3 v)
    {
        x += (double)v.x;
        y += v.y;
        z += (double)v.z;
    }

    public void plus(Vector2 v)
    {
        x += (double)v.x;
        z += (double)v.y;
    }

    public void plus(WorldPosition wp)
    {
        x += wp.x;
        y += wp.y;
        z += wp.z;
    }

    public void minus(float dx, float dy, float dz)
    {
        x -= dx;
        y -= dy;
        z -= dz;
    }

    public void minus(double dx, float dy, double dz)
    {
        x -= dx;
        y -= dy;
        z -= dz;
    }

    public void minus(Vector3 v)
    {
        x -= v.x;
        y -= v.y;
        z -= v.z;
    }

    public void minus(Vector2 v)
    {
        x -= v.x;
        z -= v.y;
    }

    public void minus(WorldPosition wp)
    {
        x -= wp.x;
        y -= wp.y;
        z -= wp.z;
    }

    // returns position as a vector3, suitable for local coords
    // used to help translate from world to client.
    public Vector3 DiffLocal(WorldPosition other)
    {
        return new Vector3((float)(x - other.x), y - other.y, (float)(z - other.z));
    }
    // does not check y value
    public Vector2 DiffLocalPlanar(WorldPosition other)
    {
        return new Vector2((float)(x - other.x), (float)(z - other.z));
    }

    public WorldPosition TerrainGridLocation()
    {
        // The 0.01 nudge stops a value just under a grid line from flooring to the cell below it.
        float xround = (float)((x+0.01f) / ScenarioBlock.heightMapMetersPerPoint);
        float zround = (float)((z+0.01f) / ScenarioBlock.heightMapMetersPerPoint);

        xround = Mathf.FloorToInt(xround) * ScenarioBlock.heightMapMetersPerPoint;
        zround = Mathf.FloorToInt(zround) * ScenarioBlock.heightMapMetersPerPoint;

        // The floored grid values pass through float, so far from the origin they lose precision.
        return new WorldPosition((double)xround, y, (double)zround);
    }

    // ===============================================
    // +add / +sub / +set

    public static WorldPosition operator +(WorldPosition a, WorldPosition b)
    {
        return new WorldPosition(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static WorldPosition operator +(WorldPosition a, Vector3 b)
    {
        return new WorldPosition(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    /// <summary>
    /// Add a value to a WorldPosition.
    /// Do not use this operator unless you mean to translate the world position by the vector parameters.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns>New world position</returns>
    public static WorldPosition operator +(WorldPosition a, Vector2 b)
    {
        // A Vector2 maps to x and z, its y adding to world z, and altitude is left as it is.
        return new WorldPosition(a.x + b.x, a.y, a.z + b.y);
    }

    public static WorldPosition operator -(WorldPosition a, WorldPosition b)
    {
        return new WorldPosition(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static WorldPosition operator -(WorldPosition a, Vector3 b)
    {
        return new WorldPosition(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    /// <summary>
    /// Subtract a value from a WorldPosition.
    /// Do not use this operator unless you mean to translate the world position by the vector parameters.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns>New world position</returns>
    public static WorldPosition operator -(WorldPosition a, Vector2 b)
    {
        return new WorldPosition(a.x - b.x, a.y, a.z - b.y);
    }




}
