// Stand-in for Unity's 3D physics (Rigidbody, Collider, BoxCollider, SphereCollider, MeshCollider, MeshFilter, PhysicMaterial, RaycastHit, Collision, Physics): plain and flat (no gravity), for running the game's scripts outside Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

	public class PhysicMaterial : Object
	{
		public float dynamicFriction { get; set; } = 0.6f;
		public float staticFriction { get; set; } = 0.6f;
		public float bounciness { get; set; }
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}

	public class Rigidbody : Component
	{
		Vector3 v, w;
		bool kinematic;
		public float mass { get; set; } = 1;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float sleepThreshold { get; set; } = 0.005f;
		public bool useGravity { get; set; } = true;
		public RigidbodyInterpolation interpolation { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public Vector3 velocity { get => v; set => v = value; }
		public Vector3 angularVelocity { get => w; set => w = value; }
		// A kinematic body keeps no velocity of its own.
		public bool isKinematic { get => kinematic; set { kinematic = value; if (value) v = w = Vector3.zero; } }
		public void MoveRotation(Quaternion r) { transform.rotation = r; }
		public void ResetCenterOfMass() { }
		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) { if (!kinematic) v += Change(f, mode); }
		// Pushes away from the point (moved down by upwardsModifier), falling off linearly to zero at the radius.
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0, ForceMode mode = ForceMode.Force)
		{
			float d = (transform.position - explosionPosition).magnitude;
			if (explosionRadius > 0 && d > explosionRadius) return;
			Vector3 dir = (transform.position - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
			AddForce(dir * (explosionForce * (explosionRadius > 0 ? 1 - d / explosionRadius : 1)), mode);
		}
		Vector3 Change(Vector3 f, ForceMode mode)
		{
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) f *= Time.fixedDeltaTime;
			return mode == ForceMode.Force || mode == ForceMode.Impulse ? f / Math.Max(mass, 1e-7f) : f;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		public Bounds bounds { get { var s = Physics.Make(this); return new Bounds(s.p, s.e * 2); } }
		public Vector3 ClosestPoint(Vector3 position) => Physics.Closest(Physics.Make(this), position);
		// Local shape: a box (center, size) unless Radius >= 0 (a sphere).
		internal virtual Vector3 Center => Vector3.zero;
		internal virtual Vector3 Size => Vector3.one;
		internal virtual float Radius => -1;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Vector3 Center => center;
		internal override Vector3 Size => size;
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Vector3 Center => center;
		internal override float Radius => Math.Abs(radius);
	}

	// No meshes here: a mesh collider is the unit box of its transform.
	public class MeshCollider : Collider
	{
		public bool convex { get; set; }
	}

	// The mesh is the unit box of its transform; callers only use it as an area.
	public class MeshFilter : Component { }

	public struct RaycastHit
	{
		internal Collider c;
		public Collider collider => c;
		public Vector3 point { get; set; }
		public float distance { get; set; }
	}

	public class Collision
	{
		internal Collision(Collider other, Vector3 relative) { collider = other; relativeVelocity = relative; }
		public Collider collider { get; }
		public Vector3 relativeVelocity { get; }
		public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
	}

	public class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = ~0;

		#region Queries
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			foreach (var h in RaycastAll(ray, maxDistance, layerMask)) { hitInfo = h; return true; }
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
			=> Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

		// Nearest first. A ray that starts inside a collider does not hit it (as in Unity).
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = new List<RaycastHit>();
			Vector3 o = ray.origin, d = ray.direction.normalized;
			foreach (var s in Query(layerMask))
				if (RayHit(s, o, d, out float t) && t <= maxDistance)
					hits.Add(new RaycastHit { c = s.c, point = o + d * t, distance = t });
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			var l = new List<Collider>();
			foreach (var s in Query(layerMask))
				if ((Closest(s, position) - position).sqrMagnitude <= radius * radius) l.Add(s.c);
			return l.ToArray();
		}


		static List<Shape> Query(int mask)
		{
			var l = new List<Shape>();
			foreach (var c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && (mask & (1 << c.gameObject.layer)) != 0) l.Add(Make(c));
			return l;
		}
		#endregion

		#region Shapes
		// A collider in world space: centre p, rotation q, half size h, radius r (>= 0 for spheres),
		// half axes R/U/F (boxes) and world AABB half extents e.
		internal sealed class Shape { public Collider c; public Rigidbody rb; public bool dyn; public Vector3 p, h, e, R, U, F; public Quaternion q; public float r; }

		internal static Shape Make(Collider c, Shape s = null)
		{
			s ??= new Shape { c = c };
			var t = c.transform; var k = t.lossyScale; var z = c.Size;
			s.p = t.TransformPoint(c.Center); s.q = t.rotation;
			s.r = c.Radius < 0 ? -1 : c.Radius * Math.Max(Math.Abs(k.x), Math.Max(Math.Abs(k.y), Math.Abs(k.z)));
			s.h = s.r >= 0 ? new Vector3(s.r, s.r, s.r) : new Vector3(Math.Abs(z.x * k.x), Math.Abs(z.y * k.y), Math.Abs(z.z * k.z)) * 0.5f;
			if (s.r >= 0) { s.R = new Vector3(s.r, 0, 0); s.U = new Vector3(0, s.r, 0); s.F = new Vector3(0, 0, s.r); }
			else { s.R = s.q * Vector3.right * s.h.x; s.U = s.q * Vector3.up * s.h.y; s.F = s.q * Vector3.forward * s.h.z; }
			s.e = new Vector3(Math.Abs(s.R.x) + Math.Abs(s.U.x) + Math.Abs(s.F.x), Math.Abs(s.R.y) + Math.Abs(s.U.y) + Math.Abs(s.F.y), Math.Abs(s.R.z) + Math.Abs(s.U.z) + Math.Abs(s.F.z));
			return s;
		}

		internal static Vector3 Closest(Shape s, Vector3 x)
		{
			if (s.r >= 0) { var d = x - s.p; return d.magnitude <= s.r ? x : s.p + d.normalized * s.r; }
			var l = Quaternion.Inverse(s.q) * (x - s.p);
			l = new Vector3(Math.Clamp(l.x, -s.h.x, s.h.x), Math.Clamp(l.y, -s.h.y, s.h.y), Math.Clamp(l.z, -s.h.z, s.h.z));
			return s.p + s.q * l;
		}

		static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
		static Vector3 Axis(int i, float sign) => new Vector3(i == 0 ? sign : 0, i == 1 ? sign : 0, i == 2 ? sign : 0);

		static bool RayHit(Shape s, Vector3 o, Vector3 d, out float t)
		{
			t = 0;
			if (s.r >= 0) {
				var m = o - s.p; float b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - s.r * s.r, disc = b * b - c;
				if (c <= 0 || disc < 0) return false;
				t = -b - MathF.Sqrt(disc);
				return t >= 0;
			}
			var inv = Quaternion.Inverse(s.q); Vector3 lo = inv * (o - s.p), ld = inv * d;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				float a = Get(lo, i), v = Get(ld, i), h = Get(s.h, i);
				if (Math.Abs(v) < 1e-9f) { if (Math.Abs(a) > h) return false; continue; }
				float t1 = (-h - a) / v, t2 = (h - a) / v;
				if (t1 > t2) (t1, t2) = (t2, t1);
				if (t1 > tmin) tmin = t1;
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			t = tmin;
			return tmin >= 0;
		}

		// Overlap of two shapes: n points from b to a, depth > 0 when they overlap. The world is flat, so
		// the normal is kept horizontal whenever it can be.
		static float Contact(Shape a, Shape b, out Vector3 n)
		{
			float depth = 0; n = Vector3.right;
			if (a.r >= 0 && b.r >= 0) {
				var d = a.p - b.p; float m = d.magnitude;
				depth = a.r + b.r - m;
				if (m > 1e-6f) n = d / m;
			}
			else if (a.r >= 0 || b.r >= 0) {
				Shape s = a.r >= 0 ? a : b, x = a.r >= 0 ? b : a;
				var d = s.p - Closest(x, s.p); float m = d.magnitude;
				if (m > 1e-6f) { depth = s.r - m; n = d / m; }
				else {
					// centre inside the box: out through the nearest side
					var l = Quaternion.Inverse(x.q) * (s.p - x.p);
					float px = x.h.x - Math.Abs(l.x), pz = x.h.z - Math.Abs(l.z);
					depth = Math.Min(px, pz) + s.r;
					n = x.q * (px < pz ? Axis(0, l.x >= 0 ? 1 : -1) : Axis(2, l.z >= 0 ? 1 : -1));
				}
				if (s != a) n = -n;
			}
			else {
				// boxes: separating axes in the ground plane, once they overlap in height
				if (Math.Min(a.p.y + a.e.y, b.p.y + b.e.y) <= Math.Max(a.p.y - a.e.y, b.p.y - b.e.y)) return -1;
				var d = a.p - b.p; depth = float.MaxValue;
				foreach (var v in new[] { a.R, a.F, a.U, b.R, b.F, b.U, Vector3.right, Vector3.forward }) {
					var k = new Vector3(v.x, 0, v.z); float m = k.magnitude;
					if (m < 1e-6f) continue;
					k /= m;
					float dk = Vector3.Dot(d, k), o = Proj(a, k) + Proj(b, k) - Math.Abs(dk);
					if (o < depth) { depth = o; n = dk >= 0 ? k : -k; }
				}
			}
			if (n.x * n.x + n.z * n.z > 1e-8f) { n.y = 0; n = n.normalized; }
			return depth;
		}

		static float Proj(Shape s, Vector3 k) => Math.Abs(Vector3.Dot(s.R, k)) + Math.Abs(Vector3.Dot(s.U, k)) + Math.Abs(Vector3.Dot(s.F, k));

		static (int, int) Key(Collider a, Collider b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x, y) : (y, x);
		}
		#endregion

		#region Step
		// Contacts and trigger overlaps of the last step: pair -> (collider, collider, relative velocity).
		static readonly Dictionary<(int, int), (Collider, Collider, Vector3)> contacts = new Dictionary<(int, int), (Collider, Collider, Vector3)>(), triggers = new Dictionary<(int, int), (Collider, Collider, Vector3)>();

		// One fixed step: move the bodies, part what overlaps, slow them down, then send the messages.
		internal static void Step(float dt)
		{
			if (dt <= 0) return;
			var shapes = new List<Shape>();
			var parts = new Dictionary<Rigidbody, List<Shape>>();
			var main = new Dictionary<Rigidbody, Shape>();
			foreach (var c in Object.FindObjectsOfType<Collider>()) {
				if (!c.enabled) continue;
				var rb = c.attachedRigidbody;
				var s = Make(c, new Shape { c = c, rb = rb, dyn = rb && !rb.isKinematic });
				shapes.Add(s);
				if (!s.dyn) continue;
				if (!parts.TryGetValue(rb, out var l)) parts[rb] = l = new List<Shape>();
				l.Add(s);
				// the body's own solid collider stands for it on the floor
				if (!c.isTrigger && (!main.TryGetValue(rb, out var o) || (c.gameObject == rb.gameObject && o.c.gameObject != rb.gameObject))) main[rb] = s;
			}
			var bodies = new List<Rigidbody>();
			float worst = 0;
			foreach (var rb in Object.FindObjectsOfType<Rigidbody>()) {
				if (rb.isKinematic) continue;
				bodies.Add(rb);
				if (main.TryGetValue(rb, out var m)) worst = Math.Max(worst, rb.velocity.magnitude * dt / Math.Max(Math.Min(m.h.x, m.h.z), 0.01f));
			}
			// fast bodies move in sub-steps (up to 8) of about a quarter of their width, so they do not pass through walls
			int steps = Math.Clamp((int)Math.Ceiling(worst * 2), 1, 8);
			float h = dt / steps;
			var hitC = new Dictionary<(int, int), (Collider, Collider, Vector3)>();
			var hitT = new Dictionary<(int, int), (Collider, Collider, Vector3)>();
			for (int i = 0; i < steps; i++) {
				foreach (var rb in bodies) Integrate(rb, h);
				foreach (var s in shapes) Make(s.c, s);
				Detect(shapes, parts, hitC, hitT);
				foreach (var rb in bodies) Damp(rb, h, main.TryGetValue(rb, out var m) ? Ground(m, shapes) : -1);
			}
			var live = new HashSet<int>();
			foreach (var s in shapes) live.Add(s.c.GetInstanceID());
			Report(contacts, hitC, live, "OnCollisionEnter", "OnCollisionExit", true);
			Report(triggers, hitT, live, "OnTriggerEnter", "OnTriggerExit", false);
		}

		static void Integrate(Rigidbody rb, float h)
		{
			var t = rb.transform;
			if (rb.velocity.sqrMagnitude > 0) t.position += rb.velocity * h;
			var w = rb.angularVelocity; float m = w.magnitude;
			if (m > 0) t.rotation = Quaternion.AngleAxis(m * h * 57.29578f, w / m) * t.rotation;
		}

		// Drag; on the floor also friction (mu * 9.81 m/s^2, horizontal). No gravity: y speed just dies out.
		static void Damp(Rigidbody rb, float h, float mu)
		{
			var v = rb.velocity * Math.Max(0f, 1 - rb.drag * h);
			if (mu >= 0) {
				float s = MathF.Sqrt(v.x * v.x + v.z * v.z), k = s > 0 ? Math.Max(0f, s - mu * 9.81f * h) / s : 0;
				v.x *= k; v.z *= k;
				if (v.y < 0) v.y = 0;
			}
			v.y = v.y > 0 ? Math.Max(0f, v.y - 9.81f * h) : Math.Min(0f, v.y + 9.81f * h);
			rb.velocity = v;
			rb.angularVelocity = rb.angularVelocity * Math.Max(0f, 1 - rb.angularDrag * h);
		}

		// The friction of a body whose centre is over a static solid collider close below it, else -1.
		static float Ground(Shape m, List<Shape> shapes)
		{
			foreach (var s in shapes) {
				if (s.dyn || s.c.isTrigger || (object)s.rb == m.rb) continue;
				var cp = Closest(s, m.p); float dx = cp.x - m.p.x, dz = cp.z - m.p.z, dy = m.p.y - cp.y;
				if (dx * dx + dz * dz < 1e-6f && dy > -1e-4f && dy <= m.e.y * 1.1f + 0.01f)
					return m.c.sharedMaterial ? m.c.sharedMaterial.dynamicFriction : 0.6f;
			}
			return -1;
		}

		static bool Floorish(Shape s) => (object)s.rb == null && s.e.y * 4 < Math.Min(s.e.x, s.e.z);

		static void Detect(List<Shape> l, Dictionary<Rigidbody, List<Shape>> parts, Dictionary<(int, int), (Collider, Collider, Vector3)> hitC, Dictionary<(int, int), (Collider, Collider, Vector3)> hitT)
		{
			for (int i = 0; i < l.Count; i++)
				for (int j = i + 1; j < l.Count; j++) {
					Shape a = l[i], b = l[j];
					if ((object)a.rb == b.rb) continue; // same body, or neither has one
					bool trig = a.c.isTrigger || b.c.isTrigger;
					if (!trig && !a.dyn && !b.dyn) continue;
					if (Math.Abs(a.p.x - b.p.x) > a.e.x + b.e.x + Skin || Math.Abs(a.p.y - b.p.y) > a.e.y + b.e.y + Skin || Math.Abs(a.p.z - b.p.z) > a.e.z + b.e.z + Skin) continue;
					var key = Key(a.c, b.c);
					float depth = Contact(a, b, out Vector3 n);
					Vector3 va = a.rb ? a.rb.velocity : Vector3.zero, vb = b.rb ? b.rb.velocity : Vector3.zero;
					if (trig) { if (depth > 0) hitT.TryAdd(key, (a.c, b.c, va - vb)); continue; }
					if (depth <= -Skin) continue; // touching still counts as a contact
					if (a.dyn != b.dyn) {
						// a body resting on a static collider below it: no bounce, no message
						Shape d = a.dyn ? a : b, s = a.dyn ? b : a;
						if (d.p.y >= s.p.y + s.e.y - 1e-3f || (Floorish(s) && d.p.y >= s.p.y)) continue;
					}
					hitC.TryAdd(key, (a.c, b.c, va - vb));
					float ia = a.dyn ? 1 / Math.Max(a.rb.mass, 1e-7f) : 0, ib = b.dyn ? 1 / Math.Max(b.rb.mass, 1e-7f) : 0, sum = ia + ib;
					if (depth > 0) { Shift(parts, a, n * (depth * ia / sum)); Shift(parts, b, n * (-depth * ib / sum)); }
					float vn = Vector3.Dot(va - vb, n);
					if (vn >= 0) continue;
					float e = (Bounce(a.c) + Bounce(b.c)) / 2, k = -(1 + e) * vn / sum;
					if (a.dyn) a.rb.velocity = va + n * (k * ia);
					if (b.dyn) b.rb.velocity = vb - n * (k * ib);
				}
		}

		const float Skin = 1e-3f;

		static float Bounce(Collider c) => c.sharedMaterial ? c.sharedMaterial.bounciness : 0;

		static void Shift(Dictionary<Rigidbody, List<Shape>> parts, Shape s, Vector3 d)
		{
			if (!s.dyn || d.sqrMagnitude == 0) return;
			s.rb.transform.position += d;
			foreach (var p in parts[s.rb]) p.p += d;
		}

		// New pairs get the enter message, pairs that came apart the exit one; a pair whose collider was
		// disabled, deactivated or destroyed is dropped without a message (as in Unity).
		static void Report(Dictionary<(int, int), (Collider, Collider, Vector3)> old, Dictionary<(int, int), (Collider, Collider, Vector3)> now, HashSet<int> live, string enter, string exit, bool collision)
		{
			var added = new List<(Collider, Collider, Vector3)>();
			var gone = new List<(Collider, Collider, Vector3)>();
			foreach (var kv in now) if (!old.ContainsKey(kv.Key)) added.Add(kv.Value);
			foreach (var kv in old) if (!now.ContainsKey(kv.Key) && live.Contains(kv.Key.Item1) && live.Contains(kv.Key.Item2)) gone.Add(kv.Value);
			old.Clear();
			foreach (var kv in now) old[kv.Key] = kv.Value;
			foreach (var (a, b, v) in added) { Tell(a, b, enter, collision ? new Collision(b, v) : b); Tell(b, a, enter, collision ? new Collision(a, -v) : a); }
			foreach (var (a, b, v) in gone) { Tell(a, b, exit, collision ? new Collision(b, v) : b); Tell(b, a, exit, collision ? new Collision(a, -v) : a); }
		}

		// To the collider's object and, if it is another one, to its body's object.
		static void Tell(Collider self, Collider other, string message, object arg)
		{
			if (!self || !other) return;
			var go = self.gameObject;
			Engine.Send(go, message, arg);
			var rb = self.attachedRigidbody;
			if (rb && rb.gameObject != go) Engine.Send(rb.gameObject, message, arg);
		}
		#endregion
	}
}
