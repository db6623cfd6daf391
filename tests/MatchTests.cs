// The single-player match on level 2 (pre-game, turns, power-ups, the end) and the rules it rests on.
using System;
using System.Collections.Generic;
using System.Linq;
using Lean;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MatchTests
{
	// Level 2 unlocked through the save (Commander upgrade at `commander` stars), played from the menu; a coin of
	// each size given bought and dragged onto the pre-game area at x (world); then Ready.
	static void Level2(string[] sizes, float[] xs = null, bool ready = true, int commander = 0)
	{
		Play.Boot();
		SaveHelper.MarkIntroWatched();
		SaveHelper.SetStarsPerItem(MenuElement.Levels, 0, 1);
		SaveHelper.SetStarsPerItem(MenuElement.Levels, 1, 1);
		SaveHelper.SetStarsPerItem(MenuElement.Improvements, 5, commander);
		Play.Click("PlayButton", 3);
		Play.Click("Level2");
		Play.Click("PlayLevelButton", 3);
		for (int i = 0; i < sizes.Length; i++)
		{
			Play.Click(sizes[i] + "CoinButton");
			var at = Screen(new Vector3(xs == null ? i * 1.3f - 1.3f : xs[i], 0, -6.5f));
			Finger(at - new Vector2(10, 0), at);
		}
		if (ready) Play.Click("ReadyButton", 3);
	}

	static Vector2 Screen(Vector3 world) { var s = Camera.main.WorldToScreenPoint(world); return new Vector2(s.x, s.y); }

	// A finger put down, moved to `to` and lifted: a drag, a strafe or (to == at) a tap.
	static void Finger(Vector2 at, Vector2 to)
	{
		LeanTouch.HostDown(0, at);
		Play.Wait(0.1f);
		LeanTouch.HostMove(0, to);
		Play.Wait(0.1f);
		LeanTouch.HostUp(0);
		Play.Wait(0.2f);
	}

	static void Strafe(float px) { Finger(new Vector2(100, 650), new Vector2(100 + px, 650)); }

	// Fire held for `hold` seconds and released; the charge it fired with.
	static float Shot(float hold)
	{
		Input.SetButton("Fire", true);
		Play.Wait(hold);
		float charge = InGameInput.currentCharge;
		Input.SetButton("Fire", false);
		Play.Wait(0.1f);
		return charge;
	}

	static float WaitFor(Func<bool> done, float seconds)
	{
		float t = 0;
		for (; t < seconds && !done(); t += 0.1f) Play.Wait(0.1f);
		return done() ? t : throw new TimeoutException();
	}

	static bool Shows(string line) { return Engine.Describe().Contains(line); }

	// Off the floor: lost, as a coin knocked out is.
	static void KnockOut(CoinManager c) { c.transform.position = new Vector3(5, c.transform.position.y, 0); }

	static int Lit(string stars) { return Enumerable.Range(1, 3).Count(i => Play.Find(stars + i).GetComponent<Image>().color == InfoStarManager.starUnlocked); }

	[Fact]
	public void PreGameBuysDragsDiscardsAndReadyStartsTheMatch()
	{
		Level2(new[] { "Small", "Medium" }, null, false);
		var small = TeamManager.PLAYER.coins[0];
		var medium = TeamManager.PLAYER.coins[1];
		Assert.True(Shows("RemainingPoints: 12") && small.GetComponent<Collider>().enabled && medium.GetComponent<Renderer>().enabled);
		// a picked coin follows the finger, but not onto a spot taken by another coin
		Finger(Screen(medium.transform.position), Screen(new Vector3(1, 0, -6.5f)));
		var at = medium.transform.position;
		Assert.Equal(1, at.x, 1);
		Finger(Screen(at), Screen(small.transform.position));
		Assert.True((at - medium.transform.position).magnitude < 0.01f);

		Play.Click("LargeCoinButton");
		Assert.True(Shows("RemainingPoints: 5") && Shows("Warning: You can use more Coins.") && Shows("[selectable LargeCoin] (disabled)"));
		Play.Click("LargeCoinButton");
		Assert.True(Shows("RemainingPoints: 5") && UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying && a.clip.name == "Cancel"));
		Play.Click("SmallCoinButton");
		Assert.True(Shows("RemainingPoints: 1") && Shows("Warning: This will start the match."));
		Play.Click("DiscardButton");
		Assert.True(Shows("RemainingPoints: 5") && TeamManager.PLAYER.coins.Count == 3);
		Play.Click("DiscardAllButton");
		Assert.True(Shows("RemainingPoints: 21") && Shows("[button ReadyButton] (disabled)"));

		Play.Click("MediumCoinButton");
		Finger(Screen(new Vector3(0, 0, -6.5f)), Screen(new Vector3(0.5f, 0, -6.5f)));
		Play.Click("ReadyButton", 3);
		Assert.True(GameManager.gamePhase == GameManager.Phase.InGame && Play.IsShown("InGameUI"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PlayerAimsFiresAndTheComputerAnswersWithItsBestMove()
	{
		Level2(new[] { "Small", "Large" });
		var player = TeamManager.PLAYER;
		var coin = player.lastSelectedCoin;
		Strafe(256);
		Assert.Equal(15, coin.transform.eulerAngles.y, 0);
		Play.Click("NextButton");
		Assert.NotEqual(coin, player.lastSelectedCoin);
		Play.Click("PreviousButton");
		Assert.Equal(coin, player.lastSelectedCoin);
		var mode = CameraManager.instance.cameraMode;
		Play.Click("CameraButton");
		Assert.NotEqual(mode, CameraManager.instance.cameraMode);
		// a tap on Fire stays below MIN_CHARGE_TO_FIRE: cancelled, the turn goes on
		var at = coin.transform.position;
		Play.Click("FireButton");
		Assert.True(at == coin.transform.position && player.isWithinTurn);
		Assert.InRange(Shot(0.5f), 0.24f, 0.28f);
		Assert.True(coin.GetComponent<Rigidbody>().velocity.z > 1 && !player.isWithinTurn && Shows("[button FireButton] (disabled)"));

		CoinManager fired = null;
		foreach (var c in TeamManager.ENEMY.coins) c.OnFired += f => fired = f;
		WaitFor(() => TeamManager.ENEMY.isWithinTurn, 5);
		var move = MoveEvaluator.GetBestMove(TeamManager.ENEMY, GameManager.GetOpposingTeams(TeamManager.ENEMY), null, 1);
		Assert.True(move.powerToUse > 0);
		WaitFor(() => fired != null, 15);
		Assert.Equal(move.coinToUse, fired);
		WaitFor(() => player.isWithinTurn, 15);
		Assert.Empty(Engine.Errors);
	}

	[Theory]
	[InlineData(PowerUp.Strength, 3)]
	[InlineData(PowerUp.Return, 7)]
	[InlineData(PowerUp.Fellowship, 11)]
	[InlineData(PowerUp.Darkening, 15)]
	public void EachPowerUpWorksWithEnoughEnergy(PowerUp pU, int cost)
	{
		Level2(new[] { "Large" }, new[] { 0f });
		var player = TeamManager.PLAYER;
		var coin = player.lastSelectedCoin;
		var rb = coin.GetComponent<Rigidbody>();
		var at = coin.transform.position;
		var lost = new List<CoinManager.DestroyedReason>();
		TeamManager.ENEMY.OnCoinDestroyed += (team, c, reason) => lost.Add(reason);
		player.energy = 18;
		Play.Wait(1);
		Finger(Screen(at), Screen(at));
		Play.Click("PowerUp" + pU);
		Assert.True(player.energy == 18 - cost && player.IsPowerUpActive(pU));
		switch (pU)
		{
			case PowerUp.Strength:
				float full = Shot(1) * Coin.GetCoinOfSize(Coin.Size.Large).GetPower(rb.mass) / rb.mass;
				Assert.InRange(rb.velocity.magnitude, full * 1.4f, full * 1.5f);
				break;
			case PowerUp.Return:
				Shot(1);
				Play.Wait(1);
				Assert.True(coin.transform.position.z > at.z + 1);
				WaitFor(() => TeamManager.ENEMY.isWithinTurn, 10);
				Play.Wait(0.5f);
				Assert.True((coin.transform.position - at).magnitude < 0.01f);
				break;
			case PowerUp.Fellowship:
				Play.Wait(5);
				var born = player.coins.Single(c => c != coin);
				Assert.True(born.GetComponent<Renderer>().enabled && born.GetComponent<Collider>().enabled && !player.IsPowerUpActive(pU));
				break;
			case PowerUp.Darkening:
				Shot(2.2f);
				Play.Wait(3);
				Assert.True(lost.Count >= 2 && lost.All(r => r == CoinManager.DestroyedReason.Darkening));
				break;
		}
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void LosingAllCoinsLosesTheMatchAndRetryReloadsTheLevel()
	{
		// in line with the computer's small coin: a full shot knocks it off the far end
		Level2(new[] { "Small" }, new[] { 0.65f });
		int points = SaveHelper.GetCurrentPoints();
		Shot(2.2f);
		Play.Wait(2);
		Assert.Equal(3, TeamManager.ENEMY.coins.Count);
		// then its own coin, turned right, off the side
		for (float t = 0; t < 60 && GameManager.gamePhase == GameManager.Phase.InGame; t += 0.5f)
		{
			if (TeamManager.PLAYER.isWithinTurn && InGameInput.instance.state == InGameInput.FiringState.Idle) { Strafe(1000); Strafe(536); Shot(2.2f); }
			Play.Wait(0.5f);
		}
		// 10 for the attempt, 1 for the enemy coin downed (a tenth of its 4 points)
		Assert.True(Shows("DefeatRewards: x 11") && SaveHelper.GetCurrentPoints() - points == 11);
		Assert.Equal(1, PlayerPrefs.GetString("SaveInfo").XmlDeserializeFromString<SaveInfo>().failedAttemptsPerLevel[2]);

		Play.Click("RetryButton", 3);
		Assert.True(GameManager.gamePhase == GameManager.Phase.PreGame && Shows("RemainingPoints: 21") && TeamManager.ENEMY.coins.Count == 4);
		Assert.Empty(Engine.Errors);
	}

	// Coins Large, Medium, Large (19 points), `lost` of them knocked out, `wait` s taken (level 2 expects 150: 3
	// time stars under 75), then every enemy coin knocked out.
	[Theory]
	[InlineData(0, 0, 3, 3, 3)]
	[InlineData(1, 0, 3, 2, 3)]
	[InlineData(2, 80, 2, 1, 2)]
	public void KnockingOutAllEnemyCoinsWinsWithStarsForTimeAndLosses(int lost, float wait, int time, int losses, int overall)
	{
		Level2(new[] { "Large", "Medium", "Large" });
		for (int i = 0; i < 9; i++) SaveHelper.PwnedEnemy(); // one enemy coin short of the first ForJustice star
		int points = SaveHelper.GetCurrentPoints();
		foreach (var c in TeamManager.PLAYER.coins.Take(lost)) KnockOut(c);
		Play.Wait(wait + 1);
		var enemies = TeamManager.ENEMY.coins;
		KnockOut(enemies[0]);
		Play.Wait(0.5f);
		Assert.True(Shows("DialogueText: Achievement unlocked:\n<b><i>\"For Justice\"</i></b>"));
		foreach (var c in enemies.Skip(1)) KnockOut(c);
		WaitFor(() => Play.IsShown("VictoryDialog"), 3);

		Assert.Equal(new[] { time, losses, overall }, new[] { Lit("TimeStars"), Lit("LossesStars"), Lit("OverallStars") });
		Assert.True(Shows("VictoryTitle: Victory!") && Shows("VictoryRewards: x " + (SaveHelper.GetCurrentPoints() - points)));
		Assert.Equal(new[] { overall, 0 }, new[] { SaveHelper.GetStarsPerItem(MenuElement.Levels, 2), SaveHelper.GetStarsPerItem(MenuElement.Levels, 3) });

		Play.Click("VictoryMenuButton", 3);
		Assert.True(Play.IsShown("LevelsWindow") && Shows("MenuTitle: Levels") && !GameManager.instance);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TurnsAlternateAtTheTimeLimitAndEachWrapIsARound()
	{
		Level2(new[] { "Small", "Small" }, null, false);
		GameManager.timePerTurn = 4;
		Play.Click("ReadyButton", 3);
		var turns = new List<string>();
		for (float t = 0; t < 24; t += 0.1f)
		{
			var turn = GameManager.currentTeam.name + " " + GameManager.instance.CURRENT_ROUND + " " + TeamManager.PLAYER.energy;
			if (turns.LastOrDefault() != turn) turns.Add(turn);
			Play.Wait(0.1f);
		}
		// the player never fires, so its turns end at the limit; it gains 4 energy at each
		Assert.Equal(new[] { "Guards -1 4", "Rebels -1 4", "Guards 0 8", "Rebels 0 8" }, turns);
	}

	[Fact]
	public void DontEndTurnYetExtendsTheWaitAfterAShotByEightSecondsAtMost()
	{
		Level2(new[] { "Small" });
		Shot(0.3f); // a nudge that touches nothing
		Play.Wait(0.5f);
		GameManager.DontEndTurnYet(100);
		GameManager.DontEndTurnYet(100);
		// 2 s between turns, 8 s more at most, 1.5 s before the next turn
		Assert.InRange(WaitFor(() => TeamManager.ENEMY.isWithinTurn, 20) + 0.5f, 11.3f, 11.9f);
	}

	[Fact]
	public void FiringStatesFollowFireAndTheLocks()
	{
		Level2(new[] { "Small", "Medium" });
		var input = InGameInput.instance;
		var coin = TeamManager.PLAYER.lastSelectedCoin;
		var at = coin.transform.position;
		InGameInput.ToggleChargeLock(true);
		InGameInput.ToggleFireLock(true);
		Assert.True(Shot(0.3f) == 0 && input.state == InGameInput.FiringState.Idle);
		// the fire lock alone lets a charge build, and its release powers down without a shot
		InGameInput.ToggleChargeLock(false);
		Assert.True(Shot(0.5f) > 0.2f && input.state == InGameInput.FiringState.PoweringDown);
		Play.Wait(0.5f);
		Assert.True(input.state == InGameInput.FiringState.Idle && InGameInput.currentCharge == 0 && at == coin.transform.position);
		InGameInput.ToggleStrafeLock(true);
		Strafe(300);
		Assert.Equal(0, coin.transform.eulerAngles.y, 1);
		InGameInput.ClearRestrictions();
		Strafe(300);
		Assert.True(coin.transform.eulerAngles.y > 10);
		Shot(0.5f);
		Assert.True(input.state == InGameInput.FiringState.PoweringDown && at != coin.transform.position);
	}

	// 21 points, 4 more per Commander star; large coins are bought while the budget lasts.
	[Theory]
	[InlineData(3, 33)]
	public void PreGameBudgetGrowsWithTheCommanderUpgrade(int stars, int budget)
	{
		Level2(new string[0], null, false, stars);
		Assert.True(Shows("RemainingPoints: " + budget));
		while (!Shows("[selectable LargeCoin] (disabled)")) Play.Click("LargeCoinButton");
		Assert.Equal(budget / 7, TeamManager.PLAYER.coins.Count);
		Assert.True(Shows("RemainingPoints: " + budget % 7) && Shows("[button ReadyButton]"));
		Assert.Equal(budget % 7 >= 4, Shows("Warning: You can use more Coins."));
	}

	// The computer's small coin straight ahead and its large one to the side near the far end, its medium coins
	// gone: the most valuable knock-out is the large one.
	[Theory]
	[InlineData(1.5f)]
	public void MoveEvaluatorPicksTheMostValuableKnockOut(float x)
	{
		Level2(new[] { "Small" }, new[] { 0f });
		var player = TeamManager.PLAYER;
		var enemy = TeamManager.ENEMY;
		Assert.True(GameManager.GetOpposingTeams(player).Single() == enemy && GameManager.GetOpposingTeams(enemy).Single() == player);
		Assert.True(GameManager.GetAlliedTeams(player).Length == 0 && GameManager.GetAlliedTeams(enemy).Length == 0);
		foreach (var c in enemy.coins.Where(c => c.VALUE == 5)) c.RqsDestroy(CoinManager.DestroyedReason.Unkown);
		var large = enemy.coins.Single(c => c.VALUE == 7);
		foreach (var c in enemy.coins) c.transform.position = new Vector3(c == large ? x : 0, 0.02f, 6.5f);

		var move = MoveEvaluator.GetBestMove(player, GameManager.GetOpposingTeams(player), 1);
		Assert.True(move.coinToUse == player.coins[0] && move.coinToTarget == large && move.powerToUse >= InGameInput.MIN_CHARGE_TO_FIRE && move.powerToUse <= 1);
		Assert.InRange(move.degreesToTurn * Mathf.Sign(x), 3, 10);
	}
}
