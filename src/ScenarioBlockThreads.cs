using System.Collections.Generic;

/// <summary>
/// Block work runs on the main thread, one step per frame (ScenarioBlock.update). This class keeps
/// the two lock objects the world code takes (Singleton around the block table, contentChangeLock
/// around a graphics re-origin) and the work counters the debug text shows.
/// </summary>
public class ScenarioBlockThreads
{
	public static ScenarioBlockThreads Singleton = new ScenarioBlockThreads();
	public static object contentChangeLock = new object();

	/// <summary>
	/// Work items pushed through ScenarioBlock.pushToFarWorkList/pushToNearWorkList since start.
	/// </summary>
	public int pushTotal = 0;

	/// <summary>
	/// Work items still queued on all blocks of the current scenario.
	/// </summary>
	public int getQueueTotal()
	{
		int total = 0;
		if (Scenario.Singleton == null) {
			return 0;
		}
		lock (Singleton) {
			foreach (ScenarioBlock sb in Scenario.Singleton.blocks.Values) {
				total += sb.farWorkQueue.Count + sb.nearWorkQueue.Count;
			}
		}
		return total;
	}
}
