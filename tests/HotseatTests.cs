// Hotseat multiplayer: the Multiplayer window's seats and match settings, and a match of two people on one device.
using System.Linq;
using Lean;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HotseatTests
{
	// A save with level 3 unlocked (which shows the Multiplayer tab), then the menu's Multiplayer window.
	static void OpenLobby()
	{
		Play.Boot();
		SaveHelper.MarkIntroWatched();
		SaveHelper.SetStarsPerItem(MenuElement.Levels, 3, 0);
		Play.Click("PlayButton", 3);
		Play.Click("MultiplayerTab", 1);
	}

	static T Shown<T>(string name) where T : Component { return Play.Find(name).GetComponent<T>(); }
	static bool PlayEnabled { get { return Play.Find("PlayLevelButton").GetComponent<Button>().IsInteractable(); } }

	// The current player buys a small coin and drags it from the middle of the screen onto its area.
	static void PlaceCoin(float toY, float toX = 640)
	{
		Play.Click("SmallCoinButton", 0.5f);
		LeanTouch.HostDown(0, new Vector2(640, 360));
		Play.Wait(0.3f);
		LeanTouch.HostMove(0, new Vector2(toX, toY));
		Play.Wait(0.3f);
		LeanTouch.HostUp(0);
		Play.Wait(0.5f);
	}

	static void Fire(float hold)
	{
		Input.SetButton("Fire", true);
		Play.Wait(hold);
		Input.SetButton("Fire", false);
	}

	[Fact]
	public void MultiplayerWindowHasASeatPerPlayerAndPlayWaitsForEverySeat()
	{
		OpenLobby();

		var seats = MenuManager.lobbyPlayers;
		var shown = Engine.Describe();
		Assert.Contains("[input PlayerName1: Player 1]", shown);
		Assert.Contains("[input PlayerName2: Player 2]", shown);
		Assert.Contains("[toggle Ready1 = off]", shown);
		Assert.Equal(MenuManager.instance.playerColor2.color, seats[1].playerColor);
		Assert.False(PlayEnabled);

		Play.Click("Ready1");
		Assert.True(seats[0].isReady);
		Assert.Contains("[input PlayerName1: Player 1] (disabled)", Engine.Describe());
		Assert.False(PlayEnabled);
		Play.Click("Ready2");
		Assert.True(PlayEnabled);
		Play.Click("Ready1");
		Assert.False(seats[0].isReady);
		Assert.Contains("[toggle Ready1 = off]", Engine.Describe());
		Assert.False(PlayEnabled);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void LobbySettingsListTheLevelsByEnvironmentAndSetTheTimePerTurn()
	{
		OpenLobby();
		var panel = LobbySettingsPanel.instance;
		var dropdown = Shown<Dropdown>("LevelDropdown");

		Assert.Equal(new[] { "Bridge", "Dodecagon", "Rise", "Diamond", "Diamond" }, dropdown.options.Select(o => o.text));
		Assert.InRange(dropdown.value, 0, 4);
		Assert.Equal("35", panel.timeText.text);

		dropdown.value = dropdown.value == 1 ? 3 : 1;
		Assert.Equal(dropdown.value == 1 ? 3 : 5, LobbySettingsPanel.selectedLevel);
		Assert.Equal(dropdown.options[dropdown.value].text, LobbySettingsPanel.selectedEnvironment);
		Assert.Equal(Info.GetInfo(MenuElement.Levels, LobbySettingsPanel.selectedLevel).title, panel.levelText.text);
		Shown<Slider>("TimeSlider").value = 12;
		Assert.Equal(12, LobbySettingsPanel.selectedTime);
		Play.Wait(0.1f);
		Assert.Contains("TimeText: 12", Play.Output.ToString());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TwoPeoplePlayInTurnsUntilOneTeamIsLeftAndTheWinnerIsNamedInItsColour()
	{
		OpenLobby();
		Play.Find("PlayerName1").GetComponent<InputField>().text = "Alice";
		Play.Find("PlayerName2").GetComponent<InputField>().text = "Bob";
		Shown<Dropdown>("LevelDropdown").value = 3;
		Shown<Slider>("TimeSlider").value = 10;
		Color aliceColor = MenuManager.instance.playerColor1.color, bobColor = MenuManager.instance.playerColor2.color;
		Play.Click("Ready1");
		Play.Click("Ready2");
		Play.Click("PlayLevelButton", 4);

		Assert.Equal(5, GameManager.instance.levelId);
		Assert.NotNull(GameObject.Find("Diamond"));
		var alice = GameManager.teams.Single(t => t.name == "Alice");
		var bob = GameManager.teams.Single(t => t.name == "Bob");
		Assert.True(alice.isPlayer && bob.isPlayer);
		Assert.Equal(aliceColor, alice.teamColor);
		Assert.Equal(bobColor, bob.teamColor);

		// Alice sets up first; Bob's setup starts only when she is ready.
		Assert.Equal(alice, PreGameInput.instance.currentTeam);
		PlaceCoin(420);
		Assert.Single(alice.coins);
		PlaceCoin(420, 900);
		Assert.Equal(alice, PreGameInput.instance.currentTeam);
		Play.Click("ReadyButton", 4);
		Assert.Equal(bob, PreGameInput.instance.currentTeam);
		Assert.Equal(bobColor, Play.Find("SmallCoinButtonIcon").GetComponent<Image>().color);
		Assert.Equal(GameManager.Phase.PreGame, GameManager.gamePhase);
		PlaceCoin(330);
		Play.Click("ReadyButton", 3);
		Assert.Equal(GameManager.Phase.InGame, GameManager.gamePhase);

		// Alice's turn: she fires towards Bob's coin at half charge; then it is Bob's turn, which runs out after the
		// chosen 10 s.
		Assert.True(alice.isSelected && !bob.isSelected);
		var aimed = alice.lastSelectedCoin;
		Play.Click("NextButton");
		Assert.NotEqual(aimed, alice.lastSelectedCoin);
		Play.Click("PreviousButton");
		Assert.Equal(10, GameManager.timePerTurn);
		Assert.True(Play.IsShown("TimeContainer"));
		Fire(1);
		Play.Wait(7);
		Assert.True(bob.isSelected && !alice.isSelected);
		Assert.InRange(InGameInput.currentTime, 0, 10);
		Assert.Equal(InGameInput.currentTime / 10, Play.Find("TimeBar").GetComponent<Image>().fillAmount, 2);
		Assert.True(Play.Find("FireButton").GetComponent<Button>().IsInteractable());
		Play.Wait(InGameInput.currentTime + 0.1f);
		Assert.True(InGameInput.currentTime <= 0);
		while (!alice.isSelected) Play.Wait(0.5f);

		// Alice's second shot knocks Bob's coin off: Bob's team is out and Alice wins.
		Fire(2.5f);
		Play.Wait(4);
		Assert.Empty(bob.coins);
		Assert.Equal(GameManager.Phase.PostGame, GameManager.gamePhase);
		Assert.True(Play.IsShown("VictoryDialog"));
		Assert.True(Play.IsShown("VictoryTitleMultiplayer"));
		Assert.False(Play.IsShown("VictoryTitle"));
		Assert.Equal(TextManager.GetString("Confirmation.GameOverWon.Title.Multiplayer").Replace("_0_", "Alice".AddColor(aliceColor)), Shown<Text>("VictoryTitleMultiplayer").text);
		Assert.Empty(Engine.Errors);
	}

	// ResetName puts each seat's default name back whenever the menu shows; an emptied field plays under it too.
	[Fact]
	public void SeatNamesAreResetWhenTheMenuShowsAndAnEmptyNameIsTheDefault()
	{
		OpenLobby();
		var field = Play.Find("PlayerName1").GetComponent<InputField>();
		var seat = MenuManager.lobbyPlayers[0];

		field.text = "Alice";
		Assert.Equal("Alice", seat.playerName);
		field.text = "";
		Assert.Equal("Player 1", seat.playerName);
		field.text = "Alice";
		MenuManager.Toggle(true);
		Assert.Equal("Player 1", field.text);
		Assert.Equal("Player 2", Play.Find("PlayerName2").GetComponent<InputField>().text);
	}

	// Opening the window again disables Play, then each seat re-applies its ready state.
	[Fact]
	public void ReopeningTheWindowKeepsTheSeatsReady()
	{
		OpenLobby();
		Play.Click("Ready1");
		Play.Click("Ready2");
		Play.Click("LevelsTab");
		Play.Click("MultiplayerTab");

		Assert.Contains("[toggle Ready1 = on]", Engine.Describe());
		Assert.True(MenuManager.lobbyPlayers.All(s => s.isReady));
		Assert.True(PlayEnabled);
	}

	// The starting level is drawn at random each time the panel starts.
	[Fact]
	public void LobbyStartsOnARandomLevel()
	{
		var starts = Enumerable.Range(1, 6).Select(seed =>
		{
			Play.Boot(seed: seed);
			return LobbySettingsPanel.selectedLevel;
		}).ToList();

		Assert.True(starts.Distinct().Count() > 1, string.Join(",", starts));
	}
}
