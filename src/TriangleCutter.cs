using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clips road triangles to heightmap cells (QuadCutter) and gives them texture coordinates
/// (RoadMeshMaker).
/// </summary>
public static class TriangleCutter {
	/// <summary>
	/// The part of t that lies inside the triangle q, as counter-clockwise triangles (a fan over
	/// the clipped polygon). Either input may be wound either way; slivers that
	/// Triangle.isValidCCWOrderAndNotDegenerate rejects are dropped. UVs are left at their
	/// defaults; resolveUVs sets them.
	/// </summary>
	public static List<Triangle> fractureToTriangle(Triangle t, Triangle q) {
		List<Triangle> r = new List<Triangle>();

		List<Vector2> poly = ccw(t.A, t.B, t.C);
		List<Vector2> clip = ccw(q.A, q.B, q.C);

		// Sutherland-Hodgman: keep the part of poly left of each edge of the counter-clockwise clip
		// triangle.
		for (int e = 0; e < 3 && poly.Count > 0; e++) {
			Vector2 c0 = clip[e];
			Vector2 c1 = clip[(e + 1) % 3];
			List<Vector2> input = poly;
			poly = new List<Vector2>();
			for (int i = 0; i < input.Count; i++) {
				Vector2 p = input[i];
				Vector2 n = input[(i + 1) % input.Count];
				float sp = side(c0, c1, p);
				float sn = side(c0, c1, n);
				if (sp >= 0) {
					poly.Add(p);
				}
				if ((sp >= 0) != (sn >= 0)) {
					float f = sp / (sp - sn);
					poly.Add(p + (n - p) * f);
				}
			}
		}

		for (int i = 1; i + 1 < poly.Count; i++) {
			Vector2 a = poly[0];
			Vector2 b = poly[i];
			Vector2 c = poly[i + 1];
			if (Triangle.isValidCCWOrderAndNotDegenerate(ref a, ref b, ref c)) {
				r.Add(new Triangle(a, b, c));
			}
		}
		return r;
	}

	private static float side(Vector2 a, Vector2 b, Vector2 p) {
		return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
	}

	private static List<Vector2> ccw(Vector2 a, Vector2 b, Vector2 c) {
		List<Vector2> l = new List<Vector2>(3);
		l.Add(a);
		if (side(a, b, c) >= 0) {
			l.Add(b);
			l.Add(c);
		} else {
			l.Add(c);
			l.Add(b);
		}
		return l;
	}

	/// <summary>
	/// uv of every corner = (dot(p - uvOrigin, vU), dot(p - uvOrigin, vV)).
	/// </summary>
	public static void resolveUVs(List<Triangle> triangles, UVCoordinateDefinition u) {
		foreach (Triangle t in triangles) {
			t.uvA = uvOf(t.A, u);
			t.uvB = uvOf(t.B, u);
			t.uvC = uvOf(t.C, u);
		}
	}

	private static Vector2 uvOf(Vector2 p, UVCoordinateDefinition u) {
		Vector2 d = p - u.uvOrigin;
		return new Vector2(Vector2.Dot(d, u.vU), Vector2.Dot(d, u.vV));
	}

	public static void debugTriangleList(List<Triangle> r) {
		Debug.Log("Triangle list: " + r.Count + " triangles");
		for (int i = 0; i < r.Count; i++) {
			Triangle t = r[i];
			Debug.Log("  " + i + ": " + t.A + " " + t.B + " " + t.C + "  uv " + t.uvA + " " + t.uvB + " " + t.uvC);
		}
	}
}
