using UnityEngine;

/// <summary>
/// One terrain tree in a ScenarioBlock's tree grid. The tree is drawn as a terrain tree instance
/// of prototype treePrefabIdx; near players it gets a collider object so it can be chopped.
/// </summary>
public class TreeRec
{
	/// <summary>
	/// Block positions go on the wire as shorts of metres times this, so BLOCK_SIZE times it must
	/// stay below 32768 (1024 * 16 = 16384).
	/// </summary>
	public static int blockPositionQuanta = 16;

	public int truid;				// unique in the world (taken from the world object uid counter)
	public int treePrefabIdx;		// terrain tree prototype index, key of TreeDefinitions.treeDefsByPrototypeIndex
	public float damage;			// remaining hit points; the tree is cut down at 0
	public Vector2 blockPosition;	// metres from the block corner, x and z
	public GameObject colliderInstance;	// "tc<idx>" collider made near the local player, else null

	public TreeRec()
	{
	}
}
