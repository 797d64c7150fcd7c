/*
 * Groups road points and intersections and derives one world position for the group, using the
 * first intersection, else the first point.
 */
using System.Collections.Generic;

public class RoadCluster
{
	public List<RoadPoint> m_points = new List<RoadPoint>();
	public List<RoadIntersection> m_intersections = new List<RoadIntersection>();

	public WorldPosition wp
	{
		get
		{
			if (m_intersections.Count > 0)
			{
				return new WorldPosition(m_intersections[0].x, 0, m_intersections[0].z);
			}
			else if (m_points.Count > 0)
			{
				return new WorldPosition(m_points[0].x, 0, m_points[0].z);
			}
			
			// An empty cluster yields a default position.
			return new WorldPosition();
		}
	}
}
