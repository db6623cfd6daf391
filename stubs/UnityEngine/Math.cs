// Stand-in for Unity's maths value types (Vector2, Vector3, Quaternion, Color, Mathf, Random, AnimationCurve, Bounds, LayerMask, Ray): plain, for running the game's scripts outside Unity.
using System;
using System.Globalization;

namespace UnityEngine;

/// <summary>
/// Value types compute in single precision through MathF; vectors, quaternions and colours compare
/// with == by a small tolerance but with Equals exactly, field by field.
/// </summary>
public struct Vector2 {
	public float x, y;
	public Vector2(float x, float y) { this.x = x; this.y = y; }
	public static Vector2 zero => new Vector2(0, 0);
	public static Vector2 one => new Vector2(1, 1);
	public float sqrMagnitude => x * x + y * y;
	public float magnitude => MathF.Sqrt(sqrMagnitude);
	public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
	public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
	public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
	public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
	public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
	public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
	public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
	public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
	public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
	public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
	public override bool Equals(object o) => o is Vector2 v && x == v.x && y == v.y;
	public override int GetHashCode() => HashCode.Combine(x, y);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
}

public struct Vector3 {
	public float x, y, z;
	public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	public static Vector3 zero => new Vector3(0, 0, 0);
	public static Vector3 one => new Vector3(1, 1, 1);
	public static Vector3 up => new Vector3(0, 1, 0);
	public static Vector3 down => new Vector3(0, -1, 0);
	public static Vector3 right => new Vector3(1, 0, 0);
	public static Vector3 forward => new Vector3(0, 0, 1);
	public float sqrMagnitude => x * x + y * y + z * z;
	public float magnitude => MathF.Sqrt(sqrMagnitude);
	public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
	public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
	public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
	public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
	public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	// unsigned, in degrees
	public static float Angle(Vector3 from, Vector3 to) {
		float den = MathF.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
		return den < 1e-15f ? 0 : MathF.Acos(Mathf.Clamp(Dot(from, to) / den, -1, 1)) * Mathf.Rad2Deg;
	}
	public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
	public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
	public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
	public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
	public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
	public override int GetHashCode() => HashCode.Combine(x, y, z);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Quaternion {
	public float x, y, z, w;
	public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	public static Quaternion identity => new Quaternion(0, 0, 0, 1);
	public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
	static Quaternion Norm(Quaternion q) {
		float m = MathF.Sqrt(Dot(q, q));
		return m < Mathf.Epsilon ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
	}
	public static Quaternion AngleAxis(float angle, Vector3 axis) {
		if (axis.sqrMagnitude < 1e-12f) return identity;
		axis = axis.normalized; float h = angle * Mathf.Deg2Rad * 0.5f, s = MathF.Sin(h);
		return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(h));
	}
	// degrees; applied Z, then X, then Y
	public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
	public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
	public Vector3 eulerAngles {
		get {
			float sx = Mathf.Clamp(2 * (w * x - y * z), -1, 1), ex, ey, ez;
			ex = MathF.Asin(sx);
			if (MathF.Abs(sx) > 0.99999f) { ey = MathF.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z)); ez = 0; }
			else { ey = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y)); ez = MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z)); }
			return new Vector3(Deg360(ex), Deg360(ey), Deg360(ez));
		}
	}
	static float Deg360(float rad) { float d = rad * Mathf.Rad2Deg % 360; if (d < 0) d += 360; return d >= 360 ? 0 : d; }
	public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
		Vector3 a = from.normalized, b = to.normalized; float d = Vector3.Dot(a, b);
		if (d >= 1 - 1e-6f) return identity;
		if (d <= -1 + 1e-6f) {
			Vector3 ax = Vector3.Cross(Vector3.right, a);
			if (ax.sqrMagnitude < 1e-6f) ax = Vector3.Cross(Vector3.up, a);
			return AngleAxis(180, ax);
		}
		Vector3 c = Vector3.Cross(a, b);
		return Norm(new Quaternion(c.x, c.y, c.z, 1 + d));
	}
	public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
	public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
		Vector3 f = forward.normalized;
		// A zero forward gives identity silently here, where Unity also logs that the look
		// rotation viewing vector is zero.
		if (f == Vector3.zero) return identity;
		Vector3 r = Vector3.Cross(upwards, f).normalized;
		if (r == Vector3.zero) return FromToRotation(Vector3.forward, f);
		Vector3 u = Vector3.Cross(f, r);
		// columns r, u, f -> quaternion
		float m00 = r.x, m10 = r.y, m20 = r.z, m01 = u.x, m11 = u.y, m21 = u.z, m02 = f.x, m12 = f.y, m22 = f.z, t = m00 + m11 + m22, s;
		if (t > 0) { s = MathF.Sqrt(t + 1) * 2; return Norm(new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, s / 4)); }
		if (m00 > m11 && m00 > m22) { s = MathF.Sqrt(1 + m00 - m11 - m22) * 2; return Norm(new Quaternion(s / 4, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s)); }
		if (m11 > m22) { s = MathF.Sqrt(1 + m11 - m00 - m22) * 2; return Norm(new Quaternion((m01 + m10) / s, s / 4, (m12 + m21) / s, (m02 - m20) / s)); }
		s = MathF.Sqrt(1 + m22 - m00 - m11) * 2; return Norm(new Quaternion((m02 + m20) / s, (m12 + m21) / s, s / 4, (m10 - m01) / s));
	}
	public static Quaternion Inverse(Quaternion q) { float n = Dot(q, q); return n < Mathf.Epsilon ? identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n); }
	public static float Angle(Quaternion a, Quaternion b) { float d = MathF.Min(MathF.Abs(Dot(a, b)), 1); return d > 1 - 1e-6f ? 0 : MathF.Acos(d) * 2 * Mathf.Rad2Deg; }
	public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));
	static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t) {
		float d = Dot(a, b);
		if (d < 0) { d = -d; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
		float ka = 1 - t, kb = t;
		if (d < 0.9995f) { float th = MathF.Acos(d), sn = MathF.Sin(th); ka = MathF.Sin((1 - t) * th) / sn; kb = MathF.Sin(t * th) / sn; }
		return Norm(new Quaternion(ka * a.x + kb * b.x, ka * a.y + kb * b.y, ka * a.z + kb * b.z, ka * a.w + kb * b.w));
	}
	public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
		a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
		a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
		a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
		a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
	// rotates the point
	public static Vector3 operator *(Quaternion q, Vector3 v) {
		Vector3 u = new Vector3(q.x, q.y, q.z), t = 2 * Vector3.Cross(u, v);
		return v + q.w * t + Vector3.Cross(u, t);
	}
	public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 1 - 1e-6f;
	public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
	public override bool Equals(object o) => o is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w;
	public override int GetHashCode() => HashCode.Combine(x, y, z, w);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3}, {3:F3})", x, y, z, w);
}

