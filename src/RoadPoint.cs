using UnityEngine;

public class RoadPoint
{
	// world coordinates.  some time in the future (when we switch to double), this can be doubles.
	public double x , z;
	public float extrusionWidth;
	/// <summary>
	/// Also cuts the strip: a false value ends the road at this point.
	/// </summary>
	public bool connected;  // true=>next point and this point are a contigous road.  False=>they are not,
	
	/// <summary>
	/// Only valid after makeRoadMesh has run on this point.
	/// </summary>
	public Vector2 xz;  // client world coordinates.  filled in by RoadMeshMaker.

	public RoadPoint(double wx, double wz, float extrWidth, bool connected)
	{
		x = wx;
		z = wz;
		extrusionWidth = extrWidth;
		this.connected = connected;
	}
}
