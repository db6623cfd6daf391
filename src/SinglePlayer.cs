/*
 * Prepares a single-player scene: Setup records every child NetworkIdentity whose object has no
 * CoinManager, and Start hides the lobby and reactivates the recorded objects. Start only touches
 * what Setup last collected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityStandardAssets.Network;

public class SinglePlayer : MonoBehaviour
{
	public List<NetworkIdentity> netIDs = new List<NetworkIdentity>();

	private void Start()
	{
		LobbyManager.Toggle(false);
		foreach (NetworkIdentity netID in netIDs)
		{
			// Entries whose objects were destroyed are skipped.
			if (netID && netID.gameObject)
			{
				netID.gameObject.SetActive(true);
			}
		}
	}

	public void Setup()
	{
		netIDs.Clear();
		foreach (NetworkIdentity networkIdentity in GetComponentsInChildren<NetworkIdentity>())
		{
			if (networkIdentity != null && !networkIdentity.GetComponent<CoinManager>())
			{
				netIDs.Add(networkIdentity);
			}
		}
	}
}