public struct Color {
	public float r, g, b, a;
	public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	public Color(float r, float g, float b) : this(r, g, b, 1) { }
	public static Color white => new Color(1, 1, 1);
	public static Color black => new Color(0, 0, 0);
	public static Color red => new Color(1, 0, 0);
	public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
	public static Color magenta => new Color(1, 0, 1);
	public static Color gray => new Color(0.5f, 0.5f, 0.5f);
	public static Color Lerp(Color x, Color y, float t) { t = Mathf.Clamp01(t); return x + (y - x) * t; }
	public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
	public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
	public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
	public static Color operator *(Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
	public static Color operator *(float d, Color x) => x * d;
	// approximate, as 4-vectors
	public static bool operator ==(Color x, Color y) { Color d = x - y; return d.r * d.r + d.g * d.g + d.b * d.b + d.a * d.a < 1e-10f; }
	public static bool operator !=(Color x, Color y) => !(x == y);
	public override bool Equals(object o) => o is Color c && r == c.r && g == c.g && b == c.b && a == c.a;
	public override int GetHashCode() => HashCode.Combine(r, g, b, a);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
}

public struct Mathf {
	public const float PI = MathF.PI, Infinity = float.PositiveInfinity;
	public const float Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
	public static readonly float Epsilon = float.Epsilon;
	public static float Abs(float f) => MathF.Abs(f);
	public static int Abs(int v) => Math.Abs(v);
	public static float Sign(float f) => f >= 0 ? 1 : -1;
	public static float Sqrt(float f) => MathF.Sqrt(f);
	public static float Log(float f) => MathF.Log(f);
	public static float Log(float f, float p) => (float)Math.Log(f, p);
	public static float Sin(float f) => MathF.Sin(f);
	public static float Cos(float f) => MathF.Cos(f);
	public static float Tan(float f) => MathF.Tan(f);
	public static float Atan2(float y, float x) => MathF.Atan2(y, x);
	public static float Round(float f) => MathF.Round(f);
	public static int FloorToInt(float f) => (int)MathF.Floor(f);
	public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
	// half to even
	public static int RoundToInt(float f) => (int)MathF.Round(f);
	public static float Min(float a, float b) => a < b ? a : b;
	public static int Min(int a, int b) => a < b ? a : b;
	public static float Min(params float[] v) { if (v.Length == 0) return 0; float m = v[0]; foreach (float f in v) if (f < m) m = f; return m; }
	public static int Min(params int[] v) { if (v.Length == 0) return 0; int m = v[0]; foreach (int f in v) if (f < m) m = f; return m; }
	public static float Max(float a, float b) => a > b ? a : b;
	public static int Max(int a, int b) => a > b ? a : b;
	public static float Max(params float[] v) { if (v.Length == 0) return 0; float m = v[0]; foreach (float f in v) if (f > m) m = f; return m; }
	public static int Max(params int[] v) { if (v.Length == 0) return 0; int m = v[0]; foreach (int f in v) if (f > m) m = f; return m; }
	public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
	public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
	public static float Clamp01(float v) => Clamp(v, 0, 1);
	public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
	public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
	public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0;
	public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0, length);
	public static float PingPong(float t, float length) { t = Repeat(t, length * 2); return length - MathF.Abs(t - length); }
	public static float SmoothStep(float from, float to, float t) { t = Clamp01(t); t = -2 * t * t * t + 3 * t * t; return to * t + from * (1 - t); }
}

