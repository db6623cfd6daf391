// The online lobby: the lobby manager (kept across loads) with its hook, its UI (matches, players, chat) and the
// prefabs it makes: a lobby player per connection, a game player (a team) per player in the match.
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Network;

public static partial class Start
{
	static void BuildLobby()
	{
		var go = Obj("LobbyManager", null);
		var lobby = go.AddComponent<LobbyManager>();
		var hook = go.AddComponent<CustomLobbyHook>();
		lobby.lobbyScene = "Base";
		lobby.playScene = OnlineScene;
		lobby.matchName = "Match";
		// A match holds two to four players.
		lobby.maxPlayers = 4;
		lobby.minPlayers = 2;
		lobby.lobbyPlayerPrefab = Engine.BuildAsset(LobbyPlayerPrefab).GetComponent<LobbyPlayer>();
		// The one built prefab goes to both the lobby and the hook, so the game player each lobby
		// player turns into and the hook's prefab are the same object.
		lobby.gamePlayerPrefab = hook.playerPrefab = Engine.BuildAsset(() =>
		{
			// The game player carries a NetworkIdentity so the lobby can spawn it as a networked
			// player.
			var player = Obj("OnlinePlayer", null, typeof(UnityEngine.Networking.NetworkIdentity));
			// Every team starts from a friction of 0.6. Initialize copies it into the team's
			// physic material, Toggle restores it at each turn start, and PostTurnHandling scales
			// it up.
			player.AddComponent<TeamManager>().defaultFriction = 0.6f;
			return player;
		});
		lobby.serverEntryPrefab = Engine.BuildAsset(() =>
		{
			var entry = Ui("ServerEntry", null, typeof(Image));
			var e = entry.AddComponent<LobbyServerEntry>();
			e.serverInfoText = Text("MatchName", entry.transform);
			e.slotInfo = Text("MatchSlots", entry.transform);
			e.joinButton = Button("JoinButton", entry.transform, null);
			return entry;
		}).GetComponent<LobbyServerEntry>();

		var canvas = Ui("LobbyCanvas", go.transform, typeof(Canvas)).transform;
		lobby.lobbyCG = Group("LobbyPanel", canvas, false);
		var panel = lobby.lobbyCG.transform;
		var top = Ui("LobbyTopPanel", panel, typeof(Image));
		lobby.topPanel = top.AddComponent<LobbyTopPanel>();
		Button("LobbyBackButton", top.transform, lobby.GoBackButton);
		lobby.matchNameInput = Ui("MatchNameInput", panel).AddComponent<InputField>();
		Button("CreateMatchButton", panel, lobby.OnClickCreateMatch);
		Button("DirectPlayButton", panel, lobby.OnClickDirectPlay);
		Button("ListMatchesButton", panel, lobby.OnClickListMatches);
		lobby.serverListContent = Ui("ServerList", panel, typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();

		lobby.playersPanel = Group("PlayersPanel", panel, false);
		var list = lobby.playersPanel.gameObject.AddComponent<LobbyPlayerList>();
		list.playerListContentTransform = Ui("PlayerList", lobby.playersPanel.transform, typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
		// Built hidden. It should only show for a match started through direct play, which is not
		// in the match list.
		list.warningDirectPlayServer = Text("DirectPlayWarning", lobby.playersPanel.transform, "Direct play: this match is not listed.").gameObject;
		list.warningDirectPlayServer.SetActive(false);

		var chat = Ui("Chat", panel).AddComponent<ChatPanel>();
		chat.showHideType = ChatShowHideType.Fade;
		chat.root = Group("ChatRoot", chat.transform, false);
		chat.messageListContentTransform = Ui("Messages", chat.root.transform, typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
		chat.textItem = Engine.BuildAsset(() => Ui("ChatLine", null, typeof(Text))).GetComponent<Text>();
		chat.chatInputField = Ui("ChatInput", chat.root.transform).AddComponent<InputField>();
		chat.sendButton = Button("SendButton", chat.root.transform, null);
	}

	// A player's row in the lobby: name, colour and ready (the lobby player wires them for its owner).
	static GameObject LobbyPlayerPrefab()
	{
		// Each lobby player row is a networked object too, so it gets its own NetworkIdentity from
		// the start.
		var go = Ui("LobbyPlayer", null, typeof(UnityEngine.Networking.NetworkIdentity));
		var p = go.AddComponent<LobbyPlayer>();
		p.nameInput = Ui("LobbyPlayerName", go.transform).AddComponent<InputField>();
		p.colorButton = Button("ColorButton", go.transform, null);
		p.readyButton = Button("LobbyReadyButton", go.transform, null);
		p.readyIcon = Group("ReadyIcon", go.transform, false);
		return go;
	}
}
