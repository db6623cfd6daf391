using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.UI;

namespace UnityStandardAssets.Network
{
	// The online lobby: creates, lists and joins matches, holds the joined players and starts the
	// match once every one of them is ready. No Awake or OnDestroy here: NetworkManager's own keep
	// one lobby alive across scenes.
	public class LobbyManager : NetworkLobbyManager
	{
		// Human players in the networked match, counted when all lobby players are ready.
		public static int NUM_PLAYERS;

		public CanvasGroup lobbyCG;
		public CanvasGroup playersPanel;
		public LobbyTopPanel topPanel;
		public InputField matchNameInput;
		public RectTransform serverListContent;
		public LobbyServerEntry serverEntryPrefab;
		public Color oddServerColor = new Color(1f, 1f, 1f, 1f);
		public Color evenServerColor = new Color(0.94f, 0.94f, 0.94f, 1f);

		private LobbyHook lobbyHook;

		private void Start()
		{
			lobbyHook = GetComponent<LobbyHook>();
			// The players panel shows only while connected.
			The_Helper.Toggle(playersPanel, isNetworkActive);
		}

		public static void Toggle(bool on)
		{
			LobbyManager instance = NetworkManager.singleton as LobbyManager;
			if (!instance)
			{
				return;
			}
			The_Helper.Toggle(instance.lobbyCG, on);
			if (instance.topPanel != null)
			{
				instance.topPanel.ToggleVisibility(on);
			}
		}

		#region Buttons
		// Hosts a matchmaker match, which then shows in the server list until the host leaves.
		public void OnClickCreateMatch()
		{
			if (isNetworkActive)
			{
				return;
			}
			StartMatchMaker();
			string name = (matchNameInput != null && matchNameInput.text != string.Empty) ? matchNameInput.text : matchName;
			matchMaker.CreateMatch(name, (uint)maxPlayers, true, string.Empty, OnMatchCreate);
		}

		// Hosts without the matchmaker: no server list shows this match, hence the warning.
		public void OnClickDirectPlay()
		{
			if (isNetworkActive)
			{
				return;
			}
			StartHost();
			DisplayDirectServerWarning(true);
		}

		public void OnClickListMatches()
		{
			StartMatchMaker();
			matchMaker.ListMatches(0, 6, string.Empty, OnMatchList);
		}

		// In a match it takes every player back to the lobby; in the lobby it leaves the match;
		// otherwise it closes the lobby.
		public void GoBackButton()
		{
			if (!isNetworkActive)
			{
				Toggle(false);
				return;
			}
			if (networkSceneName == playScene)
			{
				if (NetworkServer.active)
				{
					ServerReturnToLobby();
				}
				else
				{
					SendReturnToLobby();
				}
				return;
			}
			StopHost();
			DisplayDirectServerWarning(false);
			The_Helper.Toggle(playersPanel, false);
			ChatPanel.Toggle(false);
			OnClickListMatches();
		}
		#endregion

		#region Matchmaker
		public override void OnMatchCreate(CreateMatchResponse matchInfo)
		{
			base.OnMatchCreate(matchInfo);
			DisplayDirectServerWarning(false);
			OnClickListMatches();
		}

		public override void OnMatchJoined(JoinMatchResponse matchInfo)
		{
			base.OnMatchJoined(matchInfo);
			OnClickListMatches();
		}

		public override void OnMatchList(ListMatchResponse matchList)
		{
			base.OnMatchList(matchList);
			if (serverListContent == null || serverEntryPrefab == null)
			{
				return;
			}
			The_Helper.Genocide(serverListContent);
			if (!matchList.success)
			{
				return;
			}
			for (int i = 0; i < matchList.matches.Count; i++)
			{
				GameObject entry = Instantiate(serverEntryPrefab.gameObject);
				entry.transform.SetParent(serverListContent, false);
				// Alternating colours keep neighbouring rows apart.
				entry.GetComponent<LobbyServerEntry>().Populate(matchList.matches[i], this, (i % 2 == 0) ? oddServerColor : evenServerColor);
			}
		}
		#endregion

		#region Lobby
		// Hosting, or back from a match: players, settings and chat show, the settings unlocked.
		public override void OnLobbyClientEnter()
		{
			if (topPanel != null)
			{
				topPanel.isInGame = false;
			}
			Toggle(true);
			The_Helper.Toggle(playersPanel, true);
			LobbySettingsPanel.ToggleLock(false);
			ChatPanel.Toggle(true);
		}

		// Off to the match: the settings lock and the lobby hides.
		public override void OnLobbyClientExit()
		{
			if (topPanel != null)
			{
				topPanel.isInGame = true;
			}
			LobbySettingsPanel.ToggleLock(true);
			Toggle(false);
		}

		public override void OnLobbyServerPlayersReady()
		{
			NUM_PLAYERS = 0;
			foreach (NetworkLobbyPlayer lobbyPlayer in lobbySlots)
			{
				if (lobbyPlayer != null)
				{
					NUM_PLAYERS++;
				}
			}
			base.OnLobbyServerPlayersReady();
		}

		// The hook hands each lobby player's name, colour, upgrades and settings to its game player.
		public override bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer)
		{
			if (lobbyHook != null)
			{
				lobbyHook.OnLobbyServerSceneLoadedForPlayer(this, lobbyPlayer, gamePlayer);
			}
			return true;
		}

		private static void DisplayDirectServerWarning(bool on)
		{
			if (LobbyPlayerList.instance)
			{
				LobbyPlayerList.instance.DisplayDirectServerWarning(on);
			}
		}
		#endregion
	}
}
