// Drives the game for the tests as the start does: a fresh world, the start's scenes and assets, frames, input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
	static List<KeyValuePair<FieldInfo, object>> statics;
	public static StringWriter Output;

	// A new run of the game: the world emptied, the game's static state as at start-up, a fixed random seed, an empty save
	// (unless the previous run's is kept), "Base" loaded and half a second played.
	public static void Boot(bool keepSave = false, int seed = 7)
	{
		Engine.Reset();
		RestoreStatics();
		UnityEngine.Random.InitState(seed); // the same dice every run
		if (!keepSave) PlayerPrefs.Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
		else PlayerPrefs.Folder = PlayerPrefs.Folder; // the same folder, its file read anew
		Engine.Out = Output = new StringWriter();
		Start.Register();
		SceneManager.LoadScene("Base");
		Wait(0.5f);
	}

	static void RestoreStatics()
	{
		if (statics == null)
		{
			statics = new List<KeyValuePair<FieldInfo, object>>();
			foreach (var type in typeof(GameManager).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
				foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsLiteral) statics.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
		}
		foreach (var s in statics)
		{
			var v = s.Value;
			if (v is System.Collections.IList list && !(v is Array))
			{
				var copy = (System.Collections.IList)Activator.CreateInstance(v.GetType());
				foreach (var e in list) copy.Add(e);
				v = copy;
			}
			s.Key.SetValue(null, v);
		}
	}

	public static void Wait(float seconds) { Engine.Run(seconds); }

	public static GameObject Find(string name) { return Engine.AllGameObjects().FirstOrDefault(g => g.name == name && Engine.IsShown(g)); }
	public static bool IsShown(string name) { return Find(name) != null; }

	// A tap on the shown button (or toggle) of that name, then a moment for the game to react.
	public static void Click(string name, float then = 0.2f)
	{
		var b = Find(name)?.GetComponent<Button>();
		var t = Find(name)?.GetComponent<Toggle>();
		if (b == null && t == null) throw new InvalidOperationException("no shown button " + name + "; shown: " + string.Join(" | ", Engine.Describe()));
		if (!(b != null ? b.Click() : t.Click())) throw new InvalidOperationException("button " + name + " is disabled");
		Wait(then);
	}

	public static void Key(KeyCode key, float then = 0.2f) { Input.PressKey(key); Wait(then); }
}
