// Stands in for the Unity engine: the player loop that runs one frame of the scene, the life-cycle
// messages (found by reflection, public or not), Destroy at the end of the frame, and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Object> s_pendingDestroy = new List<Object>();
		static readonly Dictionary<string, Type> s_typeByName = new Dictionary<string, Type>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
		static double s_fixedAccumulator;

		/// One frame: input, network, Awake/Start of new behaviours, FixedUpdate (and rigidbodies), Update,
		/// coroutines, LateUpdate, OnGUI, end-of-frame destroys; then Time advances by 1/60 s.
		public static void RunFrame()
		{
			Input.BeginFrame();
			Network.Pump();

			List<MonoBehaviour> list = new List<MonoBehaviour>(s_behaviours);
			foreach (MonoBehaviour mb in list)
				if (!mb.m_awoken && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) activateOne(mb);
			foreach (MonoBehaviour mb in list)
			{
				if (mb.m_started || !isLive(mb)) continue;
				mb.m_started = true;
				send(mb, "Start", null);
			}

			s_fixedAccumulator += Time.deltaTime;
			while (Time.fixedDeltaTime > 0f && s_fixedAccumulator >= Time.fixedDeltaTime - 1e-7)
			{
				s_fixedAccumulator -= Time.fixedDeltaTime;
				Time.s_inFixedStep = true;
				try
				{
					runPhase("FixedUpdate");
					Physics.step(Time.fixedDeltaTime);
				}
				finally
				{
					Time.s_inFixedStep = false;
				}
			}

			runPhase("Update");
			runCoroutines();
			runPhase("LateUpdate");
			GUIHost.RunOnGUI(delegate { runPhase("OnGUI"); });

			while (s_pendingDestroy.Count > 0)
			{
				Object o = s_pendingDestroy[0];
				s_pendingDestroy.RemoveAt(0);
				destroyNow(o);
			}
			compact();
			Time.advance();
		}

		/// Sends the message to every active and enabled MonoBehaviour that has a method of that name
		/// (public or not) taking that many arguments, or none.
		public static void SendMessageToAll(string method, params object[] args)
		{
			foreach (MonoBehaviour mb in AllBehaviours())
				if (isLive(mb)) send(mb, method, args);
		}

		/// Active and enabled behaviours, in creation order.
		public static List<MonoBehaviour> AllBehaviours()
		{
			List<MonoBehaviour> r = new List<MonoBehaviour>();
			foreach (MonoBehaviour mb in s_behaviours)
				if (isLive(mb)) r.Add(mb);
			return r;
		}

		/// Destroys every object and clears the engine's statics (for tests).
		public static void Reset()
		{
			Network.Reset();
			GUIHost.Reset();
			foreach (GameObject go in new List<GameObject>(s_objects))
				if (go.m_transform.m_parent == null) destroyNow(go);
			s_objects.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_pendingDestroy.Clear();
			s_fixedAccumulator = 0;
			Time.reset();
			Random.reset();
			LayerMask.resetNames();
			Physics.reset();
			Camera.s_cameras.Clear();
			Terrain.s_terrains.Clear();
			Resources.reset();
			PlayerPrefs.reset();
			Application.reset();
			QualitySettings.reset();
		}

		static bool isLive(MonoBehaviour mb)
		{
			return !mb.m_destroyed && mb.m_enabled && mb.m_gameObject.activeInHierarchy;
		}

		static void runPhase(string message)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (mb.m_started && isLive(mb)) send(mb, message, null);
		}

		static void runCoroutines()
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done) continue;
				if (co.m_owner.m_destroyed || !co.m_owner.m_gameObject.activeInHierarchy) { co.m_done = true; continue; }
				if (co.ready) co.step();
			}
		}

		static void compact()
		{
			s_objects.RemoveAll(delegate (GameObject g) { return g.m_destroyed; });
			s_behaviours.RemoveAll(delegate (MonoBehaviour b) { return b.m_destroyed; });
			s_coroutines.RemoveAll(delegate (Coroutine c) { return c.m_done; });
			Physics.compact();
		}

		internal static void stopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine co in s_coroutines)
				if (ReferenceEquals(co.m_owner, mb)) co.m_done = true;
		}

		// ---- messages ----

		static MethodInfo findMethod(Type type, string name, int argc)
		{
			MethodInfo m;
			if (s_methods.TryGetValue((type, name, argc), out m)) return m;
			MethodInfo none = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
			{
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
					int n = mi.GetParameters().Length;
					if (n == argc) { m = mi; break; }
					if (n == 0 && none == null) none = mi;
				}
			}
			if (m == null) m = none;
			s_methods[(type, name, argc)] = m;
			return m;
		}

		static readonly HashSet<string> s_notCoroutines = new HashSet<string> { "Awake", "OnEnable", "OnDisable", "OnDestroy", "FixedUpdate", "Update", "LateUpdate", "OnGUI" };

		/// Calls the message on one behaviour; an exception is printed and the frame goes on, as in Unity.
		/// A message that returns an IEnumerator (such as an IEnumerator Start) runs as a coroutine.
		internal static bool send(MonoBehaviour mb, string name, object[] args)
		{
			int argc = args == null ? 0 : args.Length;
			MethodInfo m = findMethod(mb.GetType(), name, argc);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(mb, argc == 0 || m.GetParameters().Length == 0 ? null : args);
				IEnumerator e = r as IEnumerator;
				if (e != null && !s_notCoroutines.Contains(name) && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return true;
		}

		// ---- components and activation ----

		internal static Type findComponentType(string name)
		{
			Type t;
			if (s_typeByName.TryGetValue(name, out t)) return t;
			List<Assembly> assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			assemblies.Remove(typeof(Object).Assembly);
			assemblies.Insert(0, typeof(Object).Assembly);
			foreach (Assembly a in assemblies)
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type c in types)
				{
					if (c == null || !typeof(Component).IsAssignableFrom(c) || c.IsAbstract) continue;
					if (c.Name == name || c.FullName == name) { t = c; break; }
				}
				if (t != null) break;
			}
			if (t != null) s_typeByName[name] = t;
			return t;
		}

		/// AddComponent: required components first, then Awake and OnEnable at once on an active object.
		internal static Component addComponent(GameObject go, Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && go.GetComponent(req) == null) addComponent(go, req);
			Component c = (Component)Activator.CreateInstance(type, true);
			attach(go, c);
			c.attached();
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && go.activeInHierarchy) activateOne(mb);
			return c;
		}

		internal static void attach(GameObject go, Component c)
		{
			c.m_gameObject = go;
			go.m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !go.m_template) s_behaviours.Add(mb);
		}

		static void activateOne(MonoBehaviour mb)
		{
			if (!mb.m_awoken)
			{
				mb.m_awoken = true;
				send(mb, "Awake", null);
			}
			if (!mb.m_live && mb.m_enabled && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
			{
				mb.m_live = true;
				send(mb, "OnEnable", null);
			}
		}

		/// Wakes (Awake, OnEnable) the behaviours of an object that became active, and of its children.
		internal static void activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_destroyed && go.activeInHierarchy) activateOne(mb);
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
				activate(child.m_gameObject);
		}

		/// OnDisable for the behaviours of an object that became inactive, and of its children; their
		/// coroutines stop.
		static void deactivate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				stopCoroutines(mb);
				if (mb.m_live)
				{
					mb.m_live = false;
					send(mb, "OnDisable", null);
				}
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
				deactivate(child.m_gameObject);
		}

		internal static void hierarchyChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (!wasActive && now) activate(go);
			else if (wasActive && !now) deactivate(go);
		}

		internal static void enabledChanged(MonoBehaviour mb)
		{
			if (mb.m_destroyed || !mb.m_awoken || !mb.m_gameObject.activeInHierarchy) return;
			if (mb.m_enabled && !mb.m_live)
			{
				mb.m_live = true;
				send(mb, "OnEnable", null);
			}
			else if (!mb.m_enabled && mb.m_live)
			{
				mb.m_live = false;
				send(mb, "OnDisable", null);
			}
		}

		// ---- destroy ----

		internal static void destroyLater(Object o)
		{
			if ((object)o == null || o.m_destroyed || o.m_destroyPending) return;
			o.m_destroyPending = true;
			s_pendingDestroy.Add(o);
		}

		internal static void destroyNow(Object o)
		{
			if ((object)o == null || o.m_destroyed) return;
			GameObject go = o as GameObject;
			if ((object)go != null)
			{
				if (go.activeInHierarchy) deactivate(go);
				destroyTree(go);
				Transform t = go.m_transform;
				if (t.m_parent != null) t.m_parent.m_children.Remove(t);
				t.m_parent = null;
				return;
			}
			Component c = o as Component;
			if ((object)c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the Transform component of '" + c.name + "' is not allowed; destroy the GameObject instead.");
					return;
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					stopCoroutines(mb);
					if (mb.m_live)
					{
						mb.m_live = false;
						send(mb, "OnDisable", null);
					}
					if (mb.m_awoken) send(mb, "OnDestroy", null);
				}
				c.m_destroyed = true;
				if (c.m_gameObject != null) c.m_gameObject.m_components.Remove(c);
				return;
			}
			o.m_destroyed = true;
		}

		static void destroyTree(GameObject go)
		{
			foreach (Transform child in go.m_transform.m_children.ToArray())
				destroyTree(child.m_gameObject);
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					stopCoroutines(mb);
					if (mb.m_awoken) send(mb, "OnDestroy", null);
				}
				c.m_destroyed = true;
			}
			go.m_destroyed = true;
		}
	}

	/// Game time advances by a fixed 1/60 s per frame (scaled by timeScale), so runs repeat exactly.
	public static class Time
	{
		internal const float frameStep = 1f / 60f;
		internal static double s_time;
		static double s_realtime;
		static int s_frameCount;
		static float s_timeScale = 1f;
		static float s_fixedDeltaTime = frameStep;
		internal static bool s_inFixedStep;

		/// <summary>
		/// In this stub time stays at the frame's time even during FixedUpdate, whereas Unity
		/// returns Time.fixedTime there.
		/// </summary>
		public static float time { get { return (float)s_time; } }
		/// <summary>
		/// This stub counts from the last Reset, not from a scene load, so it always equals time;
		/// Unity restarts it at zero each time a level loads.
		/// </summary>
		public static float timeSinceLevelLoad { get { return (float)s_time; } }
		/// <summary>
		/// This grows by 1/60 s per frame in advance, not by the real clock that Unity reads, so it
		/// says nothing about wall time.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_realtime; } }
		public static int frameCount { get { return s_frameCount; } }
		/// During FixedUpdate this is fixedDeltaTime, as in Unity.
		public static float deltaTime { get { return s_inFixedStep ? s_fixedDeltaTime : frameStep * s_timeScale; } }
		public static float fixedDeltaTime { get { return s_fixedDeltaTime; } set { s_fixedDeltaTime = value; } }
		public static float timeScale { get { return s_timeScale; } set { s_timeScale = value; } }

		internal static void advance()
		{
			s_time += frameStep * s_timeScale;
			s_realtime += frameStep;
			s_frameCount++;
		}

		internal static void reset()
		{
			s_time = 0;
			s_realtime = 0;
			s_frameCount = 0;
			s_timeScale = 1f;
			s_fixedDeltaTime = frameStep;
			s_inFixedStep = false;
		}
	}
}
