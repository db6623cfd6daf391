using UnityEngine;

// Passes its object's trigger messages on to listeners (e.g. the camera's line-of-sight colliders, a coin's death aura)
public class TriggerCheck : MonoBehaviour
{
	public delegate void OnTriggerHandler(Collider other);

	public event OnTriggerHandler TC_OnTriggerEnter;
	public event OnTriggerHandler TC_OnTriggerExit;

	void OnTriggerEnter(Collider other)
	{
		if (TC_OnTriggerEnter != null)
			TC_OnTriggerEnter(other);
	}

	void OnTriggerExit(Collider other)
	{
		if (TC_OnTriggerExit != null)
			TC_OnTriggerExit(other);
	}
}
