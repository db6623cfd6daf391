using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// The game's helpers. Tweens and timers run on one hidden object of their own that outlives scene loads.
public static class The_Helper {

	#region UI
	// Shows or hides a group at once; its object stays active.
	public static void Toggle(this CanvasGroup cG, bool on){
		if (!cG) return;
		cG.alpha = on ? 1 : 0;
		cG.interactable = on;
		cG.blocksRaycasts = on;
	}

	public static bool IsActive(this CanvasGroup cG){
		return cG && cG.alpha > 0;
	}

	// Eases the fill toward value01 of maxFill and returns the fill shown now, as 0..1.
	public static float Lerp_Fill(Image image, float value01, float lerpFactor, float maxFill){
		if (!image || maxFill <= 0) return 0;
		float target = Mathf.Clamp01(value01) * maxFill;
		image.fillAmount = Mathf.Lerp(image.fillAmount, target, lerpFactor);
		if (Mathf.Abs(image.fillAmount - target) > 0.001f) return image.fillAmount / maxFill;
		image.fillAmount = target;
		return Mathf.Clamp01(value01);
	}

	public static Vector2 GetPositionAsScreenPercentile(this RectTransform rectTransform){
		Vector3 position = rectTransform.position;
		return new Vector2(position.x / Screen.width, position.y / Screen.height);
	}

	public static void Debug_OnGUI_AddMessage(string message, float duration, bool log){
		Debug.Log(message);
	}
	#endregion

	#region Tweens and timers
	sealed class Runner : MonoBehaviour {}

	// What a running tween leaves behind (a pulse's rest scale); a newer tween on the same key replaces it.
	sealed class Tween { public Vector3 rest; }

	static Runner runner;
	static readonly Dictionary<Object, Tween> scaleTweens = new Dictionary<Object, Tween>();
	static readonly Dictionary<Object, Tween> volumeTweens = new Dictionary<Object, Tween>();
	static readonly Dictionary<Object, Tween> turnTweens = new Dictionary<Object, Tween>();

	static void Run(IEnumerator routine){
		Ready();
		runner.StartCoroutine(routine);
	}

	// Made before a tween is registered: a new runner forgets the tweens of the one that is gone.
	static void Ready(){
		if (runner) return;
		GameObject go = new GameObject("The_Helper");
		Object.DontDestroyOnLoad(go);
		runner = go.AddComponent<Runner>();
		scaleTweens.Clear();
		volumeTweens.Clear();
		turnTweens.Clear();
	}

	static Tween Begin(Dictionary<Object, Tween> running, Object key, Vector3 rest){
		Ready();
		Tween tween = new Tween { rest = rest };
		running[key] = tween;
		return tween;
	}

	static bool IsCurrent(Dictionary<Object, Tween> running, Object key, Tween tween){
		Tween current;
		return running.TryGetValue(key, out current) && current == tween;
	}

	// Applies progress 0..1 each frame (apply returns false once the target is gone). A replaced tween stops
	// without calling back; a finished one calls onDone(true), a lost target onDone(false) if reportLoss.
	static IEnumerator Tweening(Dictionary<Object, Tween> running, Object key, Tween tween, float duration, Func<float, bool> apply, Action<bool> onDone, bool reportLoss){
		float t = 0;
		bool alive;
		while ((alive = apply(duration > 0 ? Mathf.Clamp01(t / duration) : 1)) && t < duration){
			yield return null;
			if (!IsCurrent(running, key, tween)) yield break;
			t += Time.deltaTime;
		}
		if (IsCurrent(running, key, tween)) running.Remove(key);
		if (onDone != null && (alive || reportLoss)) onDone(alive);
	}

	// pingPong: go to targetScale and come back to the scale it rests at.
	public static void InterpolateScale<T>(T target, Vector3 targetScale, float duration, bool pingPong = false, Action<bool> onDone = null) where T : Component {
		if (!target) return;
		Transform t = target.transform;
		Vector3 from = t.localScale;
		Tween old;
		Vector3 home = scaleTweens.TryGetValue(t, out old) ? old.rest : from;
		Tween tween = Begin(scaleTweens, t, pingPong ? home : targetScale);
		Run(Tweening(scaleTweens, t, tween, duration, p => {
			if (!t) return false;
			t.localScale = !pingPong ? Vector3.Lerp(from, targetScale, p) : p < 0.5f ? Vector3.Lerp(from, targetScale, p * 2) : Vector3.Lerp(targetScale, home, p * 2 - 1);
			return true;
		}, onDone, false));
	}

