// The tutorials (levels 0 and 1), the special levels 3, 7 and 8, and the held finger of unlock mode.
using System;
using System.Linq;
using Lean;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SpecialLevelTests
{
	[Fact]
	public void BasicsTutorialTeachesAimChargeAndPowerUpThenBreaksTheCrateAndWins()
	{
		StartLevel(0);
		Assert.Equal(GameManager.Phase.InGame, GameManager.gamePhase);
		Assert.True(Says("Tutorial.Basics.00"));
		var main = TutorialManager.instance.mainCoin;
		var crack = GameObject.Find("Crack").transform.position;
		// Locked while the guard wakes up: no turning, no Fire button, no charge.
		float yaw = main.transform.eulerAngles.y;
		Drag(150);
		Hold(0.5f);
		Assert.Equal(yaw, main.transform.eulerAngles.y);
		Assert.Equal(0, InGameInput.currentCharge);
		Assert.False(Play.IsShown("FireButton"));

		Until(() => Play.IsShown("ArrowRight"));
		Assert.False(Play.IsShown("ArrowLeft"));
		AimAt(crack);
		Until(() => Play.IsShown("FireButton"));
		// Below half strength the shot is refused.
		var at = main.transform.position;
		Hold(0.6f);
		Play.Wait(1);
		Assert.Equal(at, main.transform.position);
		Assert.True(Says("Tutorial.Basics.02"));
		Hold(1.1f);
		Until(() => Says("Tutorial.Basics.04"));
		AimAt(crack);
		Until(() => Play.IsShown("FireButton"));
		Hold(1.4f);

		// The power-up: the hand points at the coin, then at Strength; the coin gets inscribed.
		Until(() => Play.IsShown("ArrowLeft") || Play.IsShown("ArrowRight") || Play.IsShown("EnergyContainer"), 30);
		AimAt(crack);
		Until(() => HandAt("CoinPosition"));
		Tap(main.transform.position);
		Until(() => HandAt("PowerUpStrength"));
		Play.Click("PowerUpStrength");
		Assert.True(TeamManager.PLAYER.IsPowerUpActive(PowerUp.Strength));
		Assert.Contains("CoinInscribed", main.GetComponent<Renderer>().sharedMaterial.name);
		Hold(1.8f);

		// All coins charge with the guard's and fire with it; the crate breaks in slow motion.
		Until(() => Play.IsShown("FireButton"), 40);
		var others = TeamManager.PLAYER.coins.Where(c => c != main).ToList();
		Assert.All(others, c => Assert.Contains(c.GetComponents<AudioSource>(), a => a.isPlaying && a.clip.name == "ChargeLoop"));
		var before = others.Select(c => c.transform.position).ToList();
		Hold(1.8f);
		Until(() => Time.timeScale < 0.9f, 1);
		Assert.Equal(LayerMask.NameToLayer("TransparentFX"), GameObject.Find("FrontFace").layer);
		Assert.True(GameObject.Find("Piece0").activeInHierarchy);
		Assert.All(others.Zip(before), p => Assert.NotEqual(p.Second, p.First.transform.position));
		Until(() => Play.IsShown("VictoryDialog"), 40);
		Assert.Equal(3, SaveHelper.GetStarsPerItem(MenuElement.Levels, 0));
		Assert.Equal(1, Time.timeScale);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void IntermediateTutorialGuidesTheTeamTheSuggestedShotAndAPowerUp()
	{
		StartLevel(1);
		Assert.Equal(LayerMask.NameToLayer("TransparentFX"), GameObject.Find("FrontFace").layer);
		// Play stays off until the whole budget is spent; then the hand points at it.
		Place(-2, 0);
		Assert.False(Play.Find("ReadyButton").GetComponent<Button>().interactable);
		Assert.True(Play.IsShown("SmallCoinButtonArrow"));
		Place(2);
		Until(() => HandAt("ReadyButton"));
		Play.Click("ReadyButton");

		// The coin the computer's evaluator would play is the one to select; another is selected first.
		var main = TutorialManager.instance.mainCoin;
		var best = MoveEvaluator.GetBestMove(TeamManager.PLAYER, GameManager.GetOpposingTeams(TeamManager.PLAYER), 0);
		Assert.Equal(best.coinToUse, main);
		Assert.NotEqual(main, TeamManager.PLAYER.lastSelectedCoin);
		Until(() => Says("Tutorial.Intermediate.04"), 10);
		Until(() => HandAt(Camera.main.WorldToScreenPoint(main.transform.position)));
		Tap(main.transform.position);
		Assert.Equal(main, TeamManager.PLAYER.lastSelectedCoin);
		AimAt(best.coinToTarget.transform.position);
		Until(() => Play.IsShown("FireButton"));
		Hold(1.5f);
		// The turn passes once the coins rest (a collision keeps it open up to GameManager.MAX_TIME_BETWEEN_TURNS).
		Until(() => GameManager.currentTeam != TeamManager.PLAYER);

		// The next turn asks for a power-up and holds the shot until one is used.
		Until(() => GameManager.currentTeam == TeamManager.PLAYER && Says("Tutorial.Intermediate.08"), 40);
		Hold(1);
		Assert.Equal(0, InGameInput.currentCharge);
		UsePowerUp();
		Hold(0.5f);
		Until(() => TutorialManager.CURRENT_TUTORIAL == TutorialManager.Tutorial.None, 3);
		// Firing is unlocked, but the shot ended the player's turn: the button waits for the next one.
		Assert.False(Play.Find("FireButton").GetComponent<Button>().interactable);
		Until(() => GameManager.currentTeam != TeamManager.PLAYER);
		Until(() => GameManager.currentTeam == TeamManager.PLAYER, 40);
		Assert.True(Play.Find("FireButton").GetComponent<Button>().interactable);
		Assert.Empty(Engine.Errors);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void Level3CoinsHideBetweenComputerTurnsAndTouchingEveryTurnEarnsISeeYou(bool touch)
	{
		StartLevel(3);
		Team();
		var ai = GameManager.teams[1];
		for (int turn = 0; turn < 2; turn++)
		{
			Until(() => GameManager.currentTeam == TeamManager.PLAYER, 40);
			Assert.All(ai.coins, c => Assert.Equal(turn == 0, Shown(c)));
			Play.Wait(1);
			if (touch) Strike(ai);
			else Hold(0.4f);
			Until(() => GameManager.currentTeam == ai, 20);
			Play.Wait(0.2f);
			Assert.All(ai.coins, c => Assert.True(Shown(c)));
			Until(() => Playing("Poof"), 20);
			Assert.All(ai.coins, c => Assert.False(Shown(c)));
		}
		WinByHeldFinger();
		Assert.Equal(touch ? 1 : 0, SaveHelper.GetStarsPerItem(MenuElement.Achievements, (int)Achievements.ISeeYou));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Level7OpensWithTheSourceAndWinningBareHandedEarnsTheAchievement(bool usePowerUp)
	{
		StartLevel(7, zenMaster: 3);
		Team();
		var advisors = GameManager.teams[1];
		Assert.All(advisors.coins, c => Assert.False(Shown(c)));
		Until(() => CameraManager.instance.target == GameManager.instance.source_Transform, 6);
		Until(() => Says("Dialogue.Story.8.InGame"), 1);
		var start = advisors.coins[0].transform.position;
		Until(() => Shown(advisors.coins[0]), 5);
		Until(() => advisors.coins.All(c => OnScreen(c.transform.position)), 3);
		Assert.Null(GameManager.currentTeam);
		Until(() => GameManager.currentTeam == TeamManager.PLAYER, 10);
		Assert.True(Vector3.Distance(start, advisors.coins[0].transform.position) > 0.5f);
		// The camera is zoomed out again: the player's coins are seen as on other levels.
		Play.Wait(2.5f);
		Assert.All(TeamManager.PLAYER.coins, c => Assert.True(OnScreen(c.transform.position)));

		// The computer shares the player's upgrades on this level: with Zen Master's 6 it gains 10 energy a turn, and asks
		// for power-ups until it gets one (even the dearest within two turns, before its shots knock the player out).
		bool powered = false;
		for (int turn = 0; turn < 5 && !powered; turn++)
		{
			Until(() => GameManager.currentTeam == TeamManager.PLAYER, 40);
			Play.Wait(3);
			if (usePowerUp && turn == 0) UsePowerUp();
			int energy = advisors.energy;
			Hold(0.4f);
			Until(() => GameManager.currentTeam == advisors, 20);
			Until(() => (powered = Enumerable.Range(0, 4).Any(p => advisors.IsPowerUpActive((PowerUp)p))) || GameManager.currentTeam != advisors, 20);
			Assert.Equal(powered, advisors.energy < Mathf.Min(energy + 10, 18));
		}
		Assert.True(powered);
		WinByHeldFinger();
		Assert.Equal(usePowerUp ? 0 : 1, SaveHelper.GetStarsPerItem(MenuElement.Achievements, (int)Achievements.BareHanded));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Level8ShieldsTheSourceBreedsCoinsAndWinningLeadsToTheOutro(bool letThemBreed)
	{
		StartLevel(8);
		Team();
		var gm = GameManager.instance;
		var goo = GameManager.teams.First(t => t.name == "Goo");
		var shields = gm._shields.Take(2).ToArray();
		Assert.Equal(new[] { goo.teamColor, GameManager.teams.First(t => t.name == "Rebels").teamColor }, shields.Select(s => s.material.color));
		Assert.All(shields, s => Assert.Equal(gm.source_TM.coins[0].transform, s.transform.parent));
		if (letThemBreed)
		{
			Hold(0.4f);
			int count = goo.coins.Count;
			Until(() => goo.coins.Count > count, 30);
			var born = goo.coins.Last();
			Assert.False(Shown(born));
			Assert.True(InBirthArea(born.transform.position));
			Until(() => Shown(born), 1.5f);
			Assert.Contains(Engine.AllGameObjects(), g => g.name.StartsWith("EarthPuff"));
			// Knocked off the floor once its turn is over (before the next team shoots: every computer team aims at the
			// player's coins): the team is beaten and its shield goes.
			Until(() => GameManager.currentTeam != goo, 20);
			KnockOff(goo);
			Until(() => !goo, 3);
			Assert.False(shields[0]);
			Assert.True(shields[1]);
		}
		// The other teams go too: the player wins, and returning to the menu plays the outro.
		foreach (var t in GameManager.teams.Where(t => !t.isPlayer).ToList()) KnockOff(t);
		Until(() => Play.IsShown("VictoryDialog"), 3);
		Assert.Equal(letThemBreed ? 0 : 1, SaveHelper.GetStarsPerItem(MenuElement.Achievements, (int)Achievements.PopulationControl));
		Play.Click("VictoryMenuButton", 2);
		Assert.True(Play.IsShown("OutroPanel"));
	}

	// Only unlock mode makes a held finger win a solo match at once, once, even after a match left through Exit (no
	// level achievement outside 3, 7 and 8).
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void HoldingAFingerWinsASoloMatchOnlyInUnlockMode(bool unlock)
	{
		StartLevel(2);
		Team();
		Play.Click("ExitButton");
		Play.Click("ConfirmExitLevelButton", 3);
		Play.Click("PlayLevelButton", 3);
		Team();
		StaticValues.UNLOCK_MODE = unlock;
		HoldFinger();
		Assert.Equal(unlock, Play.IsShown("VictoryDialog"));
		Assert.Equal(unlock ? 2 : 1, Play.Output.ToString().Split("MatchEnded").Length);
		Assert.Equal(unlock, SaveHelper.GetStarsPerItem(MenuElement.Levels, 2) > 0);
		Assert.Equal(0, SaveHelper.GetStarsPerItem(MenuElement.Achievements, (int)Achievements.BareHanded));
	}

	#region helpers
	// A player who won the levels before and bought an upgrade or two (and the full version) opens the level from the
	// menu; a new player first skips through the intro's story.
	static void StartLevel(int id, int zenMaster = 0)
	{
		Play.Boot();
		if (id > 0) SaveHelper.MarkIntroWatched();
		for (int i = 0; i < id; i++) SaveHelper.SetStarsPerItem(MenuElement.Levels, i, 3);
		SaveHelper.SetStarsPerItem(MenuElement.Improvements, 0, 1);
		if (zenMaster > 0) SaveHelper.SetStarsPerItem(MenuElement.Improvements, 6, zenMaster);
		SaveHelper.hasShownDemoLimits = true;
		if (id > SaveHelper.TRIAL_MAX_LEVEL) SaveHelper.isFullVersion = true;
		Play.Click("PlayButton", 2);
		for (int i = 0; i < 300 && !Play.IsShown("MenuPanel"); i++)
			if (Play.Find("SkipButton")?.GetComponent<Button>().IsInteractable() == true) Play.Click("SkipButton");
			else Play.Wait(0.1f);
		Play.Wait(1);
		if (Play.Find("Level" + id).GetComponent<Button>().IsInteractable()) Play.Click("Level" + id);
		Play.Click("PlayLevelButton", 3);
	}

	// Three large coins across the pre-game area, then Ready.
	static void Team()
	{
		Place(-2, 0, 2);
		Play.Click("ReadyButton", 1);
	}

	// Large coins bought and dragged to their places (x from the team's spawn).
	static void Place(params float[] xs)
	{
		foreach (float x in xs)
		{
			Play.Click("LargeCoinButton");
			var p = Camera.main.WorldToScreenPoint(TeamManager.PLAYER.transform.position + Vector3.right * x);
			Finger(p + Vector3.up * 30, p, 0.1f);
		}
	}

	// A finger down, moved once and lifted.
	static void Finger(Vector2 from, Vector2 to, float seconds)
	{
		LeanTouch.HostDown(0, from);
		Play.Wait(seconds / 2);
		LeanTouch.HostMove(0, to);
		Play.Wait(seconds / 2);
		LeanTouch.HostUp(0);
		Play.Wait(0.3f);
	}

	static void Drag(float px) { Finger(new Vector2(400, 300), new Vector2(400 + px, 300), 0.08f); }

	// A tap on a point once the camera rests with it on the screen (the camera glides after the selected coin, e.g. back
	// from where the last shot went).
	static void Tap(Vector3 world)
	{
		var p = Vector3.zero;
		Until(() => { var q = Camera.main.WorldToScreenPoint(world); bool rests = OnScreen(world) && Vector3.Distance(p, q) < 1; p = q; return rests; }, 5);
		Finger(p, p, 0.07f);
	}

	static bool OnScreen(Vector3 world)
	{
		var q = Camera.main.WorldToScreenPoint(world);
		return q.z > 0 && q.x > 0 && q.y > 0 && q.x < Screen.width && q.y < Screen.height;
	}

	// Fire held for a while and released.
	static void Hold(float seconds)
	{
		Input.SetButton("Fire", true);
		Play.Wait(seconds);
		Input.SetButton("Fire", false);
		Play.Wait(0.1f);
	}

	// Sideways drags until the selected coin faces the point.
	static void AimAt(Vector3 target)
	{
		var coin = TeamManager.PLAYER.lastSelectedCoin.transform;
		for (int n = 0; n < 30; n++)
		{
			float a = The_Helper.AngleSigned(coin.forward, target - coin.position, Vector3.up);
			if (Mathf.Abs(a) < 0.5f) return;
			Drag(Mathf.Clamp(a / 0.0586f, -150, 150));
		}
	}

	// Strength, then a full shot at the nearest enemy coin.
	static void Strike(TeamManager enemy)
	{
		var coin = TeamManager.PLAYER.lastSelectedCoin.transform;
		UsePowerUp();
		AimAt(enemy.coins.OrderBy(c => Vector3.Distance(c.transform.position, coin.position)).First().transform.position);
		Hold(2.1f);
	}

	// A tap on the selected coin opens the power-ups; Strength.
	static void UsePowerUp() { Tap(TeamManager.PLAYER.lastSelectedCoin.transform.position); Play.Click("PowerUpStrength"); }

	// A finger held still for a second.
	static void HoldFinger() { Finger(new Vector2(100, 600), new Vector2(100, 600), 1); }

	static void WinByHeldFinger() { StaticValues.UNLOCK_MODE = true; HoldFinger(); Assert.True(Play.IsShown("VictoryDialog")); }

	static bool HandAt(string name) { return HandAt(Engine.AllGameObjects().First(g => g.name == name).GetComponent<RectTransform>().position); }

	// The hand shown at a screen point (it stands by its anchors, in fractions of the screen).
	static bool HandAt(Vector3 p) { return MagicHand.instance.GetComponent<Image>().enabled && Vector2.Distance(MagicHand.instance.t.anchorMin, new Vector2(p.x / Screen.width, p.y / Screen.height)) < 0.01f; }

	// Its coins put off the floor, as a shot would knock them off.
	static void KnockOff(TeamManager team) { foreach (var c in team.coins) c.transform.position += Vector3.down * 5; }

	static bool Shown(CoinManager c) { return c.GetComponent<Renderer>().enabled; }

	// Within one of the birth areas (its unit box, in its own axes), seen from above.
	static bool InBirthArea(Vector3 p)
	{
		return GameObject.FindGameObjectsWithTag("Birth").Select(a => a.transform.InverseTransformPoint(p)).Any(l => Mathf.Abs(l.x) <= 0.5f && Mathf.Abs(l.z) <= 0.5f);
	}

	static bool Playing(string clip) { return Engine.AllGameObjects().SelectMany(g => g.GetComponents<AudioSource>()).Any(a => a.isPlaying && a.clip.name == clip); }

	// The dialogue shows the line of that key.
	static bool Says(string key) { return Play.IsShown("DialogueWindow") && Play.Find("DialogueText").GetComponent<Text>().text == TextManager.GetString(key); }

	static void Until(Func<bool> condition, float seconds = 15)
	{
		for (float t = 0; t < seconds && !condition(); t += 1 / 30f) Play.Wait(1 / 30f);
		Assert.True(condition(), string.Join(" | ", Engine.Describe()));
	}
	#endregion
}
