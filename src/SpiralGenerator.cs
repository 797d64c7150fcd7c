using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per player (run on the server or in a solo game): walks the blocks around the player's block
/// from the inside out, creates them and gives them the player's interest. Blocks up to
/// farBlockCount blocks away get far interest (terrain and far content), the ring beyond them
/// token interest (terrain only), and the blocks of the 3x3 around the player that come within
/// NEAR_INTEREST_METERS of the player near interest. Interest the player no longer needs is
/// revoked as the player moves.
/// </summary>
public class SpiralGenerator
{
	/// <summary>
	/// Radius in blocks of far interest; the camera far clip and the fog end sit at
	/// farBlockCount * BLOCK_SIZEF + HALF_BLOCK_SIZEF.
	/// </summary>
	public static int farBlockCount = 1;
	public static float NEAR_INTEREST_METERS = 300f;

	/// <summary>
	/// Block offsets (dx, dz) in walking order: by ring, then around the ring.
	/// </summary>
	static List<int[]> coords = new List<int[]>();

	public bool enabled = false;

	TDLPlayer player;
	Dictionary<uint, eScenarioBlockInterestLevel> granted = new Dictionary<uint, eScenarioBlockInterestLevel>();
	Dictionary<uint, eScenarioBlockInterestLevel> wanted = new Dictionary<uint, eScenarioBlockInterestLevel>();

	public SpiralGenerator(TDLPlayer p)
	{
		player = p;
	}

	public static void makeCoords()
	{
		coords.Clear();
		int r = farBlockCount + 1;
		for (int dz = -r; dz <= r; dz++) {
			for (int dx = -r; dx <= r; dx++) {
				coords.Add(new int[] { dx, dz });
			}
		}
		coords.Sort((a, b) => {
			int ra = Math.Max(Math.Abs(a[0]), Math.Abs(a[1]));
			int rb = Math.Max(Math.Abs(b[0]), Math.Abs(b[1]));
			if (ra != rb) {
				return ra.CompareTo(rb);
			}
			return Math.Atan2(a[1], a[0]).CompareTo(Math.Atan2(b[1], b[0]));
		});
	}

	/// <summary>
	/// The interest the player wants in each block around it now, by block key.
	/// </summary>
	void computeWanted()
	{
		if (coords.Count == 0) {
			makeCoords();
		}
		wanted.Clear();
		int px = player.wp.xIdx();
		int pz = player.wp.zIdx();
		foreach (int[] c in coords) {
			int ring = Math.Max(Math.Abs(c[0]), Math.Abs(c[1]));
			eScenarioBlockInterestLevel lvl = eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Token;
			if (ring <= farBlockCount) {
				lvl = eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Far;
			}
			if (ring <= 1 && distanceToBlock(px + c[0], pz + c[1]) <= NEAR_INTEREST_METERS) {
				lvl = eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Near;
			}
			wanted[Scenario.XZWorldIndexToCombinedKey(px + c[0], pz + c[1])] = lvl;
		}
	}

	/// <summary>
	/// Planar distance from the player to the nearest point of a block.
	/// </summary>
	double distanceToBlock(int bx, int bz)
	{
		double x0 = Scenario.BlockIndexToWorldDistance(bx);
		double z0 = Scenario.BlockIndexToWorldDistance(bz);
		double dx = Math.Max(0, Math.Max(x0 - player.wp.x, player.wp.x - (x0 + ScenarioBlock.BLOCK_SIZED)));
		double dz = Math.Max(0, Math.Max(z0 - player.wp.z, player.wp.z - (z0 + ScenarioBlock.BLOCK_SIZED)));
		return Math.Sqrt(dx * dx + dz * dz);
	}

	/// <summary>
	/// Creates the blocks around the player, inside out, raising their interest to what the
	/// player's position asks for, then lowers the interest of blocks the player left behind.
	/// </summary>
	public void updatePlayerSpiral()
	{
		if (!enabled) {
			return;
		}
		computeWanted();
		foreach (int[] c in coords) {
			uint key = Scenario.XZWorldIndexToCombinedKey(player.wp.xIdx() + c[0], player.wp.zIdx() + c[1]);
			eScenarioBlockInterestLevel want = wanted[key];
			eScenarioBlockInterestLevel have;
			granted.TryGetValue(key, out have);
			if (want == have) {
				continue;
			}
			ScenarioBlock sb = Scenario.Singleton.findOrCreateScenarioBlock(player.wp.xIdx() + c[0], player.wp.zIdx() + c[1]);
			if (want > have) {
				sb.addTokenInterest(player);
				if (want >= eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Far) {
					sb.addFarInterest(player);
				}
				if (want >= eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Near) {
					sb.addNearInterest(player);
				}
			} else {
				lower(sb, want);
			}
			granted[key] = want;
		}

		List<uint> gone = new List<uint>();
		foreach (uint key in granted.Keys) {
			if (!wanted.ContainsKey(key)) {
				gone.Add(key);
			}
		}
		foreach (uint key in gone) {
			ScenarioBlock sb = Scenario.Singleton.findScenarioBlock((int)Scenario.CombinedXZKeyToWorldXIndex(key), (int)Scenario.CombinedXZKeyToWorldZIndex(key));
			if (sb != null) {
				lower(sb, eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_None);
			}
			granted.Remove(key);
		}
	}

	void lower(ScenarioBlock sb, eScenarioBlockInterestLevel to)
	{
		if (to < eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Near) {
			sb.revokeNearInterest(player);
		}
		if (to < eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Far) {
			sb.revokeFarInterest(player);
		}
		if (to < eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Token) {
			sb.revokeTokenInterest(player);
		}
	}

	/// <summary>
	/// 0..1: how far the blocks around the player are built towards what the player wants of them
	/// (on a client, which only receives blocks: their terrain). 1 when all are done.
	/// </summary>
	public float initialProgress()
	{
		computeWanted();
		float sum = 0;
		foreach (KeyValuePair<uint, eScenarioBlockInterestLevel> kv in wanted) {
			eScenarioBlockState target = eScenarioBlockState.SBST_TerrainVaild;
			if (!Network.isClient) {
				if (kv.Value == eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Near) {
					target = eScenarioBlockState.SBST_NearContentValid;
				} else if (kv.Value == eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_Far) {
					target = eScenarioBlockState.SBST_FarContentValid;
				}
			}
			ScenarioBlock sb = Scenario.Singleton.findScenarioBlock((int)Scenario.CombinedXZKeyToWorldXIndex(kv.Key), (int)Scenario.CombinedXZKeyToWorldZIndex(kv.Key));
			if (sb == null) {
				continue;
			}
			for (eScenarioBlockState s = target; s > eScenarioBlockState.SBST_New; s--) {
				if (sb.isBlockStateGreaterThanOrEqualTo(s)) {
					sum += (float)s / (float)target;
					break;
				}
			}
		}
		return (wanted.Count > 0) ? sum / wanted.Count : 0;
	}

	/// <summary>
	/// Forgets the interest given so far (after a teleport): it is all revoked, and the next
	/// update gives the blocks around the new position their interest.
	/// </summary>
	public void resetGenerator()
	{
		foreach (uint key in granted.Keys) {
			ScenarioBlock sb = Scenario.Singleton.findScenarioBlock((int)Scenario.CombinedXZKeyToWorldXIndex(key), (int)Scenario.CombinedXZKeyToWorldZIndex(key));
			if (sb != null) {
				lower(sb, eScenarioBlockInterestLevel.eScenarioBlockInterestLevel_None);
			}
		}
		granted.Clear();
	}
}
