// Stands in for the Unity engine: cameras, lights, renderers, materials, textures, meshes and the
// animator, as data holders (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		internal static readonly List<Camera> s_cameras = new List<Camera>();

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;

		/// The first enabled camera of an active object tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Camera c in s_cameras)
					if (!c.m_destroyed && c.m_enabled && c.m_gameObject.activeInHierarchy && c.m_gameObject.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		internal override void attached() { s_cameras.Add(this); }
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
	}

	public class Renderer : Component
	{
		internal bool m_enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		Material[] m_materials = new Material[0];

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public Material material
		{
			// Gives the shared material itself; Unity's Renderer.material gives the renderer its
			// own copy on first access.
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		/// <summary>
		/// Any name yields a cached shader; Unity's Shader.Find returns null for a shader it can't
		/// find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!s_shaders.TryGetValue(name, out s))
			{
				s = new Shader();
				s.name = name;
				s_shaders[name] = s;
			}
			return s;
		}
	}

	public class Material : Object
	{
		/// <summary>
		/// Ignores the shader and doesn't keep it, unlike Unity's Material.
		/// </summary>
		public Material(Shader shader) { }
	}

	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
	}

	/// Keeps its pixels (made on first use, clear).
	public class Texture2D : Texture
	{
		Color[] m_pixels;

		public Texture2D(int width, int height) { m_width = width; m_height = height; }

		Color[] pixels
		{
			get
			{
				if (m_pixels == null) m_pixels = new Color[m_width * m_height];
				return m_pixels;
			}
		}

		public void SetPixel(int x, int y, Color color)
		{
			// Drops coordinates outside the texture; Unity clamps or repeats them by the texture's
			// wrap mode.
			if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
			pixels[y * m_width + x] = color;
		}
		public void Apply() { }

		internal override Object cloneAsset()
		{
			Texture2D t = (Texture2D)base.cloneAsset();
			if (m_pixels != null) t.m_pixels = (Color[])m_pixels.Clone();
			return t;
		}
	}

	public class GUITexture : Behaviour
	{
		public Texture texture;
	}

	public class Font : Object
	{
	}

	public struct WebCamDevice
	{
		internal string m_name;
		internal bool m_front;

		public string name { get { return m_name; } }
		public bool isFrontFacing { get { return m_front; } }
	}

	/// There is no camera device.
	public class WebCamTexture : Texture
	{
		public static WebCamDevice[] devices { get { return new WebCamDevice[0]; } }
	}

	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	/// Keeps vertices, triangles, uvs, colours and normals. Setting the triangles recalculates the bounds.
	public class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		int[] m_triangles = new int[0];
		Bounds m_bounds;

		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
		public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = (int[])value.Clone(); RecalculateBounds(); } }
		/// <summary>
		/// These are plain fields, so editing an array read from them changes the mesh; Unity's
		/// properties return copies.
		/// </summary>
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public Vector3[] normals = new Vector3[0];
		internal MeshTopology topology = MeshTopology.Triangles;
		public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

		/// <summary>
		/// Ignores submesh: the indices replace the single index list, unlike Unity, which keeps
		/// indices per submesh.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			m_triangles = (int[])indices.Clone();
			this.topology = topology;
			RecalculateBounds();
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0) { m_bounds = new Bounds(); return; }
			Bounds b = new Bounds(m_vertices[0], Vector3.zero);
			foreach (Vector3 v in m_vertices) b.Encapsulate(v);
			m_bounds = b;
		}

		/// Area-weighted face normals summed per vertex.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_vertices.Length];
			if (topology == MeshTopology.Triangles)
				for (int i = 0; i + 2 < m_triangles.Length; i += 3)
				{
					int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
					Vector3 f = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
					n[a] += f; n[b] += f; n[c] += f;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}

		internal override Object cloneAsset()
		{
			Mesh m = (Mesh)base.cloneAsset();
			m.name = name + " Instance";
			m.uv = (Vector2[])uv.Clone();
			m.colors = (Color[])colors.Clone();
			m.normals = (Vector3[])normals.Clone();
			return m;
		}
	}

	/// mesh gives this filter its own copy of a shared mesh the first time, as in Unity.
	public class MeshFilter : Component
	{
		Mesh m_mesh;
		[NonSerialized] bool m_owned;

		public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; m_owned = false; } }
		public Mesh mesh
		{
			get
			{
				if (!m_owned && m_mesh != null) m_mesh = (Mesh)m_mesh.cloneAsset();
				m_owned = true;
				return m_mesh;
			}
			set { m_mesh = value; m_owned = true; }
		}
	}

	public class AnimationClip : Object
	{
		public float length = 1f;
	}

	public struct AnimationInfo
	{
		internal AnimationClip m_clip;

		public AnimationClip clip { get { return m_clip; } }
	}

	public struct AnimatorStateInfo
	{
		internal float m_normalizedTime;
		internal float m_length;
		internal bool m_loop;

		public float normalizedTime { get { return m_normalizedTime; } }
		public float length { get { return m_length; } }
		public bool loop { get { return m_loop; } }
	}

	/// Keeps its parameters by name and reads them back. It has no clips: the current state lasts 1 s
	/// (times speed) and starts again when a parameter changes value.
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
		double m_stateStart = Time.s_time;
		public float speed = 1f;

		void set(string name, object v)
		{
			object old;
			if (!m_params.TryGetValue(name, out old) || !old.Equals(v)) m_stateStart = Time.s_time;
			m_params[name] = v;
		}
		T get<T>(string name)
		{
			object v;
			return m_params.TryGetValue(name, out v) && v is T ? (T)v : default(T);
		}

		public void SetInteger(string name, int value) { set(name, value); }
		public int GetInteger(string name) { return get<int>(name); }
		public void SetFloat(string name, float value) { set(name, value); }
		public float GetFloat(string name) { return get<float>(name); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo s = new AnimatorStateInfo();
			s.m_length = 1f;
			s.m_normalizedTime = (float)(Time.s_time - m_stateStart) * speed;
			return s;
		}
		/// <summary>
		/// Never reports a transition or a clip, and ignores the layer; Unity answers from its
		/// controller's states.
		/// </summary>
		public bool IsInTransition(int layerIndex) { return false; }
		public AnimationInfo[] GetCurrentAnimationClipState(int layerIndex) { return new AnimationInfo[0]; }
		public AnimationInfo[] GetNextAnimationClipState(int layerIndex) { return new AnimationInfo[0]; }
	}
}
