// The online lobby (hosting, joining, settings, chat), the networked match it starts and leaving it. The second player
// joins through the server list's join button, as a remote client's arrival would; its client's messages and Commands
// reach this host through the stand-in's host hooks.
using System.Linq;
using Lean;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Network;
using Xunit;

public class LobbyTests
{
	/// <summary>
	/// Casts NetworkManager.singleton; this throws if the singleton is not a LobbyManager.
	/// </summary>
	static LobbyManager Lobby => (LobbyManager)NetworkManager.singleton;

	// A save that has the Multiplayer window (intro seen, level 3 open); the menu's online button opens the lobby.
	static void OpenLobby(System.Action save = null)
	{
		Play.Boot();
		SaveHelper.MarkIntroWatched();
		SaveHelper.SetStarsPerItem(MenuElement.Levels, 2, 1);
		// Runs between the marks and the second boot, so the extra progress is loaded with the
		// rest of the save.
		save?.Invoke();
		Play.Boot(keepSave: true);
		Play.Click("PlayButton", 3);
		Play.Click("MultiplayerTab");
		Play.Click("OnlineButton");
	}

	// The host creates a match and a second player joins it from the server list; the host picks Diamond, 12 s.
	static LobbyPlayer HostAndJoin()
	{
		Play.Click("CreateMatchButton", 1);
		Play.Click("JoinButton", 1);
		Play.Find("LevelDropdown").GetComponent<Dropdown>().value = 3;
		Play.Find("TimeSlider").GetComponent<Slider>().value = 12;
		// Slot 0 is the host's player and slot 1 the one that joined.
		return (LobbyPlayer)Lobby.lobbySlots[1];
	}

	/// <summary>
	/// HostRemoteCommand returns whether the host ran the command; a false result fails the test.
	/// </summary>
	static void Cmd(LobbyPlayer remote, string command, params object[] args) { Assert.True(Lobby.HostRemoteCommand(remote, command, args)); }

	static void Ready(LobbyPlayer remote)
	{
		Play.Click("LobbyReadyButton");
		remote.SendReadyToBeginMessage();
		// Two seconds for the match scene to load once both are ready.
		Play.Wait(2);
	}

	// Both ready in the lobby; in the pre-game each puts a coin on its area and readies, so the turns begin.
	static TeamManager StartMatch(LobbyPlayer remote, bool inLobby = true)
	{
		// Callers that have already readied both players pass false.
		if (inLobby)
			Ready(remote);
		Play.Click("SmallCoinButton");
		// The host's coin is dragged by touch on its own area, starting from the area's screen
		// point and moving 20 px right.
		var s = Camera.main.WorldToScreenPoint(GameObject.Find("PreGameArea0").transform.position);
		LeanTouch.HostDown(0, new Vector2(s.x, s.y));
		Play.Wait(0.2f);
		LeanTouch.HostMove(0, new Vector2(s.x + 20, s.y));
		Play.Wait(0.2f);
		LeanTouch.HostUp(0);
		Play.Wait(0.5f);
		Play.Click("ReadyButton");
		var team = GameManager.teams[1];
		var spot = GameObject.Find("PreGameArea1").transform.position;
		Cmd(remote, "CmdAddCoin", Coin.Size.Small, spot);
		// Refers to the coin the previous command created, so it must run after CmdAddCoin.
		Cmd(remote, "CmdMoveCoin", team.coins[0].netId, spot, true, true);
		Cmd(remote, "CmdOnPlayerReady");
		Play.Wait(1);
		// Both teams ready moves the match from the pre-game to the turns.
		Assert.Equal(GameManager.Phase.InGame, GameManager.gamePhase);
		return team;
	}

	/// <summary>
	/// Presses and releases Submit with 0.1 s between each step.
	/// </summary>
	static void Submit() { Input.SetButton("Submit", true); Play.Wait(0.1f); Input.SetButton("Submit", false); Play.Wait(0.1f); }

