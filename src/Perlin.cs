using UnityEngine; 

//
// A pseudo random integer based noise function.  Used amongst other things 
// to determine if a road should be made, or a building or what type of building
// etc...
//
public class Perlin 
{
	public int prime1;
	public int prime2;

	public Perlin () 
	{
		prime1 = 15731;
		prime2 = 1376312589;
	}

	// Bull roar, there is a conversion error in here somewhere
	// when this function is called with random primes ?
	// The results are horrible
	public Perlin(int p1,int p2) 
	{
		prime1 = p1;
		prime2 = p2;
	}

	// Noise function over the set of integers
	public float noise(int x)
	{
		// Trying to get int versions of this function
		int xshift = (x << 13);
		int tmp = (xshift ^ x);

		// The mask keeps 31 bits, 0..2^31-1; dividing by 2^30 and subtracting from 1 gives about
		// -1..1.
		float answer = (float)(1.0 - 
		                       ( ((tmp * ( (tmp*tmp*prime1) + 789221) + prime2) & 0x7fffffff)/
		                  	1073741824.0f));
		return answer;
	}

	public float noise(float x)
	{
		// Truncates toward zero, so -0.5 and 0.5 both give noise(0).
		return noise( (int)x );
	}

	// A two dimensional noise function
	public float noise2(float x,float y)
	{
		return noise2( (int)x, (int)y);
	}

	// The actual deal, a two-dimensional noise function over integers
	public float noise2(int x,int y)
	{
		// Mixes y into one integer by a factor of 57, so (x, y) and (x+57, y-1) give the same
		// value.
		int n = x + (y * 57);
		float answer = noise(n);
		return answer;
	}

	// Basic linear interpolation
	public float linearInterpolate(float a,float b,float x)
	{
		float answer = a*(1.0f - x) + b*x;
		return answer;
	}


	// stops the linear interpolation at "integral" values for
	// producing smooth perlin noise
	public float smoothInterpolate(float a, float b, float x)
	{
		float ft = x * Mathf.PI;
		float f = (1.0f - Mathf.Cos(ft)) * 0.5f;
		return a*(1.0f-f) + b*f;
	}


	// Calling it a 1d smooth noise function, is not quite accurate,
	// a smooth noise function over the integers
	public float smoothNoise1D(float x)
	{
		// Weights 1/2 for the centre and 1/4 for each neighbour add up to 1, so the range stays
		// about -1..1.
		return noise(x)/2.0f  +  (noise(x-1)+noise(x+1))/4.0f;
	}

	// A smooth noise function
	public float smoothNoise2D(float x,float y)
	{
		// Corner, side and centre weights are 4/16 + 4/8 + 1/4 = 1 in total.
		float corners = ( noise2(x-1, y-1)+noise2(x+1, y-1)+noise2(x-1, y+1)+noise2(x+1, y+1) ) / 16.0f;
		float sides   = ( noise2(x-1, y)  +noise2(x+1, y)  +noise2(x, y-1)  +noise2(x, y+1) ) /  8.0f;
		float center  =  noise2(x, y) / 4.0f;
		return corners + sides + center;
	}
}
