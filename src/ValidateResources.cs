/*
 * Loads the prefab of each entity that names one and gathers the sound ids of every door and
 * replaceable handler in it, checks each id against AudioController's known list, and writes a
 * report of failures headed by the counts, then logs a summary to the debug console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The debug console's "validate": loads the prefab of every entity and checks every audio id its
/// prefab names (door and replaceable sounds), then writes the failures to validation.txt beside
/// the world storage folder.
/// </summary>
public static class ValidateResources
{
	public static void validate()
	{
		StringBuilder report = new StringBuilder();
		int entityCount = 0;
		int failures = 0;

		foreach (Entity e in Entity.entities.Values) {
			entityCount++;
			// Entities without a prefab name still count towards entityCount but are not checked.
			if (e.prefabName == null) {
				continue;
			}
			GameObject prefab = Resources.Load(e.prefabName) as GameObject;
			if (prefab == null) {
				report.Append("Entity " + e.entityName + ": prefab " + e.prefabName + " does not load\r\n");
				failures++;
				continue;
			}
			List<string> audioIds = new List<string>();
			// Passing true also searches inactive children, so disabled doors are checked too.
			foreach (DoorCollisionHandler d in prefab.GetComponentsInChildren<DoorCollisionHandler>(true)) {
				audioIds.Add(d.doorUnlatchSfxName);
				audioIds.Add(d.doorLatchSfxName);
				audioIds.Add(d.doorCreakSfxName);
				audioIds.Add(d.doorImpactSfxName);
				audioIds.Add(d.doorShatterSfxName);
			}
			foreach (ReplaceableCollisionHandler r in prefab.GetComponentsInChildren<ReplaceableCollisionHandler>(true)) {
				audioIds.Add(r.impactSfxName);
				audioIds.Add(r.shatterSfxName);
			}
			// An id named several times is checked, and reported, each time it appears.
			foreach (string id in audioIds) {
				if (!AudioController.IsValidAudioID(id)) {
					report.Append("Entity " + e.entityName + ": prefab " + e.prefabName + " names unknown audio id " + id + "\r\n");
					failures++;
				}
			}
		}

		string fileName = Path.Combine(Application.persistentDataPath, "validation.txt");
		// The header goes in front only now, when both counts are final.
		report.Insert(0, "Validated " + entityCount + " entities, " + failures + " failures\r\n");
		// Overwrites any report left by an earlier run.
		File.WriteAllText(fileName, report.ToString());

		if (failures == 0) {
			DebugConsole.Log("Validation: " + entityCount + " entities, no failures. " + fileName);
		} else {
			DebugConsole.LogWarning("Validation: " + entityCount + " entities, " + failures + " failures. See " + fileName);
		}
	}
}
