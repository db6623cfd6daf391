using UnityEngine.Networking.Types;

namespace UnityStandardAssets.Network
{
	public partial class LobbyServerEntry
	{
		private void JoinMatch(NetworkID networkID, LobbyManager lobbyManager)
		{
			// The matchmaker answers later; locked until the list is refreshed, so a click joins once.
			joinButton.interactable = false;
			lobbyManager.StartMatchMaker();
			lobbyManager.matchMaker.JoinMatch(networkID, string.Empty, lobbyManager.OnMatchJoined);
		}
	}
}