public static class Random {
	static System.Random rng = new System.Random();
	/// <summary>
	/// Seeds System.Random, so a given seed yields a different sequence from the one Unity's own
	/// generator gives for that seed.
	/// </summary>
	public static void InitState(int seed) { rng = new System.Random(seed); }
	// 0..1, both included
	public static float value => (float)(rng.Next(0x1000001) / (double)0x1000000);
	public static float Range(float min, float max) => min + (max - min) * value;
	// max excluded
	public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min > max ? min - rng.Next(min - max) : min;
}

[Serializable]
public struct Keyframe {
	public float time { get; set; }
	public float value { get; set; }
	public float inTangent { get; set; }
	public float outTangent { get; set; }
	public Keyframe(float time, float value) : this(time, value, 0, 0) { }
	public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
}

[Serializable]
public class AnimationCurve {
	Keyframe[] k;
	public AnimationCurve() : this(new Keyframe[0]) { }
	public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
	public Keyframe[] keys {
		get => (Keyframe[])k.Clone();
		set { k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Array.Sort(k, (p, q) => p.time.CompareTo(q.time)); }
	}
	// cubic Hermite between keys from their tangents; clamped outside the keys
	public float Evaluate(float time) {
		if (k.Length == 0) return 0;
		if (time <= k[0].time) return k[0].value;
		if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
		int i = 1; while (k[i].time < time) i++;
		Keyframe a = k[i - 1], b = k[i];
		float dt = b.time - a.time;
		if (dt <= 0) return b.value;
		if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
		float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
		return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
	}
}

public struct Bounds {
	Vector3 c, e;
	public Bounds(Vector3 center, Vector3 size) { c = center; e = size * 0.5f; }
	public Vector3 center => c;
	public Vector3 size => e * 2;
	public Vector3 extents => e;
	public override string ToString() => "Center: " + c + ", Extents: " + e;
}

public struct LayerMask {
	/// <summary>
	/// Layer names come from this fixed table, not from a project's tag and layer settings as in
	/// Unity.
	/// </summary>
	static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Coin", "CoinSelect" };
	// -1 for an unknown name
	public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
	public static int GetMask(params string[] layerNames) {
		int mask = 0;
		foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
		return mask;
	}
}

public struct Ray {
	Vector3 o, d;
	public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
	public Vector3 origin { get => o; }
	public Vector3 direction { get => d; }
	public override string ToString() => "Origin: " + o + ", Dir: " + d;
}