	[Fact]
	public void HostedMatchIsListedJoinedAndItsPlayersShow()
	{
		OpenLobby();
		Assert.False(Play.IsShown("PlayersPanel"));
		Play.Find("MatchNameInput").GetComponent<InputField>().text = "Friday";
		Play.Click("CreateMatchButton", 1);
		Assert.Contains("MatchName: Friday", Engine.Describe());
		// One of four slots used after creating; joining makes it 2/4.
		Assert.Contains("MatchSlots: 1/4", Engine.Describe());

		Play.Click("JoinButton", 1);

		Assert.Contains("MatchSlots: 2/4", Engine.Describe());
		var players = Play.Find("PlayerList").GetComponentsInChildren<LobbyPlayer>();
		Assert.Equal(new[] { "Big Dawg", "The Dude" }, players.Select(p => p.nameInput.text));
		// The host's row gets the royal guard colour and the joined row the enemy colour.
		Assert.Equal(new[] { StaticValues.royalGuardColor, StaticValues.enemyColor }, players.Select(p => p.colorButton.GetComponent<Image>().color));
		// Each row is driven by its owner: this process readies only its own player.
		Assert.Equal(new[] { true, false }, players.Select(p => p.readyButton.interactable));
		Assert.False(Play.IsShown("DirectPlayWarning"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void HostsSettingsReachEveryLobbyPlayerAndChatLinesShowThenFade()
	{
		OpenLobby();
		var remote = HostAndJoin();

		// Only the first two slots are filled.
		foreach (LobbyPlayer p in Lobby.lobbySlots.Take(2))
		{
			Assert.Equal("Diamond", p.levelName_Background);
			Assert.Equal(12, p.timePerTurn);
		}
		Assert.Contains("TimeText: 12", Engine.Describe());
		Assert.False(Play.IsShown("LevelText"));

		// A Submit with no text adds no chat line.
		Submit();
		Play.Find("ChatInput").GetComponent<InputField>().text = "hello";
		Submit();
		Cmd(remote, "CmdSendChat", "hi");
		Play.Wait(1);

		// Each line's name is wrapped in its player's colour.
		Assert.Equal(new[] { "ChatLine(Clone): <color=#43DDFFFF>Big Dawg</color>: hello", "ChatLine(Clone): <color=#FFF93EFF>The Dude</color>: hi" },
			Engine.Describe().Where(l => l.StartsWith("ChatLine")));
		Assert.Equal("", Play.Find("ChatInput").GetComponent<InputField>().text);
		// At 28.5 s the chat is still shown; by 30 s it has faded and is hidden.
		Play.Wait(28.5f);
		Assert.True(Play.IsShown("SendButton"));
		Play.Wait(1.5f);
		Assert.False(Play.IsShown("SendButton"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AllReadyStartsTheMatchWithTheLobbysPlayersSettingsAndUpgrades()
	{
		// Only the host's save gets the Improvements upgrade.
		OpenLobby(() => SaveHelper.SetStarsPerItem(MenuElement.Improvements, 5, 3));
		var remote = HostAndJoin();
		var dropdown = Play.Find("LevelDropdown").GetComponent<Dropdown>();
		Play.Click("LobbyReadyButton", 1);
		// One ready player does not start the match.
		Assert.Null(GameManager.instance);

		remote.SendReadyToBeginMessage();
		Play.Wait(2);

		Assert.False(dropdown.interactable);
		var gm = GameManager.instance;
		// Diamond online is level 9, with the host's 12 s per turn and not single player.
		Assert.Equal((9, "Diamond", 12, false), (gm.levelId, gm.backgroundName, GameManager.timePerTurn, GameManager.IS_SINGLE_PLAYER));
		Assert.Contains("Diamond", SceneManager.LoadedScenes);
		var teams = GameManager.teams.ToArray();
		Assert.Equal(new[] { "Big Dawg", "The Dude" }, teams.Select(t => t.name));
		Assert.Equal(new[] { StaticValues.royalGuardColor, StaticValues.enemyColor }, teams.Select(t => t.teamColor));
		// Each team stands on the spawn point of the same index.
		Assert.Equal(gm.spawnPoints.Select(p => p.position), teams.Select(t => t.transform.position));
		// The host's saved commander upgrade buys it more points; the other player sent no save.
		Assert.Equal(new[] { 33, 21 }, teams.Select(t => t.availablePoints));
		Assert.Contains("RemainingPoints: 33", Engine.Describe());

		StartMatch(remote, false);
		Assert.Equal(teams[0], GameManager.currentTeam);
		// After the host's 12-s turn the remote team plays, its timer counting down from 12.
		Play.Wait(16);
		Assert.Equal(teams[1], GameManager.currentTeam);
		Assert.InRange(InGameInput.currentTime, 10, 12);

		// Its last coin falls off and its client reports the loss.
		teams[1].coins[0].transform.position = new Vector3(30, 0, 0);
		Play.Wait(0.5f);
		// The host shows the victory dialog only once the client reports the loss.
		Cmd(remote, "CmdTeamLost");
		Play.Wait(1);
		Assert.True(Play.IsShown("VictoryDialog"));
		Assert.Contains("DialogueText: Victory! Well played.", Play.Output.ToString());
		Assert.Contains("VictoryTitleMultiplayer: " + "Big Dawg".AddColor(StaticValues.royalGuardColor) + " wins!", Engine.Describe());
		Assert.Empty(Engine.Errors);
	}

	// The remote player's shot counts only in its turn, and no harder than a full charge; a coin birth needs its
	// Fellowship power-up.
	[Fact]
	public void RemoteShotsAndBirthsOutsideTheRulesAreRefused()
	{
		OpenLobby();
		var remote = HostAndJoin();
		var team = StartMatch(remote);
		var coin = team.coins[0];
		Play.Wait(16);
		Assert.Equal(team, GameManager.currentTeam);
		Cmd(remote, "CmdCoinBirth", Coin.Size.Small, "Birth");
		// Refused: the remote team still has only its one coin.
		Assert.Single(team.coins);
		Cmd(remote, "CmdSelect", coin.netId, false);
		// A charge of 50 is more than full: the speed matches FirePower over the mass, so the shot
		// was capped at full charge.
		Cmd(remote, "CmdUpdateCharge", InGameInput.FiringState.Fired, 50f);
		var fullCharge = (float)typeof(CoinManager).GetProperty("FirePower", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(coin);
		Assert.Equal(fullCharge / coin.GetComponent<Rigidbody>().mass, coin.GetComponent<Rigidbody>().velocity.magnitude, 3);

		// Waits up to 30 s for the turn to pass back to the host's team.
		for (int i = 0; i < 300 && GameManager.currentTeam == team; i++) Play.Wait(0.1f);
		Assert.Equal(GameManager.teams[0], GameManager.currentTeam);
		var at = coin.transform.position;
		Cmd(remote, "CmdUpdateCharge", InGameInput.FiringState.Fired, 1f);
		Play.Wait(1);
		// A shot fired outside its turn leaves the coin where it was.
		Assert.Equal(at, coin.transform.position);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PlayerLeavingEndsTheMatchWithNoWinnerAndTheMenuButtonGoesBackToTheLobby()
	{
		OpenLobby();
		var remote = HostAndJoin();
		StartMatch(remote);

		Lobby.HostDropRemotePlayer(remote);
		Play.Wait(1);

		Assert.True(Play.IsShown("DisconnectedDialog"));
		// A player leaving sets no winner.
		Assert.Null(GameManager.winner);
		Play.Click("DisconnectedMenuButton", 1);
		Assert.True(Play.IsShown("LobbyPanel"));
		Assert.Equal("Base", NetworkManager.networkSceneName);
		// Back in the "Base" lobby only the host's row is left.
		Assert.Equal(new[] { "Big Dawg" }, Play.Find("PlayerList").GetComponentsInChildren<LobbyPlayer>().Select(p => p.playerName));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void HostLosingItsLastCoinShowsItsDefeat()
	{
		OpenLobby();
		StartMatch(HostAndJoin());

		TeamManager.LOCAL_PLAYER.coins[0].transform.position = new Vector3(30, 0, 0);
		Play.Wait(1);

		Assert.Equal(new[] { "The Dude" }, GameManager.teams.Select(t => t.name));
		Assert.True(Play.IsShown("DefeatDialog"));
		Assert.Contains("DialogueText: Defeated. Better luck next time.", Play.Output.ToString());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ReturnToMenuMidMatchBringsBothPlayersBackToTheLobbyForAnotherMatch()
	{
		OpenLobby();
		var remote = HostAndJoin();
		StartMatch(remote);

		Play.Click("ExitButton");
		Play.Click("ConfirmExitLevelButton", 1);

		Assert.Equal(GameManager.Phase.NoGame, GameManager.gamePhase);
		Assert.True(Play.IsShown("LobbyPanel"));
		// The ready state is cleared and the host can change the level again; both readying starts
		// a new match with two teams.
		Assert.False(Play.IsShown("ReadyIcon"));
		Assert.True(Play.Find("LevelDropdown").GetComponent<Dropdown>().interactable);
		Ready(remote);
		Assert.Equal(2, GameManager.teams.Count);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void NameAndColourChosenInTheLobbyGoToTheTeam()
	{
		OpenLobby();
		var remote = HostAndJoin();
		var host = (LobbyPlayer)Lobby.lobbySlots[0];
		// The next colour is the remote player's, so the button skips to the one after.
		Play.Click("ColorButton");
		Assert.Equal(StaticValues.advisorColor, host.colorButton.GetComponent<Image>().color);
		host.nameInput.text = "Ann";
		Play.Click("LobbyReadyButton");
		Assert.True(Play.IsShown("ReadyIcon"));
		// Being ready locks the name; a second click makes the host unready.
		Assert.False(host.nameInput.interactable);
		Play.Click("LobbyReadyButton");
		Assert.False(host.readyToBegin);
		Ready(remote);

		// The local team takes the name and colour chosen in the lobby.
		Assert.Equal(("Ann", StaticValues.advisorColor), (TeamManager.LOCAL_PLAYER.name, TeamManager.LOCAL_PLAYER.teamColor));
	}

	[Fact]
	public void ClientsCopyShowsTheHostsSettingsOnlyAsLabels()
	{
		OpenLobby();
		// A copy of the remote player, with the panel set by its isServer; the assertions show the
		// client's view.
		var client = Object.Instantiate(HostAndJoin());
		LobbySettingsPanel.SetHost(client.isServer);

		client.RpcChangeLevel("Octagon");
		// RPCs called directly on the copy update its fields and the panel's labels.
		client.RpcChangeTime(20);

		Assert.Equal(("Octagon", 20), (client.levelName_Background, client.timePerTurn));
		// The label shows the localized name under "LevelNames." plus the level's name.
		Assert.Contains("LevelText: " + TextManager.GetString("LevelNames.Octagon"), Engine.Describe());
		Assert.Contains("TimeText: 20", Engine.Describe());
		Assert.False(Play.IsShown("LevelDropdown") || Play.IsShown("TimeSlider"));
	}

	[Fact]
	public void BackButtonLeavesADirectMatchThenClosesTheLobby()
	{
		OpenLobby();
		Play.Click("DirectPlayButton");
		Assert.True(Play.IsShown("DirectPlayWarning"));
		Assert.True(Play.IsShown("PlayersPanel"));
		Play.Click("ListMatchesButton", 1);
		// Listing matches in a direct match shows no server entries.
		Assert.False(Play.IsShown("ServerEntry(Clone)"));

		Play.Click("LobbyBackButton", 1);
		// The first back stops networking and hides the match's panels; the second closes the
		// lobby and its top panel.
		Assert.False(Lobby.isNetworkActive);
		Assert.False(Play.IsShown("DirectPlayWarning") || Play.IsShown("PlayersPanel") || Play.IsShown("ChatRoot"));

		Play.Click("LobbyBackButton");
		Assert.False(Play.IsShown("LobbyPanel"));
		Assert.False(Lobby.topPanel.GetComponent<Image>().enabled || Lobby.topPanel.transform.GetChild(0).gameObject.activeSelf);
	}

	[Fact]
	public void SoloLevelHidesTheLobby()
	{
		OpenLobby();
		Play.Click("LevelsTab");
		Play.Click("Level2");
		Play.Click("PlayLevelButton", 3);

		Assert.False(Play.IsShown("LobbyPanel"));
		// A level started from the Levels tab is single player, with the lobby hidden.
		Assert.True(GameManager.IS_SINGLE_PLAYER);
	}
}
