using UnityEngine;

/// <summary>
/// Bounding box of one 'bbox'-tagged collider of an entity's prefab (Entity.bboxes); buildings
/// mark these areas in the use grid.
/// </summary>
public class BBoxData {
	public Bounds bounds;

	public BBoxData(Bounds b) {
		bounds = b;
	}
}
