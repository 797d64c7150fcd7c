using UnityEngine;
using System.Collections.Generic;


public class SPRoad : WorldObject
{
	private GameObject intersectionsGameObject;
	public List<RoadPoint> m_points;
	public List<RoadIntersection> m_intersections;
	
	public SPRoad()
	{
		m_points = new List<RoadPoint>();
		m_intersections = new List<RoadIntersection>();
	}
	// constructor (filling in parameters)
	public SPRoad(int uid, string entityName, WorldPosition wp, Quaternion rot)
		: base(uid, entityName, wp, rot, eWorldObjectGroup.eWorldObjectGroup_NearStatic)
	{
		m_points = new List<RoadPoint>();
		m_intersections = new List<RoadIntersection>();
	}
	// constructor, with the points and intersections already created
	public SPRoad(int uid, string entityName, WorldPosition wp, Quaternion rot, List<RoadPoint> pts, List<RoadIntersection> intersections)
		: base(uid, entityName, wp, rot, eWorldObjectGroup.eWorldObjectGroup_NearStatic)
	{
		m_points = pts;
		m_intersections = intersections;
	}
	// adds a member point
	public void addPoint(RoadPoint rp)
	{
		m_points.Add(rp);
	}
	
	// adds decorations for the course of the road
	public static void addDecorations(RoadPoint rp1, RoadPoint rp2, 
		string telephonePoleCategory, string roadSignsCategory, RandomGenerator gen)
	{
		// if the road is sparsely populated with telephone poles, we must compute the
		// right angle for the whole distance and make poles along the sides
		
		// get data
		if(telephonePoleCategory != null && telephonePoleCategory.Length > 0)
		{
			float spacing = 80f; // distance along the curve
			// The offset uses the first point's width for the whole stretch, 5 units beyond its
			// extrusion width.
			float poleOffset = rp1.extrusionWidth + 5; // how far off the middle to put the poles
			
			WorldPosition wp1 = new WorldPosition(rp1.x, 0, rp1.z);
			WorldPosition wp2 = new WorldPosition(rp2.x, 0, rp2.z);
			
			// Both ends are built at altitude 0, so the differential is taken in the flat plane
			// before y is cleared.
			Vector3 differential = wp2.DiffLocal(wp1);
			
			// remove y transalte
			differential.y = 0;
			
			Vector3 forwardStep = differential.normalized;
			Vector3 sideways = MathHelpers.Perpendicular(forwardStep);
			Vector3 poleStep = sideways * poleOffset;
			
			float pointsDistance = differential.magnitude;
			
			// rotation
			Quaternion orientation = Quaternion.LookRotation(sideways);
			// start a little past the start, so we don't just have one at the very beginning
			// if the road starts right next to an intersection
			
			float start = 10;
			// Poles go on one side only, starting 10 units from rp1 and then every 80 units while
			// still short of the flat distance. Example: for a flat distance of 250, poles land at
			// 10, 90, 170 and 250 is skipped. A distance of 10 or less gives no pole.
			for(float distance = start; distance < pointsDistance; distance += spacing)
			{
				// make and add and pole
				// this is on one side
				WorldPosition pw = wp1 +  (forwardStep * distance) + (poleStep);
				// fix altitude to 0
				pw.setAltitude(0);
				
				// The name is resolved for each pole, so one stretch can mix models. The result
				// "none" leaves a gap at that spacing slot without shifting later poles.
				string poleName = CategoryReader.resolveName(telephonePoleCategory);
				if(poleName != "none")
				{
					WorldObjectFactory.makeWorldObject(
						WorldObject.getNextUid(), poleName, pw, orientation, eWorldObjectGroup.eWorldObjectGroup_FarStatic);
				}
			}
			
		}
	}
	
	
	// adds a member intersection
	public void addIntersection(RoadIntersection ri)
	{
		m_intersections.Add(ri);
	}
	// shrink the lists, call when we're done adding pts and intersections
	public void doneAdding()
	{
		m_points.TrimExcess();
		m_intersections.TrimExcess();
	}
	
	public override void addToScenarioBlockUnityNode()
	{
		base.addToScenarioBlockUnityNode();
		if(intersectionsGameObject)
		{
			intersectionsGameObject.transform.parent = ownerBlock.ensureGameObjectNode().transform;
		}
	}
	
	public override void removeFromScenarioBlockUnityNode()
	{
		base.removeFromScenarioBlockUnityNode();
		if(intersectionsGameObject)
		{
			intersectionsGameObject.transform.parent = null;
		}
	}
	
	public override GameObject InstantiateGameObject(ref bool madeObject)
	{
		madeObject = false;
		// An existing avatar is returned as is, and madeObject stays false so the caller does not
		// count it twice.
		if(avatar) return avatar;
		madeObject = true;

		Vector3 c = wp.toClient();
		// The mesh's heights are the ground's, so only the client x and z place it.
		Vector2 offset = new Vector2(c.x, c.z);
		
		Mesh ourMesh = RoadMeshMaker.makeRoadMesh(offset, m_points);
		avatar = new GameObject("Rd" + uid);
		
		avatar.transform.position = new Vector3(c.x, 0, c.z);
		avatar.AddComponent("MeshFilter");
		MeshRenderer mr = avatar.AddComponent("MeshRenderer") as MeshRenderer;
	    mr.material = Resources.Load("Roads/RoadsMaterial") as Material;
		mr.castShadows = false;
        mr.receiveShadows = true;
		avatar.GetComponent<MeshFilter>().mesh = ourMesh;
		globalGameObjectCount++;
			
		// make the intersections
		ourMesh = RoadMeshMaker.makeIntersectionMesh(offset, m_intersections);
		
		// The intersection object is made only when the mesh maker returns a mesh. Every later use
		// of intersectionsGameObject checks for null.
		if(ourMesh != null)
		{
			intersectionsGameObject = new GameObject("In" + uid);
		
			intersectionsGameObject.transform.position = new Vector3(c.x, 0, c.z);
			intersectionsGameObject.AddComponent("MeshFilter");
			mr = intersectionsGameObject.AddComponent("MeshRenderer") as MeshRenderer;
		    mr.material = Resources.Load("Roads/IntersectionMaterial") as Material;
			mr.castShadows = false;
	        mr.receiveShadows = true;
			intersectionsGameObject.GetComponent<MeshFilter>().mesh = ourMesh;
			globalGameObjectCount++;
		}
		// Parenting runs last, after both objects exist, so the intersection object gets attached
		// as well.
		addToScenarioBlockUnityNode();
		return avatar;
	}
	
