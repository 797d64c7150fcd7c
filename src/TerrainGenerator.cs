using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The procedural ground height. Smooth value noise made from Perlin.smoothNoise2D on a lattice
/// (cosine interpolated between lattice points) in several octaves, scaled by the altitude
/// multiplier of the zones (ContentGenConfig.zones) of the Voronoi points around the spot. The
/// lattice is shifted by offsets drawn from the world seed, so one seed gives one world.
/// </summary>
public class TerrainGenerator
{
	public static ulong worldSeed = 0;

	/// <summary>
	/// Ground height of a zone with multiplier 1 ranges from BASE_ALTITUDE to about
	/// BASE_ALTITUDE + ALTITUDE_RANGE; the multiplier scales the rise above BASE_ALTITUDE.
	/// </summary>
	public static readonly float BASE_ALTITUDE = 20f;
	public static readonly float ALTITUDE_RANGE = 80f;

	static readonly float[] OCTAVE_WAVELENGTHS = { 2048f, 1024f, 512f, 256f, 128f, 64f };
	static readonly float[] OCTAVE_AMPLITUDES = { 1f, 0.5f, 0.25f, 0.125f, 0.0625f, 0.03125f };
	static readonly float ZONE_WAVELENGTH_BLOCKS = 4f;
	/// <summary>
	/// Voronoi points further than this from a spot do not take part in its zone blend. Every spot
	/// has its nearest point within about 1086 m and no point two blocks away is nearer than 1280 m,
	/// so the 3x3 blocks around the spot hold every point that counts and the blend is continuous.
	/// </summary>
	static readonly float ZONE_BLEND_RADIUS = 1200f;

	static Perlin perlin = new Perlin();
	/// <summary>
	/// Perlin.smoothNoise2D at integer lattice points, kept once computed: a block's heights
	/// ask the same few hundred lattice points thousands of times. The noise depends on the point
	/// alone, so the values hold for every seed.
	/// </summary>
	static Dictionary<long, float> latticeCache = new Dictionary<long, float>();
	static int[] offX = new int[OCTAVE_WAVELENGTHS.Length + 1];
	static int[] offZ = new int[OCTAVE_WAVELENGTHS.Length + 1];

	/// <summary>
	/// Reseeds the noise and forgets the Voronoi points of the previous world.
	/// </summary>
	public static void scenarioChangedSeed(ulong seed)
	{
		worldSeed = seed;
		RandomGenerator r = new RandomGenerator(hashSeed(seed, 7331, 1337));
		for (int i = 0; i < offX.Length; i++) {
			offX[i] = r.nextInRange(-100000, 100000);
			offZ[i] = r.nextInRange(-100000, 100000);
		}
		TerrainVPoint.clearAll();
	}

	/// <summary>
	/// A well mixed 64-bit seed from a seed and two integers (block indices); neighbouring indices
	/// give unrelated values.
	/// </summary>
	public static ulong hashSeed(ulong s, int a, int b)
	{
		ulong z = s ^ ((ulong)(uint)a * 0x9E3779B97F4A7C15UL) ^ ((ulong)(uint)b * 0xC2B2AE3D27D4EB4FUL);
		z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
		z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
		return z ^ (z >> 31);
	}

	/// <summary>
	/// Smooth noise (about -1..1) at lattice coordinates u, v: the four surrounding lattice values
	/// of Perlin.smoothNoise2D, cosine interpolated.
	/// </summary>
	static float latticeNoise(double u, double v)
	{
		double fu = Math.Floor(u);
		double fv = Math.Floor(v);
		float tx = (float)(u - fu);
		float tz = (float)(v - fv);
		int x0 = (int)fu;
		int z0 = (int)fv;
		float a = latticeValue(x0, z0);
		float b = latticeValue(x0 + 1, z0);
		float c = latticeValue(x0, z0 + 1);
		float d = latticeValue(x0 + 1, z0 + 1);
		return perlin.smoothInterpolate(perlin.smoothInterpolate(a, b, tx), perlin.smoothInterpolate(c, d, tx), tz);
	}

	static float latticeValue(int x, int z)
	{
		long key = ((long)x << 32) | (uint)z;
		float v;
		if (!latticeCache.TryGetValue(key, out v)) {
			v = perlin.smoothNoise2D(x, z);
			latticeCache[key] = v;
		}
		return v;
	}

	/// <summary>
	/// The octave sum, centred on 0 (most values fall within -0.5..0.5).
	/// </summary>
	static float fractal(int x, int z)
	{
		float sum = 0;
		float ampSum = 0;
		for (int i = 0; i < OCTAVE_WAVELENGTHS.Length; i++) {
			sum += OCTAVE_AMPLITUDES[i] * latticeNoise(x / (double)OCTAVE_WAVELENGTHS[i] + offX[i], z / (double)OCTAVE_WAVELENGTHS[i] + offZ[i]);
			ampSum += OCTAVE_AMPLITUDES[i];
		}
		return sum / ampSum;
	}

	/// <summary>
	/// 0..1 noise over block indices, a few blocks across, that picks the zone of a Voronoi point,
	/// so neighbouring points tend to share a zone.
	/// </summary>
	public static float zoneNoise01(int bx, int bz)
	{
		int k = offX.Length - 1;
		float n = latticeNoise(bx / (double)ZONE_WAVELENGTH_BLOCKS + offX[k], bz / (double)ZONE_WAVELENGTH_BLOCKS + offZ[k]);
		return Mathf.Clamp(n + 0.5f, 0f, 0.9999f);
	}

	/// <summary>
	/// Ground height at world metre x, z. vp is the Voronoi point of the block holding the spot;
	/// its zone's altitudeMultiplier, blended with the zones of the other points within
	/// ZONE_BLEND_RADIUS (weight falling to 0 at the radius), scales the noise.
	/// </summary>
	public static float computeAltitudeByPerlinAndBiomeType(int x, int z, TerrainVPoint vp)
	{
		int bx = Scenario.WorldDistanceToBlockIndex(x);
		int bz = Scenario.WorldDistanceToBlockIndex(z);
		float wSum = 0;
		float mSum = 0;
		for (int j = -1; j <= 1; j++) {
			for (int i = -1; i <= 1; i++) {
				TerrainVPoint p = (i == 0 && j == 0 && vp != null && vp.m_bx == bx && vp.m_bz == bz) ? vp : TerrainVPoint.findOrCreate(bx + i, bz + j);
				double dx = p.m_world.x - x;
				double dz = p.m_world.z - z;
				float w = 1f - (float)Math.Sqrt(dx * dx + dz * dz) / ZONE_BLEND_RADIUS;
				if (w > 0) {
					w = w * w;
					wSum += w;
					mSum += w * p.m_altitudeMultiplier;
				}
			}
		}
		float multiplier = (wSum > 0) ? mSum / wSum : 1f;
		return BASE_ALTITUDE + ALTITUDE_RANGE * multiplier * (fractal(x, z) + 0.5f);
	}
}
