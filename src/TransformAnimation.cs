using UnityEngine;

// A level piece moving back and forth: from its initial pose to the pose offset by moveBy / rotateBy and back,
// once every period seconds. Stopped and put back at game over.
public class TransformAnimation : MonoBehaviour
{
	[SerializeField]
	Vector3 moveBy = Vector3.zero;
	[SerializeField]
	Vector3 rotateBy = Vector3.zero;
	[SerializeField]
	float period = 4f;
	[SerializeField]
	bool playing = true;

	bool captured;
	Vector3 initPos;
	Quaternion initRot;
	float t;

	void Awake()
	{
		Capture();
	}

	void Capture()
	{
		if (captured)
			return;
		captured = true;
		initPos = transform.localPosition;
		initRot = transform.localRotation;
	}

	void Update()
	{
		if (!playing || period <= 0)
			return;
		t += Time.deltaTime;
		// Eases out and back: 0 at the initial pose, 1 at the far end
		float s = Mathf.SmoothStep(0, 1, Mathf.PingPong(t * 2 / period, 1));
		transform.localPosition = initPos + moveBy * s;
		transform.localRotation = initRot * Quaternion.Euler(rotateBy * s);
	}

	// Back to the initial pose, stopped
	public void Reset()
	{
		Capture();
		playing = false;
		t = 0;
		transform.localPosition = initPos;
		transform.localRotation = initRot;
	}

	public void Pause()
	{
		playing = false;
	}
}
