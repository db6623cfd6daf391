/*
 * Drives a camera rig that follows a target: this object's transform eases to a point behind the
 * target, and the child camera is placed along per-mode animation curves evaluated at a 0–1 value
 * that pinch and vertical-drag input move with momentum. Two trigger colliders, stretched each
 * frame between the rig and the target, move blocking renderers onto the TransparentFX layer. Two
 * dictionaries keep the original layers so the renderers can be put back. Reset only raises a
 * flag; ResetHandler restores every stored layer and pauses the triggers. The static methods act
 * through the singleton instance and do nothing when none exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lean;

public class CameraManager : Singleton<CameraManager>
{
	/// <summary>
	/// When true, GetInput leaves current where it is, though currentSpeed still decays.
	/// </summary>
	public static bool isLocked;
	public int checkForBlockingObjectsFrequency = 5;
	public Transform target;
	public Rigidbody rB;
	public float posResponsiveness = 1;
	public float rotResponsiveness = 1;
	public bool followRotX = false;
	public bool followRotY = true;
	public bool followRotZ = false;
	public CameraMode cameraMode;
	public float speedLogBase = 5;
	public float speedResponsiveness = 0.1f;
	public float FoV_ThirdPerson = 60;
	public float FoV_Overview = 75f;
	public float scaleThirdPerson = 1;
	public float scaleOverview = 1;

	/// <summary>
	/// Indexed by (int)cameraMode, so it needs one entry per CameraMode name.
	/// </summary>
	public CameraCurves[] curves = new CameraCurves[System.Enum.GetNames(typeof(CameraMode)).Length];

	[SerializeField]
	Collider losColliderIn;

	[SerializeField]
	Collider losColliderOut;

	Transform handler;
	Camera cam;
	/// <summary>
	/// Renderers that entered the in-trigger themselves, mapped to the layer they had before being
	/// hidden.
	/// </summary>
	DictionaryOfRendererAndInt renderersExplicitlyTurnedOff = new DictionaryOfRendererAndInt();
	/// <summary>
	/// Renderers hidden because an explicitly hidden ancestor was, mapped to their original layer.
	/// </summary>
	DictionaryOfRendererAndInt renderersImplicitlyTurnedOff = new DictionaryOfRendererAndInt();
	float currentSpeed = 0;
	/// <summary>
	/// Position along the curves, clamped to 0..1 in GetInput.
	/// </summary>
	float current = 0;
	/// <summary>
	/// Amount per second by which currentSpeed decays toward zero.
	/// </summary>
	float gravity = 1;
	float sensitivity = 0.45f;
	TriggerCheck losCheckIn;
	TriggerCheck losCheckOut;
	/// <summary>
	/// Renderers that TryGetValidRenderer never returns, so they are never hidden.
	/// </summary>
	List<Renderer> cantTouchThis;
	public static bool active = true;
	/// <summary>
	/// ThirdPerson uses its own multiplier; any other mode uses the overview one.
	/// </summary>
	float scale
	{
		get
		{
			switch(cameraMode)
			{
			case CameraMode.ThirdPerson:
				return scaleThirdPerson;
			default:
			case CameraMode.Overview:
				return scaleOverview;
			}
		}
	}

	static bool RESET_TRIGGER;
	int ignoreLayer;
	float inputSpeed;

	/// <summary>
	/// The flag raised at the end makes the first ResetHandler pass enable both triggers after its
	/// pause.
	/// </summary>
	protected override void Initialize()
	{
		ignoreLayer = LayerMask.NameToLayer("TransparentFX");
		cam = GetComponentInChildren<Camera>();
		handler = transform;
		isLocked = false;
		cantTouchThis = new List<Renderer>();

		InitializeLosCollider(losColliderIn);
		InitializeLosCollider(losColliderOut);

		losCheckIn = The_Helper.AddComponentIfNotExists<TriggerCheck>(losColliderIn.gameObject);
		losCheckIn.TC_OnTriggerEnter += TriggerCheck_OnTriggerEnter;
		losCheckOut = The_Helper.AddComponentIfNotExists<TriggerCheck>(losColliderOut.gameObject);
		losCheckOut.TC_OnTriggerExit += TriggerCheck_OnTriggerExit;

		LeanTouch.OnPinch += LT_OnPinch;
		LeanTouch.OnDrag += LT_OnDrag;

		StartCoroutine(ResetHandler());
		RESET_TRIGGER = true;
	}

	protected override void DeInitialize()
	{
		LeanTouch.OnPinch -= LT_OnPinch;
		LeanTouch.OnDrag -= LT_OnDrag;
	}

	/// <summary>
	/// Maps the pinch ratio to a signed rate that is symmetric for zooming in and out: 1.25 gives
	/// 0.25 and 0.8 gives -1/0.8+1 = -0.25. At deltaTime 0.02 and sensitivity 0.45 this becomes
	/// 5.625, which GetInput scales by sensitivity again.
	/// </summary>
	void LT_OnPinch(float pinchScale)
	{
		float s = pinchScale;
		if(s < 1)
		{
			s = -1 / pinchScale;
		}
		s -= Mathf.Sign(s);
		s /= Time.deltaTime;
		inputSpeed = s * sensitivity;
	}

	/// <summary>
	/// Only clearly vertical drags count, where |y| exceeds 1.5·|x|; the amount is normalised by
	/// screen width and frame time.
	/// </summary>
	void LT_OnDrag(Vector2 dragAmount)
	{
		Vector2 drag = dragAmount * sensitivity / (Time.deltaTime * Screen.width);
		if(Mathf.Abs(drag.y) > 1.5f * Mathf.Abs(drag.x) )
		{
			inputSpeed = drag.y;
		}
	}

	/// <summary>
	/// A convex trigger with a kinematic Rigidbody can raise trigger events while being moved by
	/// its transform.
	/// </summary>
	void InitializeLosCollider(Collider c)
	{
		if(!c){return;}

		The_Helper.SetConvex(c, true);
		c.isTrigger = true;
		The_Helper.AddComponentIfNotExists<Rigidbody>(c.gameObject).isKinematic = true;
	}

	/// <summary>
	/// Duplicates are skipped; with includeChildren, each child renderer is added on its own
	/// without recursing further.
	/// </summary>
	public static void AddToIgnore(Renderer r, bool includeChildren)
	{
		if(!instance){return;}

		if(instance.cantTouchThis.Contains(r))
		{
			return;
		}

		instance.cantTouchThis.Add(r);

		if(includeChildren)
		{
			foreach(var child in The_Helper.GetComponentsInChildren_ExcludeSelf<Renderer, Renderer>(r, true))
			{
				AddToIgnore(child, false);
			}
		}
	}

	/// <summary>
	/// Removes only this renderer; children added with it stay ignored.
	/// </summary>
	public static void RemoveFromIgnore(Renderer r)
	{
		if(!instance){return;}

		if(!instance.cantTouchThis.Contains(r))
		{
			return;
		}
		
		instance.cantTouchThis.Remove(r);
	}

	/// <summary>
	/// _target must not be null; a target without a Rigidbody makes UpdateHandlerPos ignore speed.
	/// </summary>
	public static void SetTarget(Transform _target)
	{
		if(!instance){return;}

		instance.rB = _target.GetComponent<Rigidbody>();
		instance.target = _target;
		Reset();
	}

	/// <summary>
	/// Polls the flag at each end of frame. On a reset it disables both triggers, restores and
	/// clears every stored layer, then waits about 0.3 s before enabling the triggers again, so
	/// renderers are collected afresh only after the pause.
	/// </summary>
	IEnumerator ResetHandler()
	{
		while(true)
		{
			while(!RESET_TRIGGER)
			{
				yield return new WaitForEndOfFrame();
			}
			RESET_TRIGGER = false;

			// With no instance the loop simply goes back to waiting for the next reset.
			if(!instance){continue;}

			if(instance.losColliderIn)
			{
				instance.losColliderIn.enabled = false;
			}
			if(instance.losColliderOut)
			{
				instance.losColliderOut.enabled = false;
			}

			foreach(var kVP in instance.renderersExplicitlyTurnedOff)
			{
				kVP.Key.gameObject.layer = kVP.Value;
			}
			instance.renderersExplicitlyTurnedOff.Clear();

			foreach(var kVP in instance.renderersImplicitlyTurnedOff)
			{
				kVP.Key.gameObject.layer = kVP.Value;
			}
			instance.renderersImplicitlyTurnedOff.Clear();

			float t = 0;
			while(t < 0.3f)
			{
				yield return new WaitForEndOfFrame();
				t += Time.deltaTime;
			}

			if(instance && instance.losColliderIn)
			{
				instance.losColliderIn.enabled = true;
			}
			if(instance && instance.losColliderOut)
			{
				instance.losColliderOut.enabled = true;
			}

			yield return new WaitForEndOfFrame();
		}
	}

	internal static void Reset()
	{
		RESET_TRIGGER = true;
	}

	internal static void SetCurrent(float current)
	{
		if(!instance){return;}

		instance.current = current;
	}

	/// <summary>
	/// The camera starts halfway along the new mode's curves unless told otherwise; only the two
	/// listed modes change the field of view.
	/// </summary>
	public static void SetMode(CameraMode mode, float current = 0.5f)
	{
		if(!instance){return;}

		instance.cameraMode = mode;
		SetCurrent(current);
		Reset();

		if(!instance.cam){return;}

		switch(mode)
		{
		case CameraMode.ThirdPerson:
			instance.cam.fieldOfView = instance.FoV_ThirdPerson;
			break;
		case CameraMode.Overview:
			instance.cam.fieldOfView = instance.FoV_Overview;
			break;
		}
	}

	/// <summary>
	/// Starting the coroutine by name lets a new call stop an unfinished blend for the same mode.
	/// Its first step runs at once and sets the scale to Lerp(old, new, 0), so the value returned
	/// is the scale from before this call.
	/// </summary>
	public static float SetScale(CameraMode mode, float newScale)
	{
		if(!instance){return 0;}

		instance.StopCoroutine("SetScale" + mode.ToString());
		instance.StartCoroutine("SetScale" + mode.ToString(), newScale);

		switch(mode)
		{
		case CameraMode.Overview:
			return instance.scaleOverview;
		default:
		case CameraMode.ThirdPerson:
			return instance.scaleThirdPerson;
		}
	}

	/// <summary>
	/// t advances by 2·deltaTime, so the blend takes about half a second; the final assignment
	/// lands exactly on newScale.
	/// </summary>
	IEnumerator SetScaleOverview(float newScale)
	{
		float initVal = scaleOverview;
		float t = 0;
		while(t < 1)
		{
			scaleOverview = Mathf.Lerp(initVal, newScale, t);
			yield return new WaitForEndOfFrame();
			t += 2 * Time.deltaTime;
		}
		scaleOverview = newScale;
	}

	IEnumerator SetScaleThirdPerson(float newScale)
	{
		float initVal = scaleThirdPerson;
		float t = 0;
		while(t < 1)
		{
			scaleThirdPerson = Mathf.Lerp(initVal, newScale, t);
			yield return new WaitForEndOfFrame();
			t += 2 * Time.deltaTime;
		}
		scaleThirdPerson = newScale;
	}

	/// <summary>
	/// Raised by the out-trigger. If a hidden ancestor is still explicit, the renderer moves to the
	/// implicit set with its saved layer, to be restored with that ancestor. Otherwise its layer
	/// and those of implicitly hidden descendants are restored. GetComponentsInParent includes the
	/// renderer itself, hence the p != r test.
	/// </summary>
	void TriggerCheck_OnTriggerExit(Collider other)
	{
		Renderer r = TryGetValidRenderer(other);

		if(!r){return;}

		if(renderersExplicitlyTurnedOff.ContainsKey(r))
		{
			bool parentIsWaitingForUs = false;
			foreach(var p in r.GetComponentsInParent<Renderer>())
			{
				if(p != r && renderersExplicitlyTurnedOff.ContainsKey(p))
				{
					parentIsWaitingForUs = true;
					break;
				}
			}
			if(parentIsWaitingForUs)
			{
				if(!renderersImplicitlyTurnedOff.ContainsKey(r))
				{
					renderersImplicitlyTurnedOff.Add(r, renderersExplicitlyTurnedOff[r]);
				}
				renderersExplicitlyTurnedOff.Remove(r);
				return;
			}
			
			r.gameObject.layer = renderersExplicitlyTurnedOff[r];
			renderersExplicitlyTurnedOff.Remove(r);
			foreach(var child in r.GetComponentsInChildren<Renderer>())
			{
				if(child == r)
				{
					continue;
				}

				if (renderersImplicitlyTurnedOff.ContainsKey(child))
				{
					child.gameObject.layer = renderersImplicitlyTurnedOff[child];
					renderersImplicitlyTurnedOff.Remove(child);
				}
			}
		}
	}

	/// <summary>
	/// Returns null for floors, coins, triggers, ignored renderers and the target's own renderers,
	/// and for everything unless the target is tagged Coin.
	/// </summary>
	Renderer TryGetValidRenderer(Collider other)
	{
		if(target == null || other == null)
		{
			return null;
		}

		if(other.tag == "Floor" || other.tag == "Coin"){return null;}
		if(other.isTrigger){return null;}

		if(target.tag != "Coin"){return null;}

		var r = other.GetComponent<Renderer>();
		if(!r)
		{
			return null;
		}
		
		if(cantTouchThis.Contains(r))
		{
			return null;
		}

		foreach(var p in target.GetComponentsInChildren<Renderer>())
		{
			if(r == p)
			{
				return null;
			}
		}

		return r;
	}

	/// <summary>
	/// Raised by the in-trigger. An implicitly hidden renderer turns explicit with the layer saved
	/// earlier, not its current ignore layer. Descendants not yet stored are hidden as implicit.
	/// </summary>
	void TriggerCheck_OnTriggerEnter(Collider other)
	{
		Renderer r = TryGetValidRenderer(other);

		if(!r){return;}

		if(!renderersExplicitlyTurnedOff.ContainsKey(r))
		{
			if(renderersImplicitlyTurnedOff.ContainsKey(r))
			{
				renderersExplicitlyTurnedOff.Add(r, renderersImplicitlyTurnedOff[r]);
				renderersImplicitlyTurnedOff.Remove(r);
			}
			else
			{
				renderersExplicitlyTurnedOff.Add(r, r.gameObject.layer);
			}
			r.gameObject.layer = ignoreLayer;

			foreach(var child in r.GetComponentsInChildren<Renderer>())
			{
				if(child == r)
				{
					continue;
				}

				if(renderersImplicitlyTurnedOff.ContainsKey(child) || renderersExplicitlyTurnedOff.ContainsKey(child))
				{
					continue;
				}
				
				renderersImplicitlyTurnedOff.Add(child, child.gameObject.layer);
				child.gameObject.layer = ignoreLayer;
			}
		}
	}

	/// <summary>
	/// Input updates current first, then the camera follows the curves, then the rig follows the
	/// target, then the sight-line triggers are refitted.
	/// </summary>
	void Update()
	{
		GetInput();
		UpdateCameraPos(current);
		UpdateHandlerPos();
		UpdateTriggerCheckers();
	}

	/// <summary>
	/// Speed decays by gravity per second and snaps to zero below 0.02; at gravity 1, a speed of
	/// 0.5 dies in about half a second. The clamp runs before integration, so current can leave
	/// 0..1 for one frame. Positive speed lowers current.
	/// </summary>
	void GetInput()
	{
		if(active)
		{
			currentSpeed += inputSpeed * sensitivity;
		}

		if(Mathf.Abs(currentSpeed) < 0.02f)
		{
			currentSpeed = 0;
		}
		else
		{
			currentSpeed -= Mathf.Sign(currentSpeed) * gravity * Time.deltaTime;
		}
		inputSpeed = 0;

		if(current < 0)
		{
			current = 0;
			currentSpeed = 0;
		}
		else if(current > 1)
		{
			current = 1;
			currentSpeed = 0;
		}

		if(!isLocked)
		{
			current -= currentSpeed * Time.deltaTime;
		}
	}

	/// <summary>
	/// The rig sits 2·log_base(v·resp + 1) behind the target, where v is forward speed. With base 5
	/// and resp 0.1, v = 40 gives log5(5) = 1, so 2 units; at rest Epsilon keeps the argument
	/// positive. If a fast reverse makes the argument non-positive, the NaN check keeps the last
	/// position.
	/// </summary>
	void UpdateHandlerPos()
	{
		if(!target || !handler){return;}

		float speedMultiplier = 0;
		if(rB)
		{
			speedMultiplier = The_Helper.GetRelativeLinearVelocity(rB).z;
		}
		Vector3 newPos = Vector3.Lerp(handler.transform.position, target.position - target.forward * (Mathf.Log((speedMultiplier * speedResponsiveness) + 1 + Mathf.Epsilon, speedLogBase) * 2), Mathf.Clamp01(Time.deltaTime * posResponsiveness));
		
		if(!The_Helper.isNaN(newPos))
		{
			handler.transform.position = newPos;
		}
		// Euler axes that are not followed are zeroed, so only the chosen axes track the target.
		Vector3 newRot = target.eulerAngles;
		if(!followRotX)
		{
			newRot.x = 0;
		}
		if(!followRotY)
		{
			newRot.y = 0;
		}
		if(!followRotZ)
		{
			newRot.z = 0;
		}
		handler.transform.rotation = Quaternion.Slerp(handler.transform.rotation, Quaternion.Euler(newRot), Mathf.Clamp01(Time.deltaTime * rotResponsiveness));
	}

	void UpdateCameraPos(float val)
	{
		if(!target || !cam){return;}

		// The curves give the camera's local height, depth and X tilt, with height and depth
		// multiplied by the mode's scale.
		Vector3 newPos = new Vector3(0, curves[(int)cameraMode].curveY.Evaluate(val) * scale, curves[(int)cameraMode].curveZ.Evaluate(val) * scale);
		Quaternion newRot = Quaternion.Euler(Vector3.right * curves[(int)cameraMode].curveTilt.Evaluate(val));

		cam.transform.localPosition = Vector3.Lerp(cam.transform.localPosition, newPos, Time.deltaTime * posResponsiveness);
		cam.transform.localRotation = Quaternion.Slerp(cam.transform.localRotation, newRot, Time.deltaTime * rotResponsiveness);
	}

	/// <summary>
	/// Aims the in-trigger's parent at the target's bounds centre, turning it only once it is off
	/// by more than a dot product of 0.99. Its width is the target's width and its length is the
	/// distance to the target. Its height blends from the target's height (viewed head-on, sin 0 =
	/// 0) to its depth (viewed side-on, sin 90° = 1). It is applied at 80%.
	/// </summary>
	void UpdateTriggerCheckers()
	{
		if(!losCheckIn || !losCheckOut){return;}

		if(!target)
		{
			losColliderIn.enabled = false;
			losColliderOut.enabled = false;
			return;
		}

		var targetRend = target.GetComponent<Renderer>();

		Transform losCheckerTransform = losCheckIn.transform.parent;

		Vector3 targetPos;
		if(targetRend)
		{
			targetPos = targetRend.bounds.center;
		}
		else
		{
			targetPos = target.position;
		}

		Vector3 dir = (targetPos - losCheckerTransform.position).normalized;

		if(Vector3.Dot(dir, losCheckerTransform.forward) < 0.99f)
		{
			losCheckerTransform.forward = dir;
		}

		float rotBlendVal = Mathf.Sin(Vector3.Angle(losCheckerTransform.forward, target.forward) * Mathf.Deg2Rad);
		float scale_x = targetRend ? targetRend.bounds.size.x : target.lossyScale.x;
		float scale_y = targetRend ? Mathf.Lerp(targetRend.bounds.size.y, targetRend.bounds.size.z, rotBlendVal) : Mathf.Lerp(target.lossyScale.y, target.lossyScale.z, rotBlendVal);
		Vector3 currentScale = new Vector3(scale_x, scale_y, Vector3.Distance(losCheckerTransform.position, target.position));

		if(Vector3.Distance(losCheckerTransform.lossyScale, currentScale) > 0.01f)
		{
			The_Helper.SetLossyScale(losCheckerTransform, currentScale * 0.8f);
		}
	}
}

/// <summary>
/// Serializable storage for renderer-to-layer maps.
/// </summary>
[System.Serializable]
class DictionaryOfRendererAndInt : SerializableDictionary<Renderer,int>
{
	public DictionaryOfRendererAndInt(){}

	public DictionaryOfRendererAndInt(Dictionary<Renderer,int> dictionary) : base(dictionary){}
}

/// <summary>
/// Curves evaluated at current: local Y offset, local Z offset and X tilt in degrees.
/// </summary>
[System.Serializable]
public class CameraCurves
{
	public AnimationCurve curveY;
	public AnimationCurve curveZ;
	public AnimationCurve curveTilt;
}
