/*
 * Snapshots a door transform's local position and rotation, with the given entity name.
 */
using UnityEngine;

public class DoorData
	{
	public Vector3 position;
	public Quaternion rotation;
	public string entityName;
	
	public DoorData( Transform t, string entityName )
		{
		position = t.localPosition;
		rotation = t.localRotation;
		this.entityName = entityName;
		}
	}