	// Fades the volume; onDone fires when done (at once for duration 0), or with false if the source is gone.
	public static void InterpolateVolume(AudioSource aS, float targetVolume, float duration, bool pingPong = false, Action<bool> onDone = null){
		if (!aS){
			if (onDone != null) onDone(false);
			return;
		}
		float from = aS.volume;
		Tween tween = Begin(volumeTweens, aS, Vector3.zero);
		Run(Tweening(volumeTweens, aS, tween, duration, p => {
			if (!aS) return false;
			aS.volume = Mathf.Lerp(from, targetVolume, pingPong ? 1 - Mathf.Abs(p * 2 - 1) : p);
			return true;
		}, onDone, true));
	}

	public static Color InterpolateColor(Color a, Color b, float t){
		return Color.Lerp(a, b, t);
	}

	// Calls back with true after each of the given number of waits (scaled time).
	public static void StartTimer(float seconds, Action<bool> callback, int times = 1){
		Run(Timer(seconds, callback, times));
	}

	static IEnumerator Timer(float seconds, Action<bool> callback, int times){
		for (int i = 0; i < times; i++){
			yield return new WaitForSeconds(seconds);
			if (callback != null) callback(true);
		}
	}

	// Turns t toward the position over the next frames; a larger turnSpeed turns faster.
	public static void SmoothLookAt(Transform t, Vector3 targetPosition, Vector3 up, float turnSpeed = 5){
		if (!t) return;
		Run(Turning(t, Begin(turnTweens, t, Vector3.zero), targetPosition, up, turnSpeed));
	}

	static IEnumerator Turning(Transform t, Tween tween, Vector3 targetPosition, Vector3 up, float turnSpeed){
		while (t && IsCurrent(turnTweens, t, tween)){
			Vector3 direction = targetPosition - t.position;
			if (direction.sqrMagnitude < 1e-8f) break;
			Quaternion goal = Quaternion.LookRotation(direction, up);
			t.rotation = Quaternion.Slerp(t.rotation, goal, turnSpeed * Time.deltaTime);
			if (Quaternion.Angle(t.rotation, goal) < 0.5f){
				t.rotation = goal;
				break;
			}
			yield return null;
		}
		if (IsCurrent(turnTweens, t, tween)) turnTweens.Remove(t);
	}

	// Reports on a later frame whether the platform can reach the internet.
	public static void CheckInternetConnection(Action<bool> onResult){
		Run(Reachability(onResult));
	}

	static IEnumerator Reachability(Action<bool> onResult){
		yield return null;
		if (onResult != null) onResult(Application.internetReachability != NetworkReachability.NotReachable);
	}
	#endregion

	#region Components and objects
	public static T[] GetComponentsInScene<T>(bool includeInactive = false) where T : Component {
		if (!includeInactive) return Object.FindObjectsOfType<T>();
		// Inactive ones are found under the scenes' active root objects.
		return Object.FindObjectsOfType<Transform>().Where(t => !t.parent).SelectMany(t => t.GetComponentsInChildren<T>(true)).ToArray();
	}

	public static T GetComponentInScene<T>(bool includeInactive = false) where T : Component {
		return GetComponentsInScene<T>(includeInactive).FirstOrDefault();
	}

	// Null for NetworkInstanceId.Invalid (no winner, or a disconnection) and for ids not spawned here.
	public static T GetComponentByNetID<T>(NetworkInstanceId id) where T : Component {
		if (id == NetworkInstanceId.Invalid) return null;
		GameObject go = NetworkServer.FindLocalObject(id);
		return go ? go.GetComponent<T>() : null;
	}

