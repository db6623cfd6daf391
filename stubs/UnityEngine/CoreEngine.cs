// Stand-in for Unity's player loop (frames, messages by name, coroutines, Invoke, deferred Destroy, Instantiate,
// Time): plain, for running the game's scripts outside Unity. `Engine` holds the host's hooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal object wait;
		internal int waitFrame, waitPhase, waitFixed;
		internal float waitUntil;
	}

	/// <summary>
	/// Only isDone and allowSceneActivation here; Unity's AsyncOperation also has progress,
	/// priority and a completed event.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone { get { return done; } }
		public bool allowSceneActivation { get; set; } = true;
	}

	public static class Time
	{
		public static float deltaTime { get { return Engine.inFixed ? fixedDeltaTime : Engine.deltaTime; } }
		public static float unscaledDeltaTime { get { return Engine.unscaledDeltaTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time { get { return Engine.time; } }
		public static float unscaledTime { get { return Engine.unscaledTime; } }
		public static int frameCount { get { return Engine.frameCount; } }
		public static float timeScale { get; set; } = 1f;
	}

	public static partial class Engine
	{
		public static TextWriter Out = Console.Out;
		public static TextWriter Log = Console.Error;
		public static readonly List<Exception> Errors = new List<Exception>();
		public static void Print(string line) { Out.WriteLine(line); }

		internal const string PersistentScene = "DontDestroyOnLoad";
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static bool buildingAsset, inFixed;
		internal static string currentScene = "";
		internal static int frameCount, fixedCount, deferAwake;
		internal static float time, unscaledTime, deltaTime, unscaledDeltaTime;
		static float fixedAccumulator;
		const int FixedPhase = 0, UpdatePhase = 1, EndPhase = 2, IdlePhase = 3;
		static int phase = IdlePhase;
		public static bool QuitRequested { get; internal set; }

		internal class Invocation { public MonoBehaviour target; public string method; public float due; }

		public static IEnumerable<GameObject> AllGameObjects() { return SceneObjects(); }
		internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.isAsset && !g.destroyed).ToList(); }

		#region building
		// Builds objects the way a scene or prefab is loaded: every Awake runs after the whole build, so fields
		// set by the builder are in place first.
		public static void Build(string scene, Action build)
		{
			string previous = currentScene;
			currentScene = scene;
			deferAwake++;
			try { build(); }
			finally { deferAwake--; currentScene = previous; }
			FlushAwake();
		}

		// Builds a prefab: objects made inside are assets (never updated nor found), for Resources or Instantiate.
		public static GameObject BuildAsset(Func<GameObject> build)
		{
			bool previous = buildingAsset;
			buildingAsset = true;
			deferAwake++;
			try { return build(); }
			finally { buildingAsset = previous; deferAwake--; pendingAwake.RemoveAll(b => b.gameObject.isAsset); }
		}

		internal static void Born(MonoBehaviour mb)
		{
			if (mb.gameObject.isAsset) return;
			if (deferAwake > 0) pendingAwake.Add(mb);
			else if (mb.gameObject.activeInHierarchy) Awake(mb);
		}

		static void FlushAwake()
		{
			if (deferAwake > 0) return;
			while (pendingAwake.Count > 0)
			{
				var mb = pendingAwake[0];
				pendingAwake.RemoveAt(0);
				if (!mb.destroyed && !mb.awoken && mb.gameObject.activeInHierarchy) Awake(mb);
			}
		}

		static void Awake(MonoBehaviour mb)
		{
			mb.awoken = true;
			Call(mb, "Awake");
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
		}

		internal static List<MonoBehaviour> Behaviours(GameObject go, bool children)
		{
			var list = go.components.OfType<MonoBehaviour>().Where(b => !b.destroyed).ToList();
			if (children) foreach (var c in go.transform.children.ToList()) list.AddRange(Behaviours(c.gameObject, true));
			return list;
		}

		internal static void Activate(GameObject go)
		{
			if (deferAwake > 0 || go.isAsset) return;
			foreach (var b in Behaviours(go, true))
			{
				if (b.destroyed || !b.gameObject.activeInHierarchy) continue;
				if (!b.awoken) Awake(b);
				else if (b.enabled) Call(b, "OnEnable");
			}
		}

		internal static void Deactivate(MonoBehaviour b)
		{
			if (!b.awoken) return;
			if (b.enabled) Call(b, "OnDisable");
			StopCoroutines(b, c => true);
		}

		internal static GameObject Clone(GameObject original, Transform parent)
		{
			var map = new Dictionary<Object, Object>();
			bool asset = buildingAsset;
			buildingAsset = false;
			deferAwake++;
			GameObject copy;
			try
			{
				copy = CloneTree(original, map);
				copy.name = original.name + "(Clone)";
				if (parent != null) copy.transform.SetParent(parent, false);
				foreach (var pair in map)
					if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			}
			finally { buildingAsset = asset; deferAwake--; }
			FlushAwake();
			return copy;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
			map[src] = go;
			map[src.transform] = go.transform;
			go.layer = src.layer;
			go.tag = src.tag;
			if (!src.activeSelf) go.SetActive(false);
			var t = go.transform;
			t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
			if (src.transform is RectTransform rs && t is RectTransform rt)
			{
				rt.anchoredPosition = rs.anchoredPosition; rt.anchorMin = rs.anchorMin; rt.anchorMax = rs.anchorMax; rt.pivot = rs.pivot; rt.sizeDelta = rs.sizeDelta;
			}
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
				if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
			}
			foreach (var child in src.transform.children) CloneTree(child.gameObject, map).transform.SetParent(t, false);
			foreach (var mb in go.components.OfType<MonoBehaviour>()) Born(mb);
			return go;
		}

		static readonly Assembly stubs = typeof(Engine).Assembly;

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (var type = from.GetType(); type != null && type != typeof(Object) && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					bool serialized = type.Assembly == stubs || (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), true);
					if (serialized) f.SetValue(to, Remap(f.GetValue(from), map, 0));
				}
		}

		static object Remap(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (depth > 6 || v is Delegate) return v;
			if (v is Array a)
			{
				var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map, depth + 1), i);
				return copy;
			}
			var type = v.GetType();
			if (type.GetConstructor(Type.EmptyTypes) == null) return v;
			// A dictionary is copied entry by entry here, unlike Unity's Instantiate, which does
			// not serialize dictionaries and leaves such a field as the new component's own
			// initializer sets it.
			if (v is IDictionary d)
			{
				var copy = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry e in d) copy[Remap(e.Key, map, depth + 1)] = Remap(e.Value, map, depth + 1);
				return copy;
			}
			if (v is IList l)
			{
				var copy = (IList)Activator.CreateInstance(type);
				foreach (var e in l) copy.Add(Remap(e, map, depth + 1));
				return copy;
			}
			// An object whose class is not marked serializable is shared by reference between the
			// original and the copy; in Unity the copy's field keeps its own initializer value
			// instead.
			if (!type.IsSerializable) return v;
			var clone = Activator.CreateInstance(type);
			CopyFields(v, clone, map);
			return clone;
		}
		#endregion

		#region messages
		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			string key = type.FullName + ":" + name + ":" + argc;
			if (methods.TryGetValue(key, out var found)) return found;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition);
			return methods[key] = found;
		}

		internal static bool Call(MonoBehaviour mb, string message, params object[] args)
		{
			var m = FindMethod(mb.GetType(), message, args.Length);
			if (m == null) return false;
			try { m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Report(e.InnerException); }
			return true;
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Log.WriteLine("exception: " + e);
		}

		// Sends a message to every behaviour on an active object (messages with an optional argument also reach
		// the form without one, as OnLevelWasLoaded does).
		public static void Send(GameObject go, string message, params object[] args)
		{
			if (!go || !go.activeInHierarchy) return;
			foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
				if (!mb.destroyed && mb.awoken && !Call(mb, message, args) && args.Length > 0) Call(mb, message);
		}

		static void Broadcast(string message, bool startedOnly = true)
		{
			foreach (var go in SceneObjects())
				foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
					if (!mb.destroyed && mb.enabled && (mb.started || !startedOnly) && mb.awoken && go.activeInHierarchy && !go.destroyed)
						Call(mb, message);
		}

		public static void SendToAll(string message, params object[] args)
		{
			foreach (var go in SceneObjects()) Send(go, message, args);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				var pending = SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
					.Where(b => b.awoken && !b.started && b.enabled && !b.destroyed).ToList();
				if (pending.Count == 0) return;
				foreach (var b in pending)
					if (!b.started && !b.destroyed && b.gameObject.activeInHierarchy) { b.started = true; Call(b, "Start"); }
			}
		}
		#endregion

		#region coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Log.WriteLine("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, methodName = name };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var co in coroutines.ToList()) if (co.owner == (object)owner && !co.done && which(co)) co.done = true;
		}

		static void Step(Coroutine co)
		{
			if (co.done) return;
			if (co.owner.destroyed) { co.done = true; return; }
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Report(e); co.done = true; return; }
			if (co.done) return;
			if (!more) { co.done = true; return; }
			var y = co.routine.Current;
			if (y is IEnumerator nested) y = StartCoroutine(co.owner, nested, null);
			co.wait = y;
			co.waitFrame = frameCount;
			co.waitPhase = phase;
			co.waitFixed = fixedCount;
			if (y is WaitForSeconds w) co.waitUntil = time + w.seconds;
		}

		static bool Ready(Coroutine co, int now)
		{
			switch (co.wait)
			{
				case WaitForEndOfFrame _: return now == EndPhase && (frameCount > co.waitFrame || co.waitPhase < EndPhase);
				case WaitForFixedUpdate _: return now == FixedPhase && fixedCount > co.waitFixed;
				case WaitForSeconds _: return now == UpdatePhase && frameCount > co.waitFrame && time >= co.waitUntil;
				case AsyncOperation a: return now == UpdatePhase && a.isDone;
				case Coroutine c: return now == UpdatePhase && c.done;
				default: return now == UpdatePhase && frameCount > co.waitFrame;
			}
		}

		static void RunCoroutines(int now)
		{
			phase = now;
			foreach (var co in coroutines.ToList())
				if (!co.done && Ready(co, now)) Step(co);
			coroutines.RemoveAll(c => c.done);
		}

		static void RunInvokes()
		{
			foreach (var inv in invokes.Where(i => i.due <= time).ToList())
			{
				invokes.Remove(inv);
				if (!inv.target.destroyed) Call(inv.target, inv.method);
			}
		}
		#endregion

		#region destruction
		internal static void DestroyNow(Object obj)
		{
			// A Transform passed here is left untouched with no message, while Unity logs an error
			// that destroying a Transform is not allowed.
			if (!obj) return;
			if (obj is GameObject go)
			{
				var behaviours = Behaviours(go, true);
				foreach (var b in behaviours)
				{
					if (!b.awoken || b.destroyed) continue;
					if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
					Call(b, "OnDestroy");
				}
				go.transform.parent?.children.Remove(go.transform);
				MarkDestroyed(go);
			}
			else if (obj is Component c && !(c is Transform))
			{
				if (c is MonoBehaviour b && b.awoken)
				{
					if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
					Call(b, "OnDestroy");
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				Forget(c);
			}
			else if (!(obj is Component)) obj.destroyed = true;
		}

		static void MarkDestroyed(GameObject go)
		{
			foreach (var child in go.transform.children.ToList()) MarkDestroyed(child.gameObject);
			foreach (var c in go.components) { c.destroyed = true; Forget(c); }
			go.destroyed = true;
			objects.Remove(go);
		}

		static void Forget(Component c)
		{
			if (!(c is MonoBehaviour mb)) return;
			StopCoroutines(mb, co => true);
			invokes.RemoveAll(i => i.target == (object)mb);
		}

		static void RunDestroys()
		{
			foreach (var d in destroyQueue.Where(d => d.Value <= time).ToList())
			{
				destroyQueue.Remove(d);
				DestroyNow(d.Key);
			}
		}

		// Destroys every object of a scene (or, with null, every object that is not kept across loads).
		internal static void Unload(string scene)
		{
			foreach (var go in SceneObjects().Where(g => g.transform.parent == null && (scene == null ? g.scene != PersistentScene : g.scene == scene)))
				DestroyNow(go);
		}
		#endregion

		#region loop
		public static void Frame(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			// No cap on the step here, unlike Unity, which limits deltaTime to
			// Time.maximumDeltaTime (a third of a second by default); so Frame(1) with the default
			// fixedDeltaTime of 0.02 runs about fifty FixedUpdate steps in one frame.
			deltaTime = dt * Time.timeScale;
			time += deltaTime;
			unscaledTime += dt;
			Input.BeginFrame();
			SceneManagement.SceneManager.RunPending();
			RunStarts();
			fixedAccumulator += deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				fixedCount++;
				inFixed = true;
				Broadcast("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				inFixed = false;
				RunCoroutines(FixedPhase);
			}
			RunStarts();
			phase = UpdatePhase;
			Broadcast("Update");
			RunInvokes();
			RunCoroutines(UpdatePhase);
			Broadcast("LateUpdate");
			RunCoroutines(EndPhase);
			UI.Text.PrintChanged();
			RunDestroys();
			phase = IdlePhase;
		}

		public static void Run(float seconds, float step = 1f / 30f)
		{
			for (float t = 0; t < seconds - 1e-4f; t += step) Frame(step);
		}

		public static void Quit()
		{
			SendToAll("OnApplicationQuit");
			QuitRequested = true;
		}

		// Back to an empty world (tests): every object destroyed, time and input cleared.
		public static void Reset()
		{
			foreach (var go in objects.ToList()) if (!go.isAsset && go.transform.parent == null) DestroyNow(go);
			objects.Clear();
			destroyQueue.Clear(); invokes.Clear(); coroutines.Clear(); pendingAwake.Clear(); Errors.Clear();
			frameCount = fixedCount = deferAwake = 0;
			time = unscaledTime = deltaTime = unscaledDeltaTime = fixedAccumulator = 0;
			Time.timeScale = 1;
			QuitRequested = false;
			currentScene = "";
			Input.Clear();
			SceneManagement.SceneManager.Clear();
			Networking.NetworkServer.Reset();
			Purchasing.UnityPurchasing.Reset();
			Lean.LeanTouch.HostClear();
		}
		#endregion
	}
}
