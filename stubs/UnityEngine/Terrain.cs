// Stands in for the Unity engine: Terrain and TerrainData as data holders (heights, detail layers,
// prototypes and tree instances), with heights sampled for SampleHeight and the terrain collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Terrain : Behaviour
	{
		internal static readonly List<Terrain> s_terrains = new List<Terrain>();

		public TerrainData terrainData;
		public float detailObjectDistance = 80f;
		public float detailObjectDensity = 1f;
		public float treeDistance = 5000f;
		public float treeBillboardDistance = 50f;
		public int treeMaximumFullLODCount = 50;
		public float basemapDistance = 1000f;

		/// Height of the ground under a world position, relative to the terrain's own position.
		public float SampleHeight(Vector3 worldPosition)
		{
			if (terrainData == null) return 0f;
			Vector3 o = transform.position;
			return terrainData.heightAtLocal(worldPosition.x - o.x, worldPosition.z - o.z);
		}
		/// <summary>
		/// Empty here; Unity's Flush makes pending terrain changes take effect.
		/// </summary>
		public void Flush() { }

		internal override void attached() { s_terrains.Add(this); }
	}

	/// Heights are kept normalised (0..1 of size.y) as [y, x]; detail layers as [y, x] counts.
	public class TerrainData : Object
	{
		int m_resolution = 33;
		float[,] m_heights = new float[33, 33];
		Vector3 m_size = new Vector3(1000f, 600f, 1000f);
		int m_detailResolution;
		readonly List<int[,]> m_detailLayers = new List<int[,]>();
		DetailPrototype[] m_detailPrototypes = new DetailPrototype[0];
		TreeInstance[] m_trees = new TreeInstance[0];
		public TreePrototype[] treePrototypes = new TreePrototype[0];

		/// Setting the resolution clears the heights.
		public int heightmapResolution
		{
			get { return m_resolution; }
			set
			{
				// Takes any value of 1 or more; Unity rounds the resolution to a power of two plus
				// one within its own range.
				m_resolution = Math.Max(1, value);
				m_heights = new float[m_resolution, m_resolution];
			}
		}
		public int heightmapWidth { get { return m_resolution; } }
		public int heightmapHeight { get { return m_resolution; } }
		public Vector3 size { get { return m_size; } set { m_size = value; } }
		public Vector3 heightmapScale
		{
			get
			{
				float cells = Math.Max(1, m_resolution - 1);
				return new Vector3(m_size.x / cells, m_size.y, m_size.z / cells);
			}
		}

		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			float[,] r = new float[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					r[y, x] = m_heights[yBase + y, xBase + x];
			return r;
		}
		public void SetHeights(int xBase, int yBase, float[,] heights)
		{
			int h = heights.GetLength(0), w = heights.GetLength(1);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					if (yBase + y < m_resolution && xBase + x < m_resolution)
						m_heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
		}
		/// Height in metres at normalised coordinates (0..1 across the terrain), bilinear.
		internal float GetInterpolatedHeight(float x, float y)
		{
			float fx = Mathf.Clamp01(x) * (m_resolution - 1), fy = Mathf.Clamp01(y) * (m_resolution - 1);
			int x0 = (int)fx, y0 = (int)fy;
			int x1 = Math.Min(x0 + 1, m_resolution - 1), y1 = Math.Min(y0 + 1, m_resolution - 1);
			float tx = fx - x0, ty = fy - y0;
			float a = m_heights[y0, x0] + (m_heights[y0, x1] - m_heights[y0, x0]) * tx;
			float b = m_heights[y1, x0] + (m_heights[y1, x1] - m_heights[y1, x0]) * tx;
			return (a + (b - a) * ty) * m_size.y;
		}
		internal float heightAtLocal(float x, float z)
		{
			return GetInterpolatedHeight(m_size.x != 0f ? x / m_size.x : 0f, m_size.z != 0f ? z / m_size.z : 0f);
		}

		public int detailWidth { get { return m_detailResolution; } }
		public int detailHeight { get { return m_detailResolution; } }

		/// Clears every detail layer.
		public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
		{
			// resolutionPerPatch is ignored; Unity uses it as the size of each rendered detail
			// patch.
			m_detailResolution = Math.Max(0, detailResolution);
			for (int i = 0; i < m_detailLayers.Count; i++) m_detailLayers[i] = new int[m_detailResolution, m_detailResolution];
		}

		/// One detail layer per prototype; layers of prototypes that stay keep their counts.
		public DetailPrototype[] detailPrototypes
		{
			get { return (DetailPrototype[])m_detailPrototypes.Clone(); }
			set
			{
				m_detailPrototypes = (DetailPrototype[])value.Clone();
				while (m_detailLayers.Count < m_detailPrototypes.Length) m_detailLayers.Add(new int[m_detailResolution, m_detailResolution]);
				if (m_detailLayers.Count > m_detailPrototypes.Length) m_detailLayers.RemoveRange(m_detailPrototypes.Length, m_detailLayers.Count - m_detailPrototypes.Length);
			}
		}

		public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
		{
			int[,] src = m_detailLayers[layer], r = new int[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					r[y, x] = src[yBase + y, xBase + x];
			return r;
		}
		public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
		{
			int[,] dst = m_detailLayers[layer];
			int h = details.GetLength(0), w = details.GetLength(1);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					if (yBase + y < m_detailResolution && xBase + x < m_detailResolution)
						dst[yBase + y, xBase + x] = details[y, x];
		}

		public TreeInstance[] treeInstances { get { return (TreeInstance[])m_trees.Clone(); } set { m_trees = (TreeInstance[])value.Clone(); } }
	}

	public enum DetailRenderMode { GrassBillboard = 0, VertexLit = 1, Grass = 2 }

	public sealed class DetailPrototype
	{
		public GameObject prototype;
		public Texture2D prototypeTexture;
		public float minWidth = 1f;
		public float maxWidth = 2f;
		public float minHeight = 1f;
		public float maxHeight = 2f;
		public Color healthyColor = new Color(0.2627451f, 0.9764706f, 0.1647059f, 1f);
		public Color dryColor = new Color(0.8039216f, 0.7372549f, 0.1019608f, 1f);
		public DetailRenderMode renderMode = DetailRenderMode.Grass;
		public bool usePrototypeMesh;
	}

	public sealed class TreePrototype
	{
		public GameObject prefab;
	}

	/// position is normalised (0..1) over the terrain.
	public struct TreeInstance
	{
		public Vector3 position;
		public float widthScale;
		public float heightScale;
		public Color color;
		public Color lightmapColor;
		public int prototypeIndex;
	}
}
