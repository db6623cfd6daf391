// Stand-in for Unity's UI modules (UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI: Image, Text,
// Button, Toggle, Dropdown, Slider, InputField, layout groups): plain, for running the game's scripts outside Unity.
// What a player would see is printed as text (Engine.Describe, Engine.IsShown).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public static partial class Engine
	{
		// Shown: active in the hierarchy, every enabled CanvasGroup on it or above it has alpha > 0, and no
		// Graphic on it is disabled.
		public static bool IsShown(GameObject go)
		{
			if (!go || go.isAsset || !go.activeInHierarchy) return false;
			foreach (var g in go.GetComponents<Graphic>()) if (!g.enabled || g.fadeAlpha <= 0) return false;
			for (var t = go.transform; t != null; t = t.parent)
				foreach (var cg in t.gameObject.GetComponents<CanvasGroup>()) if (cg.enabled && cg.alpha <= 0) return false;
			return true;
		}

		// One line per shown text or control, in hierarchy order.
		public static List<string> Describe()
		{
			var lines = new List<string>();
			foreach (var go in SceneObjects().Where(g => g.transform.parent == null)) Describe(go, lines);
			return lines;
		}

		static void Describe(GameObject go, List<string> lines)
		{
			if (!go.activeInHierarchy) return;
			if (IsShown(go))
			{
				foreach (var s in go.GetComponents<Selectable>()) lines.Add(s.Describe());
				foreach (var t in go.GetComponents<Text>()) if (!string.IsNullOrEmpty(t.text)) lines.Add(go.name + ": " + t.text);
			}
			foreach (Transform child in go.transform) Describe(child.gameObject, lines);
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// Runtime listeners run after the persistent ones (those a scene wires up), in the order they were added.
	[Serializable]
	public abstract class UnityEventBase
	{
		internal List<Delegate> persistent = new List<Delegate>();
		internal readonly List<Delegate> calls = new List<Delegate>();
		public void RemoveAllListeners() { calls.Clear(); }
		internal void Add(Delegate d) { calls.Add(d); }
		internal void Remove(Delegate d) { calls.RemoveAll(c => c.Equals(d)); }
		internal Delegate[] All() { return persistent.Concat(calls).ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		// host: a listener wired in the scene, which RemoveAllListeners keeps
		public void AddPersistentListener(UnityAction call) { persistent.Add(call); }
		public void Invoke() { foreach (UnityAction a in All()) a(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		// host: a listener wired in the scene, which RemoveAllListeners keeps
		public void AddPersistentListener(UnityAction<T0> call) { persistent.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in All()) a(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour
	{
		static EventSystem active;
		// The first enabled event system; null when there is none.
		public static EventSystem current { get { if (!active) active = null; return active; } set { active = value; } }
		GameObject selected;
		public GameObject currentSelectedGameObject { get { return selected ? selected : null; } }
		public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }

		void OnEnable() { if (!current) current = this; }
		void OnDisable()
		{
			if (active != (object)this) return;
			active = null;
			current = FindObjectsOfType<EventSystem>().FirstOrDefault(e => e != this && e.isActiveAndEnabled);
		}
	}

	public abstract class BaseInputModule : UIBehaviour { }
	public abstract class PointerInputModule : BaseInputModule { }
	public class StandaloneInputModule : PointerInputModule { public bool forceModuleActive { get; set; } }
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public abstract class Graphic : UIBehaviour
	{
		float fadeFrom = 1f, fadeTo = 1f, fadeStart, fadeDuration;
		bool fadeUnscaled;
		public Color color { get; set; } = Color.white;
		// Tweens an alpha of its own (the canvas renderer's), leaving color as it is; faded out, it is not shown.
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			fadeFrom = fadeAlpha;
			fadeTo = alpha;
			fadeUnscaled = ignoreTimeScale;
			fadeStart = ignoreTimeScale ? Time.unscaledTime : Time.time;
			fadeDuration = duration;
		}
		internal float fadeAlpha
		{
			get
			{
				float now = fadeUnscaled ? Time.unscaledTime : Time.time;
				return fadeDuration <= 0 ? fadeTo : Mathf.Lerp(fadeFrom, fadeTo, (now - fadeStart) / fadeDuration);
			}
		}
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		float fill = 1f;
		public Sprite sprite { get; set; }
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
	}

	public class Text : MaskableGraphic
	{
		string value = "", printed = "";
		static readonly List<Text> changed = new List<Text>();
		// A new text is printed at the end of the frame if its object is shown then (not while a scene is being built).
		public string text
		{
			get { return value; }
			set
			{
				string old = this.value;
				this.value = value ?? "";
				if (old != this.value && Engine.deferAwake == 0 && !changed.Contains(this)) changed.Add(this);
			}
		}
		internal static void PrintChanged()
		{
			foreach (var t in changed.ToArray())
			{
				if (t && t.value != t.printed && t.value.Length > 0 && Engine.IsShown(t.gameObject)) Engine.Print(t.name + ": " + t.value);
				t.printed = t.value;
			}
			changed.Clear();
		}
		public int fontSize { get; set; } = 14;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMaxSize { get; set; } = 40;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		// Interactable itself and inside groups that allow interaction.
		public bool IsInteractable()
		{
			if (!interactable) return false;
			for (var t = transform; t != null; t = t.parent)
				foreach (var cg in t.gameObject.GetComponents<CanvasGroup>()) if (cg.enabled && !cg.interactable) return false;
			return true;
		}
		public void Select() { if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject); }
		internal virtual string Describe() { return "[" + Kind + " " + name + Value + "]" + (IsInteractable() ? "" : " (disabled)") + (EventSystem.current && EventSystem.current.currentSelectedGameObject == gameObject ? " (selected)" : ""); }
		internal virtual string Kind { get { return "selectable"; } }
		internal virtual string Value { get { return ""; } }
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		// host: a tap on the button; it does nothing unless the button is shown and interactable. A shown child
		// button stretched over the whole button is drawn on top of it and takes the tap, as Unity's raycast would.
		public bool Click()
		{
			foreach (Transform c in transform)
			{
				var over = c.GetComponent<Button>();
				var rt = c as RectTransform;
				if (over && rt && rt.anchorMin == Vector2.zero && rt.anchorMax == Vector2.one && rt.sizeDelta == Vector2.zero && rt.anchoredPosition == Vector2.zero
					&& Engine.IsShown(c.gameObject) && c.GetComponentsInParent<CanvasGroup>().All(g => !g.enabled || g.blocksRaycasts)) return over.Click();
			}
			if (!isActiveAndEnabled || !IsInteractable() || !Engine.IsShown(gameObject)) return false;
			onClick.Invoke();
			return true;
		}
		internal override string Kind { get { return "button"; } }
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		bool on;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		// host: a tap flips it; it does nothing unless the toggle is shown and interactable.
		public bool Click()
		{
			if (!isActiveAndEnabled || !IsInteractable() || !Engine.IsShown(gameObject)) return false;
			on = !on;
			onValueChanged.Invoke(on);
			return true;
		}
		internal override string Kind { get { return "toggle"; } }
		internal override string Value { get { return on ? " = on" : " = off"; } }
	}

	public class Dropdown : Selectable
	{
		[Serializable] public class DropdownEvent : UnityEvent<int> { }
		[Serializable]
		public class OptionData
		{
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
			public string text { get; set; }
			public Sprite image { get; set; }
		}
		int current;
		public List<OptionData> options { get; set; } = new List<OptionData>();
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
		// Clamped to the options; the event is raised only when the value changes.
		public int value
		{
			get { return current; }
			set
			{
				if (options.Count == 0) return;
				int v = Mathf.Clamp(value, 0, options.Count - 1);
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
		public void AddOptions(List<OptionData> options) { this.options.AddRange(options); }
		public void AddOptions(List<string> options) { foreach (var s in options) this.options.Add(new OptionData(s)); }
		public void ClearOptions() { options.Clear(); current = 0; }
		internal override string Kind { get { return "dropdown"; } }
		internal override string Value { get { return " = " + current + (current < options.Count ? " " + options[current].text : ""); } }
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		float min, max = 1f, current;
		bool whole;
		public float minValue { get { return min; } set { min = value; this.value = current; } }
		public float maxValue { get { return max; } set { max = value; this.value = current; } }
		public bool wholeNumbers { get { return whole; } set { whole = value; this.value = current; } }
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		// Clamped to [minValue, maxValue] (rounded with wholeNumbers); the event is raised only on change.
		public float value
		{
			get { return current; }
			set
			{
				float v = Mathf.Clamp(value, min, max);
				if (whole) v = Mathf.Round(v);
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
		internal override string Kind { get { return "slider"; } }
		internal override string Value { get { return " = " + current.ToString(CultureInfo.InvariantCulture); } }
	}

	public class InputField : Selectable
	{
		public string text { get; set; } = "";
		internal override string Kind { get { return "input"; } }
		internal override string Value { get { return ": " + text; } }
	}

	public class LayoutElement : UIBehaviour { public bool ignoreLayout { get; set; } }
	public abstract class LayoutGroup : UIBehaviour { public TextAnchor childAlignment { get; set; } }
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { public bool childForceExpandWidth { get; set; } = true; }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
