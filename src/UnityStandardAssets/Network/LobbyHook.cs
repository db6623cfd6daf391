using UnityEngine;
using UnityEngine.Networking;

namespace UnityStandardAssets.Network
{
	// Sits beside the LobbyManager, which calls it when a lobby player has become a game player.
	public abstract class LobbyHook : MonoBehaviour
	{
		public virtual void OnLobbyServerSceneLoadedForPlayer(NetworkManager manager, GameObject lobbyPlayer, GameObject gamePlayer)
		{
		}
	}
}
