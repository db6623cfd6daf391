using UnityEngine;

// The enlarged tap target of a coin: a child collider on the "CoinSelect" layer. While it is enabled, a tap on
// its collider counts as a tap on the coin (CoinManager.ToggleEasySelection turns it on and off).
public class EasierSelection : MonoBehaviour
{
	// The coin a tap on this collider goes to, or null while switched off
	internal CoinManager coin
	{
		get
		{
			return enabled ? GetComponentInParent<CoinManager>() : null;
		}
	}
}
