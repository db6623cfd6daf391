// Stand-in for Unity's Input, Screen, Application, Debug, PlayerPrefs, Resources, SceneManager, QualitySettings and
// script attributes: plain, for running the game's scripts outside Unity. Input, the platform's answers and the
// scenes are set by the host (see the host hooks below).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Holds engine services as static state set through host hooks: input changes wait in a queue
	/// until BeginFrame, preferences live in one JSON file, resources come from a registered table
	/// or a Resources folder, and scenes are built by registered actions.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] types;
		public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { types = new[] { requiredComponent, requiredComponent2 }; }
	}

	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319 }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Input
	{
		static readonly string[] buttons = { "Fire", "Cancel", "Next", "Previous", "Camera", "Submit" };
		static readonly HashSet<string> down = new HashSet<string>(), wasDown = new HashSet<string>(), wanted = new HashSet<string>();
		static readonly List<KeyValuePair<string, bool>> queued = new List<KeyValuePair<string, bool>>();

		public static Vector3 mousePosition { get; private set; }

		static string Button(string name)
		{
			if (!buttons.Contains(name)) throw new ArgumentException("Input Button " + name + " is not setup.");
			return "button:" + name;
		}
		public static bool GetButton(string name) { return down.Contains(Button(name)); }
		public static bool GetButtonDown(string name) { var b = Button(name); return down.Contains(b) && !wasDown.Contains(b); }
		public static bool GetButtonUp(string name) { var b = Button(name); return !down.Contains(b) && wasDown.Contains(b); }
		/// <summary>
		/// Gives only 0 or 1, from the button of the same name, unlike Unity, whose axes run from
		/// -1 to 1 and are smoothed.
		/// </summary>
		public static float GetAxis(string name) { return GetButton(name) ? 1f : 0f; }
		public static bool GetKey(KeyCode key) { return down.Contains("key:" + key); }
		public static bool GetKeyUp(KeyCode key) { return !down.Contains("key:" + key) && wasDown.Contains("key:" + key); }

		// Host hooks: changes take effect at the start of the next frame.
		public static void SetButton(string name, bool isDown) { queued.Add(new KeyValuePair<string, bool>(Button(name), isDown)); }
		public static void SetKey(KeyCode key, bool isDown) { queued.Add(new KeyValuePair<string, bool>("key:" + key, isDown)); }
		public static void PressKey(KeyCode key) { SetKey(key, true); SetKey(key, false); }
		public static void SetMousePosition(Vector3 position) { mousePosition = position; }

		internal static void BeginFrame()
		{
			wasDown.Clear();
			wasDown.UnionWith(down);
			// One change per name each frame, so a press and its release span two frames.
			var applied = new HashSet<string>();
			foreach (var q in queued.ToList())
			{
				if (!applied.Add(q.Key)) continue;
				queued.Remove(q);
				if (q.Value) down.Add(q.Key); else down.Remove(q.Key);
			}
		}
		internal static void Clear() { down.Clear(); wasDown.Clear(); queued.Clear(); mousePosition = Vector3.zero; }
	}

	public static class Screen
	{
		/// <summary>
		/// Settable here, with fixed defaults, unlike Unity, where width and height are read-only
		/// and report the real window.
		/// </summary>
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
	}

	public static class Application
	{
		/// <summary>
		/// Both fixed, at false and LinuxPlayer, whatever machine runs this, where Unity reports
		/// the real editor state and platform.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string version { get; internal set; } = "1.0";
		public static int targetFrameRate { get; set; } = -1;
		public static NetworkReachability internetReachability { get; private set; }
		public static string installerName { get; private set; }

		public static void Quit() { Engine.Print("(the game quits)"); Engine.Quit(); }
		/// <summary>
		/// Only prints the address, unlike Unity, which opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url) { Engine.Print("open " + url); }

		// Test hooks: this machine has no store and no internet; only a test's own call sets them.
		public static void SetInternetReachability(NetworkReachability reachability) { internetReachability = reachability; }
		public static void SetInstallerName(string installer) { installerName = installer; }
		public static void SetVersion(string value) { version = value; }
	}

	public static class Debug
	{
		/// <summary>
		/// Always false, where Unity gives true in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }
		public static void Log(object message) { Engine.Log.WriteLine(message); }
		public static void LogWarning(object message) { Engine.Log.WriteLine("warning: " + message); }
		public static void LogError(object message) { Engine.Log.WriteLine("error: " + message); }
		public static void LogException(Exception exception) { Engine.Report(exception); }
	}

	public static class PlayerPrefs
	{
		static string folder = AppContext.BaseDirectory;
		static Dictionary<string, string> values;

		// Host hook: where the one file lives (tests use a temporary folder).
		public static string Folder { get { return folder; } set { folder = value; values = null; } }
		static string FilePath { get { return Path.Combine(folder, "playerprefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
				return values;
			}
		}
		/// <summary>
		/// Writes the whole file on every change, unlike Unity, which writes preferences to disk on
		/// Save or when the game quits.
		/// </summary>
		static void Set(string key, string value) { Values[key] = value; Save(); }
		static string Get(string key, char type) { return Values.TryGetValue(key, out var v) && v[0] == type ? v.Substring(2) : null; }

		public static void SetInt(string key, int value) { Set(key, "i:" + value); }
		public static void SetString(string key, string value) { Set(key, "s:" + value); }
		public static int GetInt(string key, int defaultValue = 0) { var v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, 's') ?? defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		// Host hook: an asset (a prefab built with Engine.BuildAsset, a material, a clip...) under its resource name.
		public static void Register(string name, Object asset)
		{
			if (asset is GameObject go) MarkAsset(go);
			if (asset.name == "") asset.name = name.Split('/').Last();
			assets[name] = asset;
		}
		static void MarkAsset(GameObject go)
		{
			go.isAsset = true;
			foreach (var child in go.transform.children) MarkAsset(child.gameObject);
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			if (assets.TryGetValue(path, out var asset) && type.IsInstanceOfType(asset)) return asset;
			if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
			var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
			var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
		}
	}

	public static class QualitySettings
	{
		public static int maxQueuedFrames { get; set; } = 2;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static readonly List<Action> pending = new List<Action>();
		static readonly List<string> loaded = new List<string>();

		// Host hook: what a scene holds, built by code. The first one registered has build index 0.
		public static void Register(string sceneName, Action build)
		{
			scenes.RemoveAll(s => s.Key == sceneName);
			scenes.Add(new KeyValuePair<string, Action>(sceneName, build));
		}
		public static IEnumerable<string> LoadedScenes { get { return loaded; } }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		/// <summary>
		/// Builds the scene at once, inside this call, unlike Unity, where LoadScene finishes in
		/// the next frame.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			int index = scenes.FindIndex(s => s.Key == sceneName);
			if (index < 0) throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
			if (mode == LoadSceneMode.Single)
			{
				Engine.Unload(null);
				loaded.Clear();
			}
			loaded.Add(sceneName);
			Engine.Build(sceneName, scenes[index].Value);
			Engine.SendToAll("OnLevelWasLoaded", index);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			Action load = null;
			load = () =>
			{
				if (!op.allowSceneActivation) { pending.Add(load); return; }
				LoadScene(sceneName, mode);
				op.done = true;
			};
			pending.Add(load);
			return op;
		}

		public static bool UnloadScene(string sceneName)
		{
			if (!loaded.Remove(sceneName)) return false;
			Engine.Unload(sceneName);
			return true;
		}

		internal static void RunPending()
		{
			var now = pending.ToList();
			pending.Clear();
			foreach (var load in now) load();
		}
		internal static void Clear() { pending.Clear(); loaded.Clear(); }
	}
}
