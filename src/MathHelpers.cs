using System;
using UnityEngine;

public static class MathHelpers
{
	const float NEARLY_EQUAL_DISTANCE = 0.01f;

	static string[] compassNames = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };

	/// <summary>
	/// The horizontal perpendicular to the right of v (y up): forward +z gives +x.
	/// </summary>
	public static Vector3 Perpendicular(Vector3 v)
	{
		return new Vector3(v.z, 0f, -v.x);
	}

	/// <summary>
	/// True when a and b are within a centimetre of each other.
	/// </summary>
	public static bool Vector3NearlyEqual(ref Vector3 a, ref Vector3 b)
	{
		float dx = a.x - b.x;
		float dy = a.y - b.y;
		float dz = a.z - b.z;
		return dx * dx + dy * dy + dz * dz < NEARLY_EQUAL_DISTANCE * NEARLY_EQUAL_DISTANCE;
	}

	/// <summary>
	/// The z of the 2D cross product: positive when b turns counter-clockwise from a.
	/// </summary>
	public static float CrossMag(Vector2 a, Vector2 b)
	{
		return a.x * b.y - a.y * b.x;
	}

	/// <summary>
	/// Moves value towards desired by at most maxDeviation.
	/// </summary>
	public static float altitudeClamp(float value, float desired, float maxDeviation)
	{
		if (desired > value + maxDeviation) {
			return value + maxDeviation;
		}
		if (desired < value - maxDeviation) {
			return value - maxDeviation;
		}
		return desired;
	}

	/// <summary>
	/// Squared distance with the vertical difference multiplied by verticalFactor first.
	/// </summary>
	public static float distanceToSquaredExagerateVertical(Vector3 a, Vector3 b, float verticalFactor)
	{
		float dx = a.x - b.x;
		float dy = (a.y - b.y) * verticalFactor;
		float dz = a.z - b.z;
		return dx * dx + dy * dy + dz * dz;
	}

	/// <summary>
	/// Length of v in the horizontal (x, z) plane.
	/// </summary>
	public static float planarDistance(Vector3 v)
	{
		return Mathf.Sqrt(v.x * v.x + v.z * v.z);
	}

	/// <summary>
	/// The heading of v in degrees 0..360 on the same scale as a transform's eulerAngles.y: +z is 0,
	/// +x is 90.
	/// </summary>
	public static float vectorToCompassHeadingDeg(Vector3 v)
	{
		float deg = Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
		if (deg < 0f) {
			deg += 360f;
		}
		return deg;
	}

	/// <summary>
	/// N, NE, E, SE, S, SW, W or NW for a heading on the eulerAngles.y scale. The names follow the
	/// HUD's map coordinates (InGameHud shows X = -z and Y = x), so facing +x is north and facing -z
	/// is east.
	/// </summary>
	public static string compassHeadingName(float headingDeg)
	{
		int sector = Mathf.RoundToInt((headingDeg - 90f) / 45f) % 8;
		if (sector < 0) {
			sector += 8;
		}
		return compassNames[sector];
	}

	public static string TDLToString(this Vector3 v)
	{
		return string.Format("({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);
	}
}
