// Stands in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, coroutines and
// the script attributes. Destroyed objects compare equal to null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;

		internal int m_id = Interlocked.Increment(ref s_nextId);
		internal bool m_destroyed;
		internal bool m_destroyPending;
		string m_name = "";

		public virtual string name { get { return m_name; } set { m_name = value; } }

		static bool isNull(Object o) { return (object)o == null || o.m_destroyed; }

		public static implicit operator bool(Object o) { return !isNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = isNull(a), bn = isNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o)
		{
			Object other = o as Object;
			if (o != null && (object)other == null) return false;
			return this == other;
		}
		public override int GetHashCode() { return m_id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// Destroyed at the end of the frame, after LateUpdate and OnGUI.
		public static void Destroy(Object obj) { PlayerLoop.destroyLater(obj); }
		public static void DestroyImmediate(Object obj) { PlayerLoop.destroyNow(obj); }
		/// <summary>
		/// allowDestroyingAssets is ignored, and assets are destroyed either way; Unity refuses to
		/// destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { PlayerLoop.destroyNow(obj); }
		/// There is one scene and it is never unloaded, so nothing to do.
		public static void DontDestroyOnLoad(Object target) { }

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in PlayerLoop.s_objects)
			{
				if (go.m_destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) return go;
				foreach (Component c in go.m_components)
					if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public static Object Instantiate(Object original) { return Cloner.instantiate(original, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.instantiate(original, true, position, rotation); }

		/// Copy of an object that is not part of a GameObject (mesh, material, texture...).
		internal virtual Object cloneAsset()
		{
			Object c = (Object)MemberwiseClone();
			c.m_id = Interlocked.Increment(ref s_nextId);
			c.m_destroyed = false;
			c.m_destroyPending = false;
			c.name = name + "(Clone)";
			return c;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal readonly Transform m_transform;
		internal bool m_activeSelf = true;
		/// A prefab loaded by Resources: not in the scene, never woken, copied by Instantiate.
		internal readonly bool m_template;
		string m_tag = "Untagged";
		/// <summary>
		/// Any int is kept; Unity logs an error for a layer outside 0 to 31.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object", false) { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool template)
		{
			this.name = name;
			m_template = template;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (!template) PlayerLoop.s_objects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }
		/// <summary>
		/// Any string is kept; Unity throws for a tag not defined in the project's tag list.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value; } }
		public bool CompareTag(string tag) { return m_tag == tag; }

		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return !m_template && !m_destroyed && activeChain; } }
		/// Active by the activeSelf of itself and its parents (prefab templates included).
		internal bool activeChain
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			PlayerLoop.hierarchyChanged(this, was);
		}

		public Component AddComponent(Type componentType) { return PlayerLoop.addComponent(this, componentType); }
		public T AddComponent<T>() where T : Component { return (T)PlayerLoop.addComponent(this, typeof(T)); }
		/// The type is looked up by name in every loaded assembly.
		public Component AddComponent(string className)
		{
			Type t = PlayerLoop.findComponentType(className);
			if (t == null)
			{
				Debug.LogError("AddComponent: no component type named '" + className + "'");
				return null;
			}
			return AddComponent(t);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T) return (T)(object)c;
			return default(T);
		}
		public T[] GetComponents<T>()
		{
			List<T> r = new List<T>();
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T) r.Add((T)(object)c);
			return r.ToArray();
		}
		/// Depth first over this object and its children; inactive objects are skipped.
		public T GetComponentInChildren<T>()
		{
			if (!activeChain) return default(T);
			T r = GetComponent<T>();
			if (r != null) return r;
			foreach (Transform child in m_transform.m_children)
			{
				r = child.m_gameObject.GetComponentInChildren<T>();
				if (r != null) return r;
			}
			return default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> r = new List<T>();
			collectInChildren(r, includeInactive);
			return r.ToArray();
		}
		void collectInChildren<T>(List<T> r, bool includeInactive)
		{
			if (!includeInactive && !activeChain) return;
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T) r.Add((T)(object)c);
			foreach (Transform child in m_transform.m_children)
				child.m_gameObject.collectInChildren(r, includeInactive);
		}

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }

		/// An active object by name, or by a path of names from a root ("a/b").
		public static GameObject Find(string name)
		{
			if (name.IndexOf('/') >= 0)
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in PlayerLoop.s_objects)
				{
					if (go.m_transform.m_parent != null || go.name != rootName || !go.activeInHierarchy) continue;
					if (slash < 0) return go;
					Transform t = go.m_transform.Find(path.Substring(slash + 1));
					if (t != null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
				}
				return null;
			}
			foreach (GameObject go in PlayerLoop.s_objects)
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives null here; Unity throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in PlayerLoop.s_objects)
				if (go.m_tag == tag && go.activeInHierarchy) return go;
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array here; Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> r = new List<GameObject>();
			foreach (GameObject go in PlayerLoop.s_objects)
				if (go.m_tag == tag && go.activeInHierarchy) r.Add(go);
			return r.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject == null ? null : m_gameObject.m_transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		public bool CompareTag(string tag) { return m_gameObject.CompareTag(tag); }

		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }

		/// Called once the component sits on its GameObject (AddComponent, Instantiate, prefab load).
		internal virtual void attached() { }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null) PlayerLoop.enabledChanged(mb);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;
		/// OnEnable was sent and OnDisable not yet.
		internal bool m_live;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(this, routine);
			PlayerLoop.s_coroutines.Add(co);
			co.step();
			return co;
		}

		public void StopAllCoroutines() { PlayerLoop.stopCoroutines(this); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	/// A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_done;
		int m_resumeFrame;
		double m_resumeTime;
		Coroutine m_waitFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_stack.Push(routine);
		}

		internal bool ready
		{
			get
			{
				return !m_done && Time.frameCount >= m_resumeFrame && Time.s_time >= m_resumeTime
					&& (m_waitFor == null || m_waitFor.m_done);
			}
		}

		internal void step()
		{
			m_waitFor = null;
			m_resumeTime = 0;
			while (m_stack.Count > 0)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					m_done = true;
					return;
				}
				if (!more)
				{
					m_stack.Pop();
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					m_stack.Push(nested);
					continue;
				}
				// Any other yielded value, null included, resumes on a later frame. Yield
				// instructions that Unity handles in their own way, such as waiting for the end of
				// the current frame, become a one-frame wait here.
				m_resumeFrame = Time.frameCount + 1;
				WaitForSeconds w = y as WaitForSeconds;
				if (w != null) m_resumeTime = Time.s_time + w.m_seconds;
				m_waitFor = y as Coroutine;
				return;
			}
			m_done = true;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type m_Type0;
		internal Type m_Type1;
		internal Type m_Type2;

		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	public abstract class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	/// Instantiate: copies a GameObject with its children and components. Component fields are copied
	/// as Unity serialises them (public fields of scripts, all fields of engine components); values that
	/// point into the original hierarchy are pointed at the copy.
	internal static class Cloner
	{
		internal static Object instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if ((object)src == null && original is Component) src = ((Component)original).m_gameObject;
			if ((object)src == null) return original.cloneAsset();

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> made = new List<Component>();
			GameObject copy = copyTree(src, null, map, made);
			copy.name = src.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> kv in map)
			{
				Component from = kv.Key as Component;
				if (from != null && !(from is Transform)) copyFields(from, (Component)kv.Value, map);
			}
			Transform t = copy.m_transform;
			t.m_localPosition = placed ? position : src.m_transform.position;
			t.m_localRotation = placed ? rotation : src.m_transform.rotation;
			foreach (Component c in made) c.attached();
			if (copy.activeInHierarchy) PlayerLoop.activate(copy);
			Object result;
			return map.TryGetValue(original, out result) ? result : copy;
		}

		static GameObject copyTree(GameObject src, GameObject parent, Dictionary<Object, Object> map, List<Component> made)
		{
			GameObject g = new GameObject(src.name, false);
			g.m_activeSelf = src.m_activeSelf;
			g.tag = src.tag;
			g.layer = src.layer;
			map[src] = g;
			map[src.m_transform] = g.m_transform;
			Transform st = src.m_transform, gt = g.m_transform;
			gt.m_localPosition = st.m_localPosition;
			gt.m_localRotation = st.m_localRotation;
			gt.m_localScale = st.m_localScale;
			if (parent != null)
			{
				gt.m_parent = parent.m_transform;
				parent.m_transform.m_children.Add(gt);
			}
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				PlayerLoop.attach(g, cc);
				map[c] = cc;
				made.Add(cc);
			}
			foreach (Transform child in st.m_children)
				copyTree(child.m_gameObject, g, map, made);
			return g;
		}

		static void copyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			Behaviour fb = from as Behaviour;
			if (fb != null) ((Behaviour)to).m_enabled = fb.m_enabled;
			Assembly engine = typeof(Object).Assembly;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool isEngine = t.Assembly == engine;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					// A private field marked SerializeField is skipped here, unlike Unity, which
					// copies it.
					if (!isEngine && (!f.IsPublic || !serializable(f.FieldType))) continue;
					f.SetValue(to, remap(f.GetValue(from), map));
				}
			}
		}

		static bool serializable(Type t)
		{
			if (t.IsArray) return serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && serializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object;
			if ((object)o != null)
			{
				Object c;
				return map.TryGetValue(o, out c) ? c : o;
			}
			Array a = v as Array;
			if (a != null)
			{
				Array r = (Array)a.Clone();
				if (typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
					for (int i = 0; i < r.Length; i++) r.SetValue(remap(r.GetValue(i), map), i);
				return r;
			}
			IList l = v as IList;
			if (l != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList r = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) r.Add(remap(e, map));
				return r;
			}
			// Other values are copied as they are, so an instance of a Serializable class is
			// shared by the original and the copy; Unity's Instantiate gives the copy its own
			// instance.
			return v;
		}
	}
}
