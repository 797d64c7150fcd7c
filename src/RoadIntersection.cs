/*
 * Holds one intersection's world X/Z coordinates plus a width, depth and radian angle.
 */
using UnityEngine;

public class RoadIntersection
{
	public double x;
	public double z;

	public float width;
	public float depth;
	public float radianAngle;

	public RoadIntersection(double wx, double wz, float width, float depth, float radianAngle)
	{
		x = wx;
		z = wz;

		this.width = width;
		this.depth = depth;
		this.radianAngle = radianAngle;
	}
}
