// Stand-in for the Lean touch-input asset (LeanTouch, LeanFinger): plain, for running the game's scripts outside
// Unity. The host puts fingers down, moves and lifts them; LeanTouch's Update turns that into fingers and events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Lean
{
	public class LeanFinger
	{
		public int Index;
		public float Age;
		// Touching the screen now / last frame; a short touch that ends is a tap.
		public bool Set, LastSet, Tap, HeldDown;
		public Vector2 ScreenPosition, LastScreenPosition;
		public Vector2 ScreenDelta { get { return ScreenPosition - LastScreenPosition; } }
		public Vector2 ScaledDelta { get { return ScreenDelta; } }
	}

	public class LeanTouch : MonoBehaviour
	{
		public static float TapThreshold = 0.2f;
		public static float HeldThreshold = 0.5f;

		// The fingers touching the screen now.
		public static List<LeanFinger> Fingers = new List<LeanFinger>();

		public static Action<LeanFinger> OnFingerDown, OnFingerUp, OnFingerHeldDown;
		public static Action<Vector2> OnDrag;
		public static Action<float> OnPinch;

		// The single finger's movement this frame (zero unless exactly one finger is down).
		public static Vector2 ScaledSoloDragDelta { get { return Fingers.Count == 1 ? Fingers[0].ScaledDelta : Vector2.zero; } }

		class Raw { public Vector2 position; public bool up; }
		static readonly SortedDictionary<int, Raw> raw = new SortedDictionary<int, Raw>();
		static LeanTouch instance;

		// host: the raw touches; the next Update reports them.
		public static void HostDown(int id, Vector2 pos) { raw[id] = new Raw { position = pos }; }
		public static void HostMove(int id, Vector2 pos) { if (raw.TryGetValue(id, out var r)) r.position = pos; }
		public static void HostUp(int id) { if (raw.TryGetValue(id, out var r)) r.up = true; }
		// host: no fingers, no pending touches and no listeners, as at a new start (tests).
		public static void HostClear() { raw.Clear(); Fingers.Clear(); OnFingerDown = OnFingerUp = OnFingerHeldDown = null; OnDrag = null; OnPinch = null; }

		void Update()
		{
			// One LeanTouch does the work.
			if (instance && instance != this) return;
			instance = this;
			float dt = Time.unscaledDeltaTime;
			var down = new List<LeanFinger>();
			var up = new List<LeanFinger>();
			foreach (var pair in raw.ToList())
			{
				var f = Fingers.FirstOrDefault(x => x.Index == pair.Key);
				if (f == null)
				{
					f = new LeanFinger { Index = pair.Key, Set = true, ScreenPosition = pair.Value.position, LastScreenPosition = pair.Value.position };
					Fingers.Add(f);
					down.Add(f);
				}
				else
				{
					f.LastSet = true;
					f.LastScreenPosition = f.ScreenPosition;
					f.ScreenPosition = pair.Value.position;
					f.Age += dt;
				}
				if (pair.Value.up) { up.Add(f); raw.Remove(pair.Key); }
			}

			// Gestures over the fingers touching this frame.
			var fingers = Fingers.ToList();
			if (fingers.Count > 0)
			{
				Vector2 delta = Vector2.zero;
				foreach (var f in fingers) delta += f.ScreenDelta;
				delta /= fingers.Count;
				if (delta != Vector2.zero && OnDrag != null) OnDrag(delta);
			}
			if (fingers.Count >= 2)
			{
				float now = Spread(fingers, false), last = Spread(fingers, true);
				float ratio = last > 0 && now > 0 ? now / last : 1f;
				if (ratio != 1f && OnPinch != null) OnPinch(ratio);
			}

			foreach (var f in down) if (OnFingerDown != null) OnFingerDown(f);
			foreach (var f in fingers)
				if (!f.HeldDown && f.Age >= HeldThreshold)
				{
					f.HeldDown = true;
					if (OnFingerHeldDown != null) OnFingerHeldDown(f);
				}
			foreach (var f in up)
			{
				f.Set = false;
				f.Tap = f.Age < TapThreshold;
				Fingers.Remove(f);
				if (OnFingerUp != null) OnFingerUp(f);
			}
		}

		// Average distance of the fingers from their centre, now or last frame.
		static float Spread(List<LeanFinger> fingers, bool last)
		{
			Vector2 centre = Vector2.zero;
			foreach (var f in fingers) centre += last ? f.LastScreenPosition : f.ScreenPosition;
			centre /= fingers.Count;
			float sum = 0;
			foreach (var f in fingers) sum += Vector2.Distance(centre, last ? f.LastScreenPosition : f.ScreenPosition);
			return sum / fingers.Count;
		}
	}
}
