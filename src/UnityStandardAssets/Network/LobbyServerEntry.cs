/*
 * Fills one row of the match list with a match's name, its slot count and a tint, and makes its
 * button join that match through JoinMatch.
 */
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using UnityEngine.UI;

namespace UnityStandardAssets.Network
{
	public partial class LobbyServerEntry : MonoBehaviour
	{
		public Text serverInfoText;
		public Text slotInfo;
		public Button joinButton;

		public void Populate(MatchDesc match, LobbyManager lobbyManager, Color c)
		{
			serverInfoText.text = match.name;
			// For example, 3 players in an 8-slot match shows "3/8".
			slotInfo.text = match.currentSize + "/" + match.maxSize;
			NetworkID networkID = match.networkId;
			// Clearing first means a reused row joins only the match it was last filled with.
			joinButton.onClick.RemoveAllListeners();
			joinButton.onClick.AddListener(delegate()
			{
				JoinMatch(networkID, lobbyManager);
			});
			GetComponent<Image>().color = c;
		}
	}
}
