using UnityEngine;
using System.Collections.Generic;

public class RoadMeshMaker
{
	//
	// Give a list of client world coordinate locations, make a (textured) mesh from them
	//
	public static Mesh makeRoadMesh(Vector2 negativeOffset, List<RoadPoint> segs)
	{
		List<Triangle> roadTriangles = new List<Triangle>();

		Vector2 lRB = new Vector2();
		Vector2 rRB = new Vector2();
		Vector2 lRF = new Vector2();
		Vector2 rRF = new Vector2();
		UVCoordinateDefinition u = new UVCoordinateDefinition();

		bool firstTime = true;

		// just once and just convert these to client world coordinates
		for(int i=0;i<segs.Count;i++) {
			// Overwrites xz on the caller's RoadPoint objects, so the list is changed in place and
			// each point's xz holds client coordinates afterwards.
			segs[i].xz = WorldPosition.worldXZToClient(segs[i].x,segs[i].z);
		}

		float dSoFar = 0;
		List<Triangle> someTriangles = new List<Triangle>();
		for(int i=0;i<segs.Count;i++) {
			// We update Back right / left at start of iteration
			lRB = lRF;
			rRB = rRF;

			if(firstTime) {
				dSoFar = 0;

				// set only Front right / left  for the first iteration
				if( (i+1) < segs.Count &&  segs[i].connected ) {
					float aHalfFatness = segs[i].extrusionWidth * 0.5f;
					Vector2 aDir = (segs[i+1].xz - segs[i].xz).normalized;
					Vector2 a90Off = new Vector2( aDir.y * aHalfFatness, - aDir.x * aHalfFatness);
					
					// We want to extrude the mesh outward perpendicular to "aDir".
					lRF = segs[i].xz  - a90Off;
					rRF = segs[i].xz  + a90Off;
				}			
			} else {
				// update Front right / left at. NB: It's possible dir and 90dir aren't needed to be generated
				Vector2 dir = (segs[i].xz - segs[i-1].xz);
				Vector2 nDir = dir.normalized; 
				float aHalfFatness = segs[i].extrusionWidth * 0.5f;

				if( (i+1) < segs.Count &&  segs[i].connected) {
					// Uses the direction from the previous to the next point, so the joint edge is
					// perpendicular to the average heading and bends evenly between the two
					// segments.
					Vector2 nextDir = (segs[i+1].xz - segs[i-1].xz).normalized;
					Vector2 a90Off = new Vector2( nextDir.y * aHalfFatness, - nextDir.x * aHalfFatness);
					
					// We want to extrude the mesh outward perpendicular to "aDir".
					lRF = segs[i].xz - a90Off;
					rRF = segs[i].xz + a90Off;
				} else {
					Vector2 a90Off = new Vector2( nDir.y * aHalfFatness, - nDir.x * aHalfFatness);
					lRF = segs[i].xz  - a90Off;
					rRF = segs[i].xz  + a90Off;
				}
				// Distance along the strip since its start; it resets to zero whenever a new strip
				// begins.
				dSoFar += dir.magnitude;

				// Origin is pulled back along the heading by dSoFar and over by half the width, so
				// U keeps counting distance along the road and the left edge sits at V = 0.
				u.uvOrigin = segs[i].xz - nDir * dSoFar - new Vector2(nDir.y, - nDir.x)*(segs[i].extrusionWidth * 0.5f);
				// U advances by one per road width of travel, so a road 4 wide repeats its texture
				// every 4 units.
				u.vU = nDir / segs[i].extrusionWidth;
				u.vV = new Vector2(- u.vU.y, u.vU.x);
			}

			if(!firstTime) {
				// We don't have back "fat" right / left until we've done one firstTime
				QuadCutter.cutQuad(lRB,rRB,rRF,lRF, ref someTriangles);

				TriangleCutter.resolveUVs(someTriangles, u);

				// append list "someTriangles" INTO list "roadTriangles"
				roadTriangles.AddRange(someTriangles);
				someTriangles.Clear();
			}

			// A point with connected false ends the strip at itself; the next point only opens a
			// new back edge and adds no quad bridging the gap.
			if(!segs[i].connected) {
				firstTime = true;
			} else {
				firstTime = false;
			}
		}

		// Null when no quad was made, such as an empty list, a single point, or only unconnected
		// points; callers must check.
		if(roadTriangles.Count == 0) {
			return null;
		}

		Mesh answer = trisToMesh(negativeOffset,roadTriangles);
		return answer;
	}

	public static Mesh makeIntersectionMesh(Vector2 negativeOffset, List<RoadIntersection> segs)
	{
		if(segs.Count == 0) {
			return null;
		}

		List<Triangle> roadTriangles = new List<Triangle>();
		UVCoordinateDefinition u = new UVCoordinateDefinition();

		List<Triangle> someTriangles = new List<Triangle>();

		// Precompute
		Quaternion rot = Quaternion.Euler(0.0f,Mathf.Rad2Deg * segs[0].radianAngle,0.0f);
		float lastRadian = segs[0].radianAngle;

		for(int i=0;i<segs.Count;i++) {
			WorldPosition pos = new WorldPosition(segs[i].x,0,segs[i].z);

			if(lastRadian != segs[i].radianAngle) {
				rot = Quaternion.Euler(0.0f,Mathf.Rad2Deg * segs[i].radianAngle,0.0f);
				lastRadian = segs[i].radianAngle;
			}

			float width = segs[i].width * 0.5f;
			float depth = segs[i].depth * 0.5f;

			// Rotate them all the same for each pos in list. 
			// Also SUBTRACT widths. 
			Vector3 LB = new WorldPosition(pos, rot, -width, 0.0f, -depth, false).toClient();
			Vector3 RB = new WorldPosition(pos, rot, width, 0.0f, -depth, false).toClient();
			Vector3 RF = new WorldPosition(pos, rot, width, 0.0f, depth, false).toClient();
			Vector3 LF = new WorldPosition(pos, rot, -width, 0.0f, depth, false).toClient();

			Vector2 lRB = new Vector2(LB.x,LB.z);
			Vector2 rRB = new Vector2(RB.x,RB.z);
			Vector2 lRF = new Vector2(LF.x,LF.z);
			Vector2 rRF = new Vector2(RF.x,RF.z);

			u.uvOrigin = lRB;
			// UV spans 0..1 across the full width and depth, so each crossing gets one whole copy
			// of the texture.
			u.vU = ((rRB - lRB).normalized) / segs[i].width;
			u.vV = ((lRF - lRB).normalized) / segs[i].depth;

			QuadCutter.cutQuad(lRB,rRB,rRF,lRF, ref someTriangles);

			TriangleCutter.resolveUVs(someTriangles, u);

			// append list "someTriangles" INTO list "roadTriangles"
			roadTriangles.AddRange(someTriangles);
			someTriangles.Clear();
		}

		if(roadTriangles.Count == 0) {
			return null;
		}


		Mesh answer = trisToMesh(negativeOffset, roadTriangles);
		return answer;

	}

