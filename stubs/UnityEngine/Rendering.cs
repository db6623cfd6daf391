// Stand-in for Unity's rendering types (Renderer, Material, Texture, Sprite, Camera, Canvas, CanvasGroup,
// ParticleSystem, Animator): plain, for running the game's scripts outside Unity. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material shared;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get { return shared; } set { shared = value; } }
		// The first access makes a copy of the shared material that only this renderer uses.
		public Material material
		{
			get
			{
				if (shared == null || !ReferenceEquals(shared.owner, this))
				{
					var copy = new Material(shared);
					copy.name = (shared == null ? "Default-Material" : shared.name) + " (Instance)";
					copy.owner = this;
					shared = copy;
				}
				return shared;
			}
		}
		// World-space box of the transform: position ± lossyScale / 2.
		public Bounds bounds
		{
			get { var s = transform.lossyScale; return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))); }
		}
	}

	public class MeshRenderer : Renderer { }

	public class Material : Object
	{
		// Colours, textures and keywords; copied on the first write after a copy (Instantiate clones the fields).
		Dictionary<string, object> props = new Dictionary<string, object>();
		Material propsOwner;
		internal Renderer owner;

		// host: a blank material (Unity makes one from a shader)
		public Material() { propsOwner = this; }
		public Material(Material source) : this()
		{
			if (source == null) return;
			name = source.name;
			props = new Dictionary<string, object>(source.props);
		}

		Dictionary<string, object> Writable()
		{
			if (!ReferenceEquals(propsOwner, this)) { props = new Dictionary<string, object>(props); propsOwner = this; owner = null; }
			return props;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Color GetColor(string name) { return props.TryGetValue(name, out var v) && v is Color c ? c : name == "_Color" ? Color.white : Color.black; }
		public void SetColor(string name, Color value) { Writable()[name] = value; }
		public Texture GetTexture(string name) { return props.TryGetValue(name, out var v) ? v as Texture : null; }
		public void SetTexture(string name, Texture value) { Writable()[name] = value; }
		public void EnableKeyword(string keyword) { Writable()["keyword:" + keyword] = true; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public sealed class Sprite : Object
	{
		// host: a sprite showing the whole texture (Unity makes one with Sprite.Create)
		public Sprite(Texture2D texture) { this.texture = texture ?? new Texture2D(1, 1); }
		public Texture2D texture { get; }
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (var c in FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		float TanHalf { get { return Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f); } }

		// Perspective projection from the camera's pose; z is the depth in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var d = position - transform.position;
			var t = transform;
			float x = Vector3.Dot(d, t.right), y = Vector3.Dot(d, t.up), z = Vector3.Dot(d, t.forward);
			float h = z * TanHalf;
			if (h == 0) return new Vector3(0.5f, 0.5f, z);
			return new Vector3(0.5f + 0.5f * x / (h * aspect), 0.5f + 0.5f * y / h, z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}
		// Direction through a viewport point, at unit depth.
		Vector3 ViewportDirection(float vx, float vy)
		{
			var t = transform;
			return t.right * ((vx * 2 - 1) * TanHalf * aspect) + t.up * ((vy * 2 - 1) * TanHalf) + t.forward;
		}
		public Ray ViewportPointToRay(Vector3 position)
		{
			var dir = ViewportDirection(position.x, position.y);
			return new Ray(transform.position + dir * nearClipPlane, dir);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0)); }
	}

	public sealed class Canvas : Behaviour { }

	public sealed class CanvasGroup : Behaviour
	{
		float a = 1f;
		// Showing or hiding a group is printed when it shows or hides its object (Engine.IsShown: not while a group
		// above it is hidden, nor while a scene is being built).
		public float alpha
		{
			get { return a; }
			set
			{
				bool was = Engine.deferAwake == 0 && Engine.IsShown(gameObject);
				a = Mathf.Clamp01(value);
				if (Engine.deferAwake == 0 && was != Engine.IsShown(gameObject))
					Engine.Print((a > 0 ? "+ " : "- ") + name);
			}
		}
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class ParticleSystem : Component
	{
		float end = float.NegativeInfinity;
		// host: how long one play lasts, in scaled seconds
		public float duration = 1f;
		public bool isPlaying { get { return Time.time < end && gameObject.activeInHierarchy; } }
		public void Play() { end = Time.time + duration; }
	}

	// Records the parameters; it animates nothing.
	public sealed class Animator : Behaviour
	{
		internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public void SetTrigger(string name) { parameters[name] = true; }
		public void ResetTrigger(string name) { parameters[name] = false; }
	}
}