	public static T AddComponentIfNotExists<T>(GameObject go) where T : Component {
		T component = go.GetComponent<T>();
		return component ? component : go.AddComponent<T>();
	}

	public static T TryGetComponent<T>(GameObject go) where T : Component {
		return go ? go.GetComponent<T>() : null;
	}

	public static T GetComponentInChildren_ExcludeSelf<T>(this Component component, bool includeInactive) where T : Component {
		return component.GetComponentsInChildren<T>(includeInactive).FirstOrDefault(c => c.gameObject != component.gameObject);
	}

	public static TComponent[] GetComponentsInChildren_ExcludeSelf<TComponent, TSelf>(TSelf self, bool includeInactive) where TComponent : Component where TSelf : Component {
		return self.GetComponentsInChildren<TComponent>(includeInactive).Where(c => c.gameObject != self.gameObject).ToArray();
	}

	// Destroys every child (at the end of the frame, as Destroy does); the parent stays.
	public static void Genocide<T>(T parent) where T : Component {
		if (!parent) return;
		foreach (Transform child in parent.transform) Object.Destroy(child.gameObject);
	}

	// The object and all its children.
	public static void SetLayer(this GameObject go, int layer){
		if (!go) return;
		go.layer = layer;
		foreach (Transform child in go.transform) child.gameObject.SetLayer(layer);
	}

	public static GameObject PrefabInstantiateAsChild(this GameObject parent, GameObject prefab){
		return Object.Instantiate(prefab, parent.transform);
	}

	// Null when there is no such resource.
	public static T ResourceLoad<T>(string name) where T : Object {
		return Resources.Load<T>(name);
	}

	public static T ResourceInstantiate<T>(string name) where T : Object {
		T asset = Resources.Load<T>(name);
		return asset ? Object.Instantiate(asset) : null;
	}

	// Shows the effect's object, plays it and hides the object again once it has finished.
	public static void Toggle_On_Play_Toggle_Off(ParticleSystem particleSystem){
		if (!particleSystem) return;
		particleSystem.gameObject.SetActive(true);
		particleSystem.Play();
		Run(PlayOnce(particleSystem));
	}

	static IEnumerator PlayOnce(ParticleSystem particleSystem){
		do yield return null; while (particleSystem && particleSystem.isPlaying);
		if (particleSystem) particleSystem.gameObject.SetActive(false);
	}

	public static List<T> ToList<T>(this T[] array){
		return array == null ? new List<T>() : new List<T>(array);
	}

	// Makes destination a copy of source.
	public static void CopyTo<T>(this List<T> source, List<T> destination){
		destination.Clear();
		destination.AddRange(source);
	}
	#endregion

	#region Physics
	// Primitive colliders are convex; a mesh collider only when marked so.
	public static bool IsConvex(Collider collider){
		MeshCollider meshCollider = collider as MeshCollider;
		return collider && (!meshCollider || meshCollider.convex);
	}

	public static void SetConvex(Collider collider, bool convex){
		MeshCollider meshCollider = collider as MeshCollider;
		if (meshCollider) meshCollider.convex = convex;
	}

	// The nearest hit under a screen point; an empty hit (IsNull) when nothing is there.
	public static RaycastHit ScreenRaycast(this Vector3 screenPosition){
		RaycastHit hit = new RaycastHit();
		Camera cam = Camera.main;
		if (cam) Physics.Raycast(cam.ScreenPointToRay(screenPosition), out hit);
		return hit;
	}

	public static RaycastHit[] ScreenRaycastAll(this Vector3 screenPosition){
		Camera cam = Camera.main;
		return cam ? Physics.RaycastAll(cam.ScreenPointToRay(screenPosition)) : new RaycastHit[0];
	}

	public static bool IsNull(this RaycastHit hit){
		return hit.collider == null;
	}

	public static List<Collider> GetAllColliders(this RaycastHit[] hits, bool includeTriggers){
		return hits.Select(h => h.collider).Where(c => c && (includeTriggers || !c.isTrigger)).ToList();
	}

	public static List<Collider> FilterByTag(this IEnumerable<Collider> colliders, KeepOrRemove mode, string tag){
		return colliders.FilterByTags(mode, tag);
	}