	public override bool DestroyGameObject()
	{
		// The intersection object is destroyed only when an avatar exists. Each destroy decrements
		// globalGameObjectCount once, matching the increments made in InstantiateGameObject.
		if(avatar != null)
		{
			UnityEngine.Object.Destroy(avatar);
			globalGameObjectCount--;
			avatar = null;
			if(intersectionsGameObject != null)
			{
				UnityEngine.Object.Destroy(intersectionsGameObject);
				globalGameObjectCount--;
				intersectionsGameObject = null;
			}
			avatar = null;
			return true;
		}
		return false;
	}
	
	// deals with saving entity to a file
	// must be overridden by every derived class
	public override void store(TDLBinaryWriter bw)
	{
		base.store(bw);
		
		bw.writeUInt24((uint)m_points.Count);
		for(int i = 0; i < m_points.Count; i++)
		{
			bw.writeDouble(m_points[i].x);
			bw.writeDouble(m_points[i].z);
			bw.writeFloat(m_points[i].extrusionWidth);
			bw.writeBool(m_points[i].connected);
		}
		
		bw.writeUInt24((uint)m_intersections.Count);
		for(int i = 0; i < m_intersections.Count; i++)
		{
			bw.writeDouble(m_intersections[i].x);
			bw.writeDouble(m_intersections[i].z);
			bw.writeFloat(m_intersections[i].width);
			bw.writeFloat(m_intersections[i].depth);
			bw.writeFloat(m_intersections[i].radianAngle);
		}
	}
	// loads back in from file
	// must be overridden by every derived class
	public override void load(TDLBinaryReader br)
	{
		// cant get around this, so to begin with we must reread
		// x+z and rot here
		// bleugh
		base.load(br);

		// The read order must match store field for field: x and z as doubles, width as a float,
		// then the connected flag. The counts are 24-bit, so more than 16,777,215 entries would
		// not survive a round trip.
		uint numPts = br.readUInt24();
		for(int i = 0; i < numPts; i++)
		{
			double x = br.readDouble();
			double z = br.readDouble();
			float width = br.readFloat();
			bool connected = br.readBool();
			RoadPoint rp = new RoadPoint(x, z, width, connected);
			// Points are appended to whatever is already in the list. Loading into a road that
			// already holds points keeps the old ones as well.
			m_points.Add(rp);
		}

		uint numIns = br.readUInt24();
		for(int i = 0; i < numIns; i++)
		{
			double x = br.readDouble();
			double z = br.readDouble();
			float width = br.readFloat();
			float depth = br.readFloat();
			float radian = br.readFloat();
			RoadIntersection ri = new RoadIntersection(x, z, width, depth, radian);
			m_intersections.Add(ri);
		}
	}
	
	/// <summary>
	/// This uses the same layout as store, so file and network data share one format.
	/// </summary>
	public override void writeNetCreateData(NetMsg m)
	{
		base.writeNetCreateData(m);

		m.writeUInt24((uint)m_points.Count);
		for(int i = 0; i < m_points.Count; i++)
		{
			m.writeDouble(m_points[i].x);
			m.writeDouble(m_points[i].z);
			m.writeFloat(m_points[i].extrusionWidth);
			m.writeBool(m_points[i].connected);
		}

		m.writeUInt24((uint)m_intersections.Count);
		for(int i = 0; i < m_intersections.Count; i++)
		{
			m.writeDouble(m_intersections[i].x);
			m.writeDouble(m_intersections[i].z);
			m.writeFloat(m_intersections[i].width);
			m.writeFloat(m_intersections[i].depth);
			m.writeFloat(m_intersections[i].radianAngle);
		}
	}

	public override void readNetCreateData(NetMsg m, bool noSet)
	{
		base.readNetCreateData(m, noSet);
		
		// When noSet is true, every field is still read so the message stays aligned for whatever
		// follows. The values are simply discarded.
		uint numPts = m.readUInt24();
		for(int i = 0; i < numPts; i++)
		{
			double x = m.readDouble();
			double z = m.readDouble();
			float width = m.readFloat();
			bool connected = m.readBool();
			if(!noSet)
			{
				RoadPoint rp = new RoadPoint(x, z, width, connected);
				m_points.Add(rp);
			}
		}

		uint numIns = m.readUInt24();
		for(int i = 0; i < numIns; i++)
		{
			double x = m.readDouble();
			double z = m.readDouble();
			float width = m.readFloat();
			float depth = m.readFloat();
			float radian = m.readFloat();
			if(!noSet)
			{
				RoadIntersection ri = new RoadIntersection(x, z, width, depth, radian);
				m_intersections.Add(ri);
			}
		}
	}
}
