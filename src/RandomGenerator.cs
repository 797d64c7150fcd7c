/*
 * A 64-bit linear congruential generator whose whole state is the public seed; each draw advances
 * it, and the other draw methods build on next(). The static Singleton is seeded from the clock,
 * so Category.chooseRandom and every other user of it consume one shared sequence.
 */
using System;
using UnityEngine;
using System.Net.NetworkInformation;

public class RandomGenerator
{ 
	public ulong seed;
	public RandomGenerator()
	{
		seed = (ulong)DateTime.Now.Ticks;
	}

	public RandomGenerator(ulong s)
	{
		seed = s;
	}

	public RandomGenerator (ulong s,int a,int b)
	{
		// Only the sum of a and b matters, so (1,2) and (2,1) give the same seed, and a negative
		// sum wraps when cast to ulong.
		seed = s + (ulong)(a + b);
	}

	public RandomGenerator (ulong s,double a,double b)
	{
		seed = s + (ulong)a + (ulong)b;
	}

	public RandomGenerator (ulong s, float a, float b)
	{
		seed = s + (ulong)a + (ulong)b;
	}

	/// <summary>
	/// <value>data on Singleton RandomGenerator.</value>
	/// </summary>
	public static RandomGenerator Singleton = new RandomGenerator();

	public void setSeed(ulong s)
	{
		seed = s;
	}

	public ulong next() 
	{
		// Multiplication and addition wrap modulo 2^64, and two steps per call mix the first state
		// with the high 32 bits of the second.
		seed = (seed * 6364136223846793005UL + 1442695040888963407UL);
		ulong left = seed;

		seed = (seed * 6364136223846793005UL + 1442695040888963407UL);
		ulong right = seed;

		return (left ^ (right >> 32) );

	}

	public int nextInRange(int low, int highPlusOne)
	{
		// Masking keeps 31 bits so the modulo is non-negative; nextInRange(0,100) yields 0..99.
		int intBits = (int)(0x7fffffff & next());
		return low + (intBits % (highPlusOne - low));
	}

	public double nextReal() 
	{
		int intBits = (int)(0x7fffffff & next());
		
		// Dividing by 2^31-1 gives a result in 0..1 with both ends reachable.
		return ((double)intBits / 2147483647.0);
	}


	public float nextFloatInRange(float low,float high) 
	{
		float answer = (float)(low + nextReal() * (high-low));
		return answer;
	}

	public float nextFloatInRangeChecked(float low, float high)
	{
		if(low > high) {
			float swap = low;
			low = high;
			high = swap;
		}

		return (float)(low + nextReal() * (high-low));
	}

	public double nextDoubleInRange(double low, double high)
	{
		return low + nextReal() * (high-low);
	}

	// gets the next number between -1, and 1
	public double nextDelta() 
	{
		double answer = (nextReal() * 2.0d) - 1.0d;
		return answer;
	}

	public bool percent(float pct)
	{
		// percent(25) is true for draws 0..24, which is 25 of the 100 possible values.
		int ig = nextInRange(0,100);
		return (float)ig < pct;
	}

	public Quaternion randomPlanarRotation() {
		float angle = nextFloatInRange(-180.0f,180.0f);
		return Quaternion.Euler(0.0f, angle, 0.0f);
	}

	public float randomAngleDeg() {
		return nextFloatInRange(-180.0f,180.0f);;
	}

	public Vector3 planarPosition(float range) {
		float x = nextFloatInRange(-range,range);
		float z = nextFloatInRange(-range,range);
		return new Vector3(x,0.0f,z);
	}
}