	public static List<Collider> FilterByTags(this IEnumerable<Collider> colliders, KeepOrRemove mode, params string[] tags){
		return colliders.Where(c => c && tags.Any(c.CompareTag) == (mode == KeepOrRemove.Keep)).ToList();
	}

	public static Collider[] GetAllObjectsNear(this Vector3 center, float radius, int layerMask, Collider ignore){
		return Physics.OverlapSphere(center, radius, layerMask).Where(c => c != ignore).ToArray();
	}

	// A random point of the area (its unit box, in the area's own axes) where the probe overlaps
	// nothing on layerMask but the floor, the area and itself. After 100 tries the last point is taken.
	public static Vector3 GetValidPositionInsideConvex(this MeshFilter area, Collider probe, int layerMask, string floorTag){
		Transform t = area.transform;
		Vector3 extents = probe ? probe.bounds.extents : Vector3.zero;
		float radius = Mathf.Max(extents.x, extents.z);
		Vector3 point = t.position;
		for (int i = 0; i < 100; i++){
			point = t.TransformPoint(new Vector3(Random.Range(-0.5f, 0.5f), 0, Random.Range(-0.5f, 0.5f))) + Vector3.up * extents.y;
			if (!Physics.OverlapSphere(point, radius, layerMask).Any(c => !(probe && c.transform.IsChildOf(probe.transform)) && c.gameObject != area.gameObject && !c.CompareTag(floorTag)))
				break;
		}
		return point;
	}

	// The velocity in the body's own axes (z is the forward speed).
	public static Vector3 GetRelativeLinearVelocity(Rigidbody rigidbody){
		return rigidbody ? rigidbody.transform.InverseTransformDirection(rigidbody.velocity) : Vector3.zero;
	}
	#endregion

	#region Maths
	public static bool isNaN(Vector3 v){
		return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
	}

	public static Vector3 XZ(this Vector3 v){
		return new Vector3(v.x, 0, v.z);
	}

	// Degrees from one direction to the other around axis; positive when "to" is to the right seen from above.
	public static float AngleSigned(Vector3 from, Vector3 to, Vector3 axis){
		return Mathf.Atan2(Vector3.Dot(axis.normalized, Vector3.Cross(from, to)), Vector3.Dot(from, to)) * Mathf.Rad2Deg;
	}

	public static Vector2 DivideBy(this Vector3 v, Vector2 divisor){
		return new Vector2(v.x / divisor.x, v.y / divisor.y);
	}

	public static void SetLossyScale(Transform t, Vector3 lossyScale){
		Vector3 parentScale = t.parent ? t.parent.lossyScale : Vector3.one;
		t.localScale = new Vector3(lossyScale.x / parentScale.x, lossyScale.y / parentScale.y, lossyScale.z / parentScale.z);
	}

	// Maps inMin..inMax to outMin..outMax, clamped.
	public static float Retargeted(float value, float inMin, float inMax, float outMin, float outMax){
		return Mathf.Lerp(outMin, outMax, Mathf.InverseLerp(inMin, inMax, value));
	}

	public static float RetargetedFrom_01(float value01, float min, float max, bool clamp){
		return clamp ? Mathf.Lerp(min, max, value01) : Mathf.LerpUnclamped(min, max, value01);
	}

	// Never negative: -1 wraps to n - 1.
	public static int NegMod(int a, int n){
		return n == 0 ? 0 : (a % n + n) % n;
	}
	#endregion

	#region Random and enums
	// default(T) for an empty list.
	public static T GetRandom<T>(this IList<T> list){
		return list == null || list.Count == 0 ? default(T) : list[Random.Range(0, list.Count)];
	}

	public static float RandomGaussianValue(float mean, float stdDev){
		float u = Mathf.Max(Random.value, 1e-7f);
		return mean + stdDev * Mathf.Sqrt(-2 * Mathf.Log(u)) * Mathf.Cos(2 * Mathf.PI * Random.value);
	}

	public static T EnumGetRandom<T>(){
		return EnumGetValues<T>().GetRandom();
	}

	public static T[] EnumGetValues<T>(){
		return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
	}

