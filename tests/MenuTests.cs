/*
 * Tests of the menu scene, run through Play: each test boots a fresh game, seeds the save, clicks
 * named buttons or presses keys, then checks shown objects, texts, save data and loaded scenes.
 * Most tests start through Menu, which writes the save before Play is pressed on the title screen,
 * so the menu reads that data as it opens. The static helpers read objects by name whether shown
 * or not. Some tests change the internet reachability and installer name, and Dispose sets both
 * back after every test.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit creates a new instance for each test and calls Dispose once that test ends.
/// </summary>
public class MenuTests : IDisposable
{
	// The stand-in's internet and store are this machine's again (none) after each test.
	public void Dispose() { Application.SetInternetReachability(NetworkReachability.NotReachable); Application.SetInstallerName(null); }

	// A returning player on the menu: levels 0..won-1 won with one star, an upgrade bought (no menu tutorial)
	// unless tutorial, then Play on the title screen.
	static void Menu(int won, bool tutorial = false, Action setup = null)
	{
		// Boot comes first so that every save write below goes into the fresh, empty save it
		// creates.
		Play.Boot();
		SaveHelper.MarkIntroWatched();
		// Each won level gets one star, so won = 2 marks levels 0 and 1, and the menu then offers
		// level 2.
		for (int i = 0; i < won; i++) SaveHelper.SetStarsPerItem(MenuElement.Levels, i, 1);
		// 500 extra points leave room for the upgrade purchases that the tests make, such as the
		// 23-point one.
		SaveHelper.AwardExtraPoints(500);
		if (!tutorial) SaveHelper.SetStarsPerItem(MenuElement.Improvements, 0, 1);
		// The setup runs after the seeding but before Play, so its save changes are in place when
		// the menu loads and evaluates them.
		setup?.Invoke();
		Play.Click("PlayButton", 1.5f);
	}

	/// <summary>
	/// Unlike Play.Find, this also returns hidden objects, and First throws if no object has the
	/// name.
	/// </summary>
	static GameObject Any(string name) => Engine.AllGameObjects().First(g => g.name == name);
	/// <summary>
	/// IsInteractable is false when the button's own interactable flag is off or a parent
	/// CanvasGroup blocks interaction.
	/// </summary>
	static bool Enabled(string name) => Any(name).GetComponent<Button>().IsInteractable();
	static string Text(string name) => Any(name).GetComponent<Text>().text;
	/// <summary>
	/// Only stars that are both enabled and in the unlocked colour count.
	/// </summary>
	static int Lit(string stars) => Any(stars).GetComponent<InfoStarManager>().starImages.Count(i => i.enabled && i.color == InfoStarManager.starUnlocked);
	static Color Line(string name) => Any(name).GetComponent<Image>().color;
	static int Stars(MenuElement e, int id) => SaveHelper.GetStarsPerItem(e, id);

	[Fact]
	public void MenuWindowsOpenWithTheirTitleAndTheirTabDisabled()
	{
		Menu(3);
		// The Levels tab comes last, so the loop ends on the start window, and each tab maps to
		// its window by name, e.g. ImprovementsTab to ImprovementsWindow.
		foreach (var (tab, title) in new[] { ("ImprovementsTab", "Upgrades"), ("AchievementsTab", "Achievements"), ("InfoTab", "How to play"), ("MultiplayerTab", "Multiplayer"), ("LevelsTab", "Levels") })
		{
			Play.Click(tab);
			Assert.Equal(title, Text("MenuTitle"));
			Assert.False(Enabled(tab));
			Assert.True(Play.IsShown(tab.Replace("Tab", "Window")));
		}
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// Each row holds a tab shown at that win count and the next tab, which is still hidden.
	/// </summary>
	[Theory]
	[InlineData(0, "LevelsTab", "ImprovementsTab")]
	[InlineData(1, "ImprovementsTab", "AchievementsTab")]
	[InlineData(2, "AchievementsTab", "MultiplayerTab")]
	public void TabsShowFromTheirLevel(int won, string shown, string hidden)
	{
		Menu(won);
		Assert.True(Play.IsShown(shown));
		Assert.False(Play.IsShown(hidden));
	}

	[Fact]
	public void LevelsShowTheChosenLevelAndPlayLoadsItsScenes()
	{
		Menu(2);
		Assert.Equal(Any("Level2"), EventSystem.current.currentSelectedGameObject);
		Play.Click("Level0");
		Assert.Equal(1, Lit("PreviewStars"));
		Assert.Equal("Cellar I", Text("ItemTitle"));
		Assert.StartsWith("Wake up in the cellar", Text("Description"));
		// Level 5 is neither won nor the next to play, so it shows no stars and cannot be started.
		Play.Click("Level5");
		Assert.Equal(0, Lit("PreviewStars"));
		Assert.False(Enabled("PlayLevelButton"));
		Play.Click("Level1");
		Play.Click("PlayLevelButton", 3);
		// Starting a level adds its environment scene and a scene named after its index, and Base
		// stays loaded.
		Assert.Equal(new[] { "Base", StaticValues.levelInfo[1].environmentName, "1" }, SceneManager.LoadedScenes);
		Assert.False(Play.IsShown("MenuPanel"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheTrialPromptsOnceAndCoversPlayPastItsLastLevel()
	{
		// With the last trial level reached and no internet, the purchase prompt appears as soon
		// as the menu opens.
		Menu(SaveHelper.TRIAL_MAX_LEVEL);
		Assert.Equal("The purchase did not go through: No internet connection.", Text("PurchaseFailureText"));
		Play.Click("PurchaseFailureOkButton");
		// Leaving the Levels tab and coming back does not bring the prompt up a second time.
		Play.Click("InfoTab");
		Play.Click("LevelsTab");
		Assert.False(Play.IsShown("PurchaseFailureDialog"));
		// Once the last trial level is won, the next level can be chosen, but Play only shows the
		// failure dialog and loads no scene.
		SaveHelper.SetStarsPerItem(MenuElement.Levels, SaveHelper.TRIAL_MAX_LEVEL, 1);
		Play.Click("Level" + (SaveHelper.TRIAL_MAX_LEVEL + 1));
		Play.Click("PlayLevelButton");
		Assert.True(Play.IsShown("PurchaseFailureDialog"));
		Assert.Single(SceneManager.LoadedScenes);
		SaveHelper.isFullVersion = true;
		// Choosing the level again refreshes its panel, which now reflects the full-version flag
		// set directly just above.
		Play.Click("Level" + (SaveHelper.TRIAL_MAX_LEVEL + 1));
		Assert.False(Play.IsShown("FullVersionButton"));
		Play.Click("PlayLevelButton", 2);
		Assert.Contains((SaveHelper.TRIAL_MAX_LEVEL + 1).ToString(), SceneManager.LoadedScenes);
	}

	[Fact]
	public void UpgradesCostBuyStarsAndMasteringUnlocksTheTree()
	{
		Menu(1);
		Play.Click("ImprovementsTab");
		Play.Click("Improvement4");
		Assert.Equal("Master <b>Aggressive</b> to unlock.", Text("ImprovementExtra"));
		Assert.False(Play.IsShown("UpgradeButton"));
		Play.Click("Improvement1");
		Assert.Equal("Improve: 23 points", Text("Price"));
		Assert.False(Play.IsShown("UpgradeButtonHand"));
		int points = SaveHelper.GetCurrentPoints();
		Play.Click("UpgradeButton");
		Assert.Equal((1, points - 23), (Stars(MenuElement.Improvements, 1), SaveHelper.GetCurrentPoints()));
		Assert.Equal(InfoStarManager.starLocked, Line("Line1To3"));
		// Improvement 0 already holds one star from Menu, and this loop takes ids 0 to 2 up to
		// three stars each.
		for (int id = 0; id < 3; id++)
		{
			Play.Click("Improvement" + id);
			while (Stars(MenuElement.Improvements, id) < 3) Play.Click("UpgradeButton");
		}
		Assert.Equal("<b>Mastered</b>", Text("ImprovementExtra"));
		// After the mastering, improvement 3 reads 0 (available, not bought) and improvement 4
		// reads -1 (still locked).
		Assert.Equal((0, -1), (Stars(MenuElement.Improvements, 3), Stars(MenuElement.Improvements, 4)));
		Assert.Equal((InfoStarManager.starUnlocked, InfoStarManager.starLocked), (Line("Line1To3"), Line("Line3To4")));
		Play.Click("Improvement3");
		Play.Click("UpgradeButton");
		Assert.Equal(0, Stars(MenuElement.Improvements, 6));
		Assert.Equal(InfoStarManager.starUnlocked, Line("Line3To4"));
		Play.Click("Improvement4");
		Play.Click("UpgradeButton");
		Assert.False(Enabled("UpgradeButton"));
		MenuManager.instance.UpgradeButtonClicked();
		Assert.Equal(1, Stars(MenuElement.Improvements, 4));
		// Seven upgrade stars earn Masterful's first star, new to the player.
		Assert.Equal(1, Stars(MenuElement.Achievements, (int)Achievements.Masterful));
		// The new achievement star is also listed as unseen, which drives the pulsing tab.
		Assert.Contains((int)Achievements.Masterful, SaveHelper.GetUnseenItems(MenuElement.Achievements));
		Play.Click("LevelsTab");
		// Leaving the upgrades tab hides its price and extra text.
		Assert.False(Play.IsShown("Price") || Play.IsShown("ImprovementExtra"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AchievementsShowProgressAndOpeningOneMarksItSeen()
	{
		// Ten removals earn ForJustice's first star; a chain past every goal completes Relentless when the menu loads.
		Menu(2, setup: () => { for (int i = 0; i < 10; i++) SaveHelper.PwnedEnemy(); SaveHelper.ChainPwnedEnemies(40); });
		Play.Wait(0.2f);
		// A scale above 1 means the tab is pulsing, shortly after the menu opens.
		Assert.True(Any("AchievementsTab").transform.localScale.x > 1);
		Play.Click("AchievementsTab", 0.3f);
		Assert.True(Any("Achievement3").transform.localScale.x > 1);
		Play.Click("Achievement0");
		// Two won levels with one star each give 2 of the 9 in the first goal.
		Assert.Equal("Earn stars by winning levels.\n\nProgress: 2 / 9\n", Text("Description"));
		Play.Click("Achievement6");
		Assert.EndsWith("every turn.\n\n\n", Text("Description"));
		Play.Click("Achievement4");
		Assert.EndsWith("one turn.\n\nComplete!\n", Text("Description"));
		Play.Click("Achievement3");
		Assert.Equal("Knock enemy coins out of the fight.\n\nProgress: 10 / 35\n", Text("Description"));
		// Opening the achievements clears every unseen mark.
		Assert.Empty(SaveHelper.GetUnseenItems(MenuElement.Achievements));
		Play.Wait(1);
		// A second later the pulse has stopped and the scale is back to 1, to three decimals.
		Assert.Equal(1, Any("Achievement3").transform.localScale.x, 3);
	}

	[Fact]
	public void TheMenuTutorialWalksANewPlayerThroughAFirstUpgrade()
	{
		Menu(1, tutorial: true);
		Assert.True(Play.IsShown("ImprovementsTabHand"));
		// During the tutorial only the control its hand points at can be used.
		Assert.False(Enabled("InfoTab") || Enabled("Level0") || Enabled("PlayLevelButton"));
		Play.Click("ImprovementsTab");
		Assert.True(Play.IsShown("Improvement0Hand"));
		Assert.False(Enabled("Improvement3"));
		Play.Click("Improvement2");
		Assert.True(Play.IsShown("UpgradeButtonHand"));
		Play.Click("UpgradeButton");
		Assert.Equal(1, Stars(MenuElement.Improvements, 2));
		// The first upgrade ends the tutorial, which turns the other controls back on.
		Assert.Equal(TutorialManager.Tutorial.None, TutorialManager.CURRENT_TUTORIAL);
		Assert.True(Enabled("LevelsTab") && Enabled("InfoTab") && !Play.IsShown("UpgradeButtonHand"));
		Play.Click("LevelsTab");
		Assert.True(Enabled("Level0"));
		// The upgrades still affordable, unseen through the tutorial, make their tab pulse now.
		Play.Wait(0.2f);
		Assert.True(Any("ImprovementsTab").transform.localScale.x > 1);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void RatingIsAskedOnlyWithInternetAndAStore(bool online)
	{
		// The online case needs both a network and an installer name.
		if (online) { Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork); Application.SetInstallerName("com.android.vending"); }
		// The flag is set before Play so the rating dialog is the one that shows.
		Menu(3, setup: () => SaveHelper.hasShownDemoLimits = true);
		Assert.Equal(online, Play.IsShown("RateDialog"));
		if (!online) return;
		Play.Click("RateButton", 0.5f);
		// The store link opens with a delay: it has not opened 0.5 s after the click but has
		// within another second.
		Assert.DoesNotContain("open ", Play.Output.ToString());
		Play.Wait(1);
		Assert.Contains("open https://play.google.com/store/apps", Play.Output.ToString());
		Assert.Equal("Thank you! Your rating helps us a lot.", Text("DialogueText"));
		Assert.True(SaveHelper.hasRespondedToRating && SaveHelper.hasRespondedPositively);
	}

	[Fact]
	public void NoThanksGivesTheFirstThenTheFinalAnswer()
	{
		Application.SetInternetReachability(NetworkReachability.ReachableViaCarrierDataNetwork);
		Application.SetInstallerName("com.amazon.venezia");
		Menu(3, setup: () => SaveHelper.hasShownDemoLimits = true);
		Play.Click("NoThanksButton");
		Assert.Equal("No problem. Maybe another time.", Text("DialogueText"));
		// Winning level 8 and showing the menu again brings the rating question back for its
		// second answer.
		SaveHelper.SetStarsPerItem(MenuElement.Levels, 8, 1);
		MenuManager.Toggle(true);
		Play.Wait(0.2f);
		Play.Click("NoThanksButton");
		Assert.Equal("Understood. We will not ask again.", Text("DialogueText"));
		Assert.True(SaveHelper.hasRespondedPositively);
	}

	[Fact]
	public void TheFullVersionIsSoldOnlyWhenTheStorePays()
	{
		Play.Boot();
		Play.Click("IntroFullVersionButton");
		Assert.Equal("The purchase did not go through: No internet connection.", Text("PurchaseFailureText"));
		// The same button that failed without internet now shows the price.
		Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
		Play.Click("IntroFullVersionButton");
		Assert.Equal("Unlock the full version, with every level, for €1.97.", Text("FullVersionPrice"));
		Assert.False(Play.IsShown("RestoreButton"));
		Play.Click("BuyButton");
		Assert.Equal("The purchase did not go through: The payment was declined.", Text("PurchaseFailureText"));
		Assert.False(SaveHelper.isFullVersion);
		// A restore with nothing ever bought leaves the game in the trial version.
		ConfirmationManager.instance.OnRestorePurchasesButtonClicked();
		Play.Wait(0.5f);
		Assert.False(SaveHelper.isFullVersion || Play.IsShown("PurchaseSuccessDialog"));
		// Only the purchase after this call is approved, and the earlier buy was declined.
		UnityPurchasing.TestApproveNextPurchase();
		Play.Click("IntroFullVersionButton");
		Play.Click("BuyButton");
		Assert.True(SaveHelper.isFullVersion && Play.IsShown("PurchaseSuccessDialog"));
		Assert.False(Play.IsShown("IntroFullVersionButton"));
	}

	[Fact]
	public void EscapeAndMenuKeysOnTheMenu()
	{
		Menu(1);
		Play.Key(KeyCode.Escape);
		Assert.True(Play.IsShown("ExitGameDialog"));
		Play.Key(KeyCode.Escape);
		Assert.False(Play.IsShown("ExitGameDialog"));
		// With this flag on, the Menu key opens the reset dialog instead of the preferences.
		StaticValues.UNLOCK_MODE = true;
		Play.Key(KeyCode.Menu);
		Assert.True(Play.IsShown("ResetDataDialog") && !Play.IsShown("PreferencesDialog"));
		Play.Click("ConfirmResetButton", 2);
		// After the reset the points and last unlocked level are 0 and level 1 is locked again
		// (-1).
		Assert.Equal((0, 0, -1), (SaveHelper.GetCurrentPoints(), SaveHelper.GetLastUnlockedLevel(), Stars(MenuElement.Levels, 1)));
		Assert.True(Play.IsShown("MenuPanel"));
		Play.Key(KeyCode.Escape);
		Play.Click("ConfirmExitGameButton");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void EscapeInALevelOffersTheWayBackToTheMenu()
	{
		Menu(1);
		Play.Click("Level0");
		Play.Click("PlayLevelButton", 3);
		Play.Click("PreferencesButton");
		Assert.True(Play.IsShown("PreferencesDialog"));
		// The first Escape only closes the open dialog, and the second asks whether to leave the
		// level.
		Play.Key(KeyCode.Escape);
		Assert.False(Play.IsShown("PreferencesDialog"));
		Play.Key(KeyCode.Escape);
		Assert.True(Play.IsShown("ExitLevelDialog"));
		Play.Click("ConfirmExitLevelButton", 2);
		// Leaving unloads the level's scenes and keeps only Base.
		Assert.Equal(new[] { "Base" }, SceneManager.LoadedScenes);
		Assert.True(Play.IsShown("MenuPanel"));
	}
}
