/*
 * Snapshots a transform's local position and rotation together with a category name.
 */
using UnityEngine;
public class DummyData
	{
	public Vector3 position;
	public Quaternion rotation;
	public string categoryName;
	public DummyData( Transform t, string cat )
		{
		position = t.localPosition;
		rotation = t.localRotation;
		categoryName = cat;
		}
	}