	public static T ToEnum<T>(string name){
		return (T)Enum.Parse(typeof(T), name, true);
	}
	#endregion

	#region Strings and colours
	// "RRGGBBAA" (or "RRGGBB", alpha 1), with or without '#'.
	public static Color ToColor(this string hex){
		hex = hex.TrimStart('#');
		Func<int, float> channel = i => i + 2 <= hex.Length ? Convert.ToInt32(hex.Substring(i, 2), 16) / 255f : 1;
		return new Color(channel(0), channel(2), channel(4), channel(6));
	}

	// Rich text: <color=#RRGGBBAA>text</color>.
	public static string AddColor(this string text, Color color){
		Func<float, string> hex = v => Mathf.RoundToInt(Mathf.Clamp01(v) * 255).ToString("X2");
		return "<color=#" + hex(color.r) + hex(color.g) + hex(color.b) + hex(color.a) + ">" + text + "</color>";
	}

	// Sets the colour's brightness (its largest channel) to the value, keeping hue, saturation and alpha.
	public static Color AdjustBrightness(Color color, float brightness){
		float max = Mathf.Max(color.r, color.g, color.b);
		if (max <= 0) return new Color(brightness, brightness, brightness, color.a);
		return new Color(color.r * brightness / max, color.g * brightness / max, color.b * brightness / max, color.a);
	}

	public static void SetEmissionColor(this Material material, Color color, float intensity){
		if (!material) return;
		material.SetColor("_EmissionColor", color * intensity);
		material.EnableKeyword("_EMISSION");
	}

	public static string AddSpacesBeforeCapitals(string s){
		return s.AddSubstringBeforeCapitals(" ");
	}

