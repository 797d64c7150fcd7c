// Stands in for the Unity engine (UnityEngine.GUIUtility): helpers on the GUI matrix.
using System;

namespace UnityEngine
{
	public class GUIUtility
	{
		/// <summary>GUI.matrix becomes a rotation by angle degrees (clockwise on screen) about pivotPoint, applied after the current matrix.</summary>
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			double a = angle * Math.PI / 180.0;
			float c = (float)Math.Cos(a);
			float s = (float)Math.Sin(a);
			Matrix4x4 m = Matrix4x4.identity;
			m.m00 = c;
			m.m01 = -s;
			m.m10 = s;
			m.m11 = c;
			m.m03 = pivotPoint.x - (c * pivotPoint.x - s * pivotPoint.y);
			m.m13 = pivotPoint.y - (s * pivotPoint.x + c * pivotPoint.y);
			GUI.matrix = m * GUI.matrix;
		}
	}
}
