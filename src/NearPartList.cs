using UnityEngine;
using System.Collections.Generic;


public class NearPartList : System.Collections.IEnumerable
{
	// Test stats
	public static int createCount = 0;
	public static int destroyCount = 0;

	private ScenarioBlock owner;
	private int xIdx;
	private int zIdx;



	private Dictionary<int, WorldObject> parts = new Dictionary<int, WorldObject>();

	public NearPartList(ScenarioBlock owner,int xIdx, int zIdx) 
	{
		this.owner = owner;
		this.xIdx = xIdx;
		this.zIdx = zIdx;
	}

	/// <summary>
	/// The band between 200 and 220 is a hysteresis zone, so objects near the edge don't flicker
	/// between creation and destruction.
	/// </summary>
	public static float playerDistCutoffSquared = 40000f;			// 200 squared	
	public static float playerDistCutoffFarSquared = 48400f;			// 220 squared	

	public System.Collections.IEnumerator GetEnumerator()
	{
		return parts.Values.GetEnumerator();
	}

	public void Add(WorldObject o)
	{
		parts[o.uid] = o;
	}
	
	public void Remove(int uid)
	{
		parts.Remove(uid);
	}
	public void Remove(WorldObject o)
	{
		parts.Remove(o.uid);
	}
	public WorldObject Get(int uid)
	{
		// Throws KeyNotFoundException for an unknown uid; check ContainsKey first.
		return parts[uid];
	}
	public bool ContainsKey(int uid)
	{
		return parts.ContainsKey(uid);
	}
	public bool ContainsValue(WorldObject o)
	{
		return parts.ContainsKey(o.uid);
	}

	// These two are here as the main implementation
	public WorldObject[] FindSomeUninstanced(int count)
	{
		List<WorldObject> objs = new List<WorldObject>();
		foreach(WorldObject o in parts.Values) {
			if( !o.avatar ) {
				-- count;
				objs.Add(o);
				// Returns at most count objects; a count of 0 or less still returns one if any is
				// uninstanced.
				if(count <= 0) {
					break;
				}
			}
		}
		return objs.ToArray();
	}

	public void UninstanceAll()
	{
		foreach(WorldObject o in parts.Values) {
			if( o.avatar ) {
				o.DestroyGameObject();
			}
		}
	}


	// Actually, FindAll so I can be 100% sure that the game object exists.  Themore nuanced hits
	// can ... somewhat weirdly ... be dealt with later.
	// Slow when these funcs get called on all adjacent blocks?
	public int InstanceSome(int count) {
		int actual = 0;
		foreach(WorldObject o in parts.Values) {
			if( o.avatar == null) {
				bool didCreate = false;
				o.InstantiateGameObject(ref didCreate);
				// Only objects that were really created count toward the limit; failed attempts
				// don't use it up.
				if(didCreate) {
					++createCount;
					++actual;
				}
				if(actual >= count) {
					break;
				}
			}
		}
		return actual;
	}


	/// <summary>
	/// Destroys up to count objects per call, spreading the work over frames.
	/// </summary>
	public int UninstanceSome(int count) {
		int actual = 0;
		foreach(WorldObject o in parts.Values) {
			if(o.avatar) {
				if( o.DestroyGameObject() ) {					
					++actual;
					++destroyCount;
				}
				if(actual >= count) {
					break;
				}
			}
		}
		return actual;
	}



	//
	// This is a step towards a more realistic simulation based mapping system.
	//
	public WorldPosition BlockCenter()
	{
		return owner.getWorldPositionOfCorner() 
			+ new Vector3( 
				           xIdx * ScenarioBlock.NEAR_BLOCK_SIZEF + ScenarioBlock.NEAR_BLOCK_SIZEF / 2f, 
				           0, 
				           zIdx * ScenarioBlock.NEAR_BLOCK_SIZEF + ScenarioBlock.NEAR_BLOCK_SIZEF / 2f);
	}

	public float CheckSome(int count)
	{
		// Block center, since it is likely to be loaded _after_ the player's current block, so we don't want to 
		// unspawn every block when controlable set changes from near game object to not
		float distSquared = (float)BlockCenter().distFlatToSquared(
			LocalPlayerManager.p.tdlPlayer.wp
		);

		bool isVeryClose = distSquared < playerDistCutoffSquared;
		bool isQuitFar =  distSquared > playerDistCutoffFarSquared;
	
		// In the hysteresis band nothing changes and 0.01 is returned.
		if(!isVeryClose && ! isQuitFar) {
			return 0.01f;
		}

		// This us the execuion checking to se if it is worth run loop at all
		if(isVeryClose) {
			return (float)InstanceSome(count);
		} else if(isQuitFar)  {
			return (float)UninstanceSome(count);
		}

		// This is the normal run / execute case
		return 0.1f;
	}

}