	// "VersionFull" + "." gives "Version.Full"; capitals in a row stay together ("NOK").
	public static string AddSubstringBeforeCapitals(this string s, string insert){
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < s.Length; i++){
			if (i > 0 && char.IsUpper(s[i]) && !char.IsUpper(s[i - 1])) sb.Append(insert);
			sb.Append(s[i]);
		}
		return sb.ToString();
	}

	public static string RemoveSpaces(this string s){
		return s.Replace(" ", string.Empty);
	}

	public static bool ContainsInvariant(this string s, string value){
		return s != null && value != null && s.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0;
	}

	public static bool ContainsInvariant(this IEnumerable<string> list, string value){
		return list != null && list.Any(s => string.Equals(s, value, StringComparison.InvariantCultureIgnoreCase));
	}

	public static string ToReadableString<T>(this IEnumerable<T> list){
		return list == null ? string.Empty : string.Join(", ", list);
	}

	static readonly int[] romanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
	static readonly string[] romanDigits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

	// 0 is "N" (nulla), so 0..8 give distinct numerals.
	public static string ToRoman(int n){
		if (n <= 0) return "N";
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < romanValues.Length; i++)
			for (; n >= romanValues[i]; n -= romanValues[i]) sb.Append(romanDigits[i]);
		return sb.ToString();
	}

	// Seconds to read a text: a second to notice it and about 200 words a minute (rich-text tags ignored).
	public static float GetAverageReadingTime(string text){
		if (string.IsNullOrEmpty(text)) return 1;
		int words = Regex.Replace(text, "<[^>]*>", " ").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
		return 1 + words * 0.3f;
	}
	#endregion

	#region XML and saves
	public static string XmlSerializeToString<T>(T data){
		using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture)){
			new XmlSerializer(typeof(T)).Serialize(writer, data);
			return writer.ToString();
		}
	}

	public static T XmlDeserializeFromString<T>(this string xml){
		if (string.IsNullOrEmpty(xml)) return default(T);
		using (StringReader reader = new StringReader(xml))
			return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
	}

	// Kept as XML in PlayerPrefs under the type's name (e.g. "SaveInfo").
	public static void Save<T>(T data){
		PlayerPrefs.SetString(typeof(T).Name, XmlSerializeToString(data));
		PlayerPrefs.Save();
	}

	// The saved value, or defaultValue when there is none or it cannot be read.
	public static T Load<T>(T defaultValue){
		string xml = PlayerPrefs.GetString(typeof(T).Name, string.Empty);
		if (xml.Length == 0) return defaultValue;
		try {
			T data = xml.XmlDeserializeFromString<T>();
			return data != null ? data : defaultValue;
		}
		catch (Exception e){
			Debug.LogWarning("The saved " + typeof(T).Name + " could not be read: " + e.Message);
			return defaultValue;
		}
	}
	#endregion

	#region Platform
	// The store the app was installed from, read from the installer's package name.
	public static AndroidMarketPlace Android_getMarketPlace(){
		switch (Application.installerName){
			case "com.android.vending": return AndroidMarketPlace.GooglePlay;
			case "com.amazon.venezia": return AndroidMarketPlace.AmazonAppStore;
			case "com.sec.android.app.samsungapps": return AndroidMarketPlace.SamsungStore;
			default: return AndroidMarketPlace.NOK;
		}
	}

	public static void OpenAppRateURL(){
		switch (Android_getMarketPlace()){
			case AndroidMarketPlace.GooglePlay: Application.OpenURL("https://play.google.com/store/apps"); break;
			case AndroidMarketPlace.AmazonAppStore: Application.OpenURL("https://www.amazon.com/appstore"); break;
			case AndroidMarketPlace.SamsungStore: Application.OpenURL("https://galaxystore.samsung.com/"); break;
			default: Application.OpenURL("https://example.com/rate"); break;
		}
	}

	public static void GoToFacebook(){ Application.OpenURL("https://www.facebook.com/"); }

	public static void GoToTwitter(){ Application.OpenURL("https://twitter.com/"); }

	public static void GoToGooglePlus(){ Application.OpenURL("https://plus.google.com/"); }

	public static void GoToGalvaRixProductions(){ Application.OpenURL("https://example.org/studio"); }

	// Logged, then handed to the device.
	public static void Vibrate(int milliseconds){
		Debug.Log("Vibrate " + milliseconds + " ms");
		LandeTro.VibrationManager.Vibrate(milliseconds);
	}

	static readonly float[] samples = new float[256];

	// Loudness of one output channel: the RMS of its last samples, times 100.
	public static float GetCurrentVolume(Direction_1D channel){
		AudioListener.GetOutputData(samples, (int)channel);
		float sum = 0;
		foreach (float s in samples) sum += s * s;
		return Mathf.Sqrt(sum / samples.Length) * 100;
	}
	#endregion

	#region Logging
	public static void Log<T>(T context, string message, LogType type = LogType.Log){
		Object o = context as Object;
		string line = "[" + (o ? o.name : typeof(T).Name) + "] " + message;
		if (type == LogType.Log) Debug.Log(line);
		else if (type == LogType.Warning) Debug.LogWarning(line);
		else Debug.LogError(line);
	}
	#endregion
}

// Extension forms of the helpers that are also called by their plain names (OutroUIManager's "using static").
public static class The_HelperExtensions {

	// The extension form pulses by default (the points text); the plain form stays at the target.
	public static void InterpolateScale<T>(this T target, Vector3 targetScale, float duration, bool pingPong = true, Action<bool> onDone = null) where T : Component {
		The_Helper.InterpolateScale(target, targetScale, duration, pingPong, onDone);
	}

	public static void InterpolateVolume(this AudioSource aS, float targetVolume, float duration, bool pingPong = false, Action<bool> onDone = null){
		The_Helper.InterpolateVolume(aS, targetVolume, duration, pingPong, onDone);
	}

	public static T AddComponentIfNotExists<T>(this GameObject go) where T : Component {
		return The_Helper.AddComponentIfNotExists<T>(go);
	}

	public static void Log<T>(this T context, string message, LogType type = LogType.Log) where T : Object {
		The_Helper.Log(context, message, type);
	}
}

namespace The_Helpers {

	public static class ListExtensions {

		// Destroys the items' objects (at the end of the frame), then empties the list.
		public static void ClearAndDestroy<T>(this List<T> list) where T : Component {
			foreach (T item in list) if (item) Object.Destroy(item.gameObject);
			list.Clear();
		}
	}
}