	public static Mesh trisToMesh(Vector2 negativeOffset, List<Triangle> roadTriangles) 
	{
		// ---------------------------
        // Create output mesh arrays
        // ---------------------------

		Mesh m = new Mesh();

		// Vertices at the same position share one index (XYUV compares position only), so a shared
		// vertex keeps the UV of the last triangle that writes it below.
		Dictionary<XYUV,int> indexForXYUV = new Dictionary<XYUV, int>();
		int nextOut = 0;
		foreach(Triangle tri in roadTriangles) {
			XYUV key = new XYUV(ref tri.A);
			if(!indexForXYUV.ContainsKey(key)) {
				indexForXYUV[key] = nextOut;
				nextOut++;
			}
			key = new XYUV(ref tri.B);
			if(!indexForXYUV.ContainsKey(key)) {
				indexForXYUV[key] = nextOut;
				nextOut++;
			}
			key = new XYUV(ref tri.C);
			if(!indexForXYUV.ContainsKey(key)) {
				indexForXYUV[key] = nextOut;
				nextOut++;
			}
		}

		Vector3[] vertices = new Vector3[indexForXYUV.Count];
		Vector2[] uvs = new Vector2[vertices.Length];
		int[] triangles = new int[roadTriangles.Count * 3];

		int tricount = 0;
		foreach(Triangle tri in roadTriangles) {
			int idx = indexForXYUV[ new XYUV(ref tri.A)];
			vertices[idx].x = tri.A.x - negativeOffset.x;
			vertices[idx].z = tri.A.y - negativeOffset.y;
			// Height comes from the terrain at the client position plus 0.15, lifting the road
			// just above the ground.
			vertices[idx].y = Scenario.Singleton.altitudeAt(tri.A.x, tri.A.y) + 0.15f;
			uvs[idx].x = tri.uvA.x;
			uvs[idx].y = tri.uvA.y;
			triangles[tricount] = idx;
			tricount++;

			// Emitted in A, C, B order, which sets the winding and therefore which side the
			// recalculated normals face.
			idx = indexForXYUV[ new XYUV(ref tri.C)];
			vertices[idx].x = tri.C.x - negativeOffset.x;
			vertices[idx].z = tri.C.y - negativeOffset.y;
			vertices[idx].y = Scenario.Singleton.altitudeAt(tri.C.x, tri.C.y) + 0.15f;
			uvs[idx].x = tri.uvC.x;
			uvs[idx].y = tri.uvC.y;
			triangles[tricount] = idx;
			tricount++;

			idx = indexForXYUV[ new XYUV(ref tri.B)];
			vertices[idx].x = tri.B.x - negativeOffset.x;
			vertices[idx].z = tri.B.y - negativeOffset.y;
			vertices[idx].y = Scenario.Singleton.altitudeAt(tri.B.x, tri.B.y) + 0.15f;
			uvs[idx].x = tri.uvB.x;
			uvs[idx].y = tri.uvB.y;
			triangles[tricount] = idx;
			tricount++;
		}

		m.vertices = vertices;
		m.uv = uvs;

		m.SetIndices(triangles, MeshTopology.Triangles, 0);

		m.RecalculateNormals();

		return m;
	}

	public static void test()
	{
		List<RoadPoint> segs = new List<RoadPoint>();


		float extrusionWidth = 4;
		RoadPoint sc = new RoadPoint(50,0,extrusionWidth, true);
		segs.Add(sc);
		sc = new RoadPoint(40,25,extrusionWidth, true);
		segs.Add(sc);
		sc = new RoadPoint(25,30,extrusionWidth, true);
		segs.Add(sc);
		sc = new RoadPoint(10,35,extrusionWidth, true);
		segs.Add(sc);
		sc = new RoadPoint(5,50,extrusionWidth, true);
		segs.Add(sc);
		sc = new RoadPoint(25,60,extrusionWidth, false);
		segs.Add(sc);
		sc = new RoadPoint(35,50,extrusionWidth, true);
		segs.Add(sc);
		sc = new RoadPoint(50,50,extrusionWidth, true);
		segs.Add(sc);
		sc = new RoadPoint(60,40,extrusionWidth, true);
		segs.Add(sc);

		Vector2 off = new Vector2(1.0f,3.0f);
		Mesh m = RoadMeshMaker.makeRoadMesh(off, segs);

		// Nine points with the sixth not connected give two strips, of four and three quads.
		Debug.Log("Resulting road mesh is "+(m.triangles.Length / 3)+" triangles");
	}
}
