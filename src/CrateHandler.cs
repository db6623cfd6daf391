/*
 * Drives a breakable crate. ShowBroken and Break move its intact face, broken face and debris
 * between the Default and TransparentFX layers, and AutoShowLid adds or removes the lid renderer
 * from CameraManager's ignore list. Break also sets a flag that a coroutine, started in
 * Initialize, polls every frame. When it sees the flag, the coroutine plays a sound, turns each
 * collider under the steady pieces into a light rigidbody and blasts it outward. It then eases
 * Time.timeScale down, holds it, and restores it to 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class CrateHandler : Singleton<CrateHandler> {
	[SerializeField] GameObject frontFace;
	[SerializeField] GameObject frontFaceBroken;
	[SerializeField] GameObject piecesSteady, piecesScarce, lid;
	[SerializeField] Transform explosionPos;
	[SerializeField] float explosionForce = 5;

	/// <summary>
	/// Set by Break and cleared by the coroutine before it acts, so one call triggers one
	/// explosion.
	/// </summary>
	bool SLO_MO_EXPLO = false;

	protected override void Initialize() {
		StartCoroutine(SloMoExplo());
		piecesSteady.SetActive(false);
		CameraManager.AddToIgnore(frontFace.GetComponent<Renderer>(), true);
	}

	public static void AutoShowLid(bool on) {
		if (!instance) return;
		if (on) CameraManager.AddToIgnore(instance.lid.GetComponent<Renderer>(), false);
		else CameraManager.RemoveFromIgnore(instance.lid.GetComponent<Renderer>());
	}

	public static void ShowBroken(bool broken) {
		if (!instance) return;
		if (broken) {
			instance.piecesSteady.SetActive(false);
			instance.frontFaceBroken.SetLayer(LayerMask.NameToLayer("Default"));
			instance.frontFaceBroken.GetComponent<Collider>().enabled = true;
			instance.piecesScarce.SetLayer(LayerMask.NameToLayer("Default"));
			instance.piecesSteady.SetLayer(LayerMask.NameToLayer("TransparentFX"));
			instance.frontFace.SetLayer(LayerMask.NameToLayer("TransparentFX"));
		} else {
			instance.frontFaceBroken.SetLayer(LayerMask.NameToLayer("TransparentFX"));
			instance.frontFaceBroken.GetComponent<Collider>().enabled = false;
			instance.piecesScarce.SetLayer(LayerMask.NameToLayer("TransparentFX"));
			instance.piecesSteady.SetLayer(LayerMask.NameToLayer("TransparentFX"));
			instance.frontFace.SetLayer(LayerMask.NameToLayer("Default"));
		}
	}

	public static void Break() {
		if (!instance) return;
		instance.piecesSteady.SetActive(true);
		instance.frontFaceBroken.SetLayer(LayerMask.NameToLayer("Default"));
		instance.piecesScarce.SetLayer(LayerMask.NameToLayer("TransparentFX"));
		instance.piecesSteady.SetLayer(LayerMask.NameToLayer("Default"));
		instance.frontFace.SetLayer(LayerMask.NameToLayer("TransparentFX"));
		instance.SLO_MO_EXPLO = true;
	}

	IEnumerator SloMoExplo() {
		while (true) {
			while (!SLO_MO_EXPLO) yield return new WaitForEndOfFrame();
			SLO_MO_EXPLO = false;
			// WaitForSeconds counts scaled time, so this delay and the hold below stretch whenever
			// timeScale is under 1.
			yield return new WaitForSeconds(0.1f);
			AudioManager.PlayClipAtPoint(AudioManager.AudioClips.CrateBreak, instance.piecesSteady.transform.position, 1);
			foreach (Collider c in instance.piecesSteady.GetComponentsInChildren<Collider>()) {
				Rigidbody r = c.gameObject.AddComponentIfNotExists<Rigidbody>();
				r.mass = 0.05f;
				r.drag = 5;
				r.angularDrag = 5;
				r.useGravity = true;
				r.isKinematic = false;
				r.interpolation = RigidbodyInterpolation.None;
				r.collisionDetectionMode = CollisionDetectionMode.Discrete;
				r.ResetCenterOfMass();
				r.sleepThreshold = 0.25f;
				// Uses a radius of 1 and an upwards modifier of 0.5 as an impulse on the 0.05
				// mass, so each piece gets a sudden kick.
				r.AddExplosionForce(instance.explosionForce, instance.explosionPos.position, 1, 0.5f, ForceMode.Impulse);
			}
			float t = 0;
			// timeScale drops by about the same deltaTime that t gains, so it ends near 0.75.
			// Because deltaTime is scaled, the ramp runs slightly longer in real time.
			while (t < 0.25f) {
				Time.timeScale -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
				t += Time.deltaTime;
			}
			// With timeScale near 0.75, this five-second hold lasts about 6.7 real seconds.
			yield return new WaitForSeconds(5);
			t = 0;
			while (t < 0.25f) {
				Time.timeScale += Time.deltaTime;
				yield return new WaitForEndOfFrame();
				t += Time.deltaTime;
			}
			// Snaps to exactly 1 because the ramp up only approximates what the ramp down removed.
			Time.timeScale = 1;
		}
	}
}
