/*
 * Keeps this object just past the camera's near clip plane, facing it and scaled to fill the whole
 * view.
 */
using UnityEngine;

public class ScreenFill : MonoBehaviour
{
	public Camera cam;

	void Update()
	{
		float frustumDist = cam.nearClipPlane + 0.01f;
		transform.position = cam.transform.position + cam.transform.forward * frustumDist;

		// Visible height is 2·tan(fov/2)·distance; width is that times aspect.
		float frustumHeight = Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad * 0.5f) * frustumDist * 2;
		transform.localScale = new Vector3(frustumHeight * cam.aspect, frustumHeight, 1);
		transform.rotation = cam.transform.rotation;
	}
}
