// Progress kept across runs, the preferences' switches, and SaveHelper's rules (stars, costs, unlocks, trophy goals).
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SaveTests
{
	[Fact]
	public void ProgressIsKeptFromOneRunToTheNext()
	{
		Play.Boot();
		Assert.Equal(new[] { Application.version }, SaveHelper.previousVersions.list);
		SaveHelper.MarkIntroWatched();
		SaveHelper.SetStarsPerItem(MenuElement.Levels, 0, 2);
		Play.Key(KeyCode.Menu);
		Play.Click("SoundOffButton");
		Play.Click("VibrationOffButton");
		Play.Click("PreferencesOkButton");

		Play.Boot(keepSave: true);

		Assert.Equal(12, SaveHelper.GetCurrentPoints());
		Assert.Equal(2, SaveHelper.GetStarsPerItem(MenuElement.Levels, 0));
		Assert.Equal(1, SaveHelper.GetLastUnlockedLevel());
		Assert.False(SaveHelper.SOUND_ON);
		Assert.False(SaveHelper.VIBRATION_ON);
		Assert.Equal(0, AudioListener.volume);
		Assert.Single(SaveHelper.previousVersions.list);
		Play.Click("PlayButton", 3);
		Assert.Contains("Points: 12", Engine.Describe());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void VibrationSwitchSavesRefreshesAndVibratesOnlyWhenTurnedOn()
	{
		Play.Boot();
		var log = Engine.Log;
		Engine.Log = new StringWriter();
		try
		{
			Play.Key(KeyCode.Menu);
			Assert.True(Play.IsShown("PreferencesDialog"));
			Assert.False(Play.IsShown("VibrationOnButton"));

			Play.Click("VibrationOffButton");
			Assert.False(SaveHelper.VIBRATION_ON);
			Assert.Contains("<vibrationOn>false</vibrationOn>", PlayerPrefs.GetString("SaveInfo"));
			Assert.True(Play.IsShown("VibrationOnButton"));
			Assert.False(Play.IsShown("VibrationOffButton"));
			Assert.DoesNotContain("Vibrate", Engine.Log.ToString());

			Play.Click("VibrationOnButton");
			Assert.True(SaveHelper.VIBRATION_ON);
			Assert.Contains("<vibrationOn>true</vibrationOn>", PlayerPrefs.GetString("SaveInfo"));
			Assert.True(Play.IsShown("VibrationOffButton"));
			Assert.False(Play.IsShown("VibrationOnButton"));
			Assert.Contains("Vibrate 25 ms", Engine.Log.ToString());
		}
		finally { Engine.Log = log; }
		Assert.Empty(Engine.Errors);
	}

	// Cancel puts back the settings the panel opened with; OK keeps the changes.
	[Theory]
	[InlineData("PreferencesCancelButton", true)]
	[InlineData("PreferencesOkButton", false)]
	public void PreferencesPanelKeepsOrUndoesItsChanges(string close, bool soundAfter)
	{
		Play.Boot();
		Play.Key(KeyCode.Menu);
		Play.Click("SoundOffButton");
		Assert.Equal(0, AudioListener.volume);
		Play.Click(close);
		Assert.False(Play.IsShown("PreferencesDialog"));
		Assert.Equal(soundAfter, SaveHelper.SOUND_ON);
		Assert.Equal(soundAfter ? 1 : 0, AudioListener.volume);
	}

	// A new version keeps the save and adds itself to the versions; only a save older than version tracking
	// (none recorded) is taken to the full version.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void NewVersionKeepsTheSave(bool saveOlderThanVersions)
	{
		string version = Application.version;
		try
		{
			Play.Boot();
			SaveHelper.AwardExtraPoints(40);
			if (saveOlderThanVersions) PlayerPrefs.DeleteKey("SaveInfo_PreviousVersions");
			Application.SetVersion(version + ".1");

			Play.Boot(keepSave: true);

			Assert.Equal(40, SaveHelper.GetCurrentPoints());
			Assert.Equal(saveOlderThanVersions, SaveHelper.isFullVersion);
			Assert.Equal(saveOlderThanVersions ? new[] { version + ".1" } : new[] { version, version + ".1" }, SaveHelper.previousVersions.list);
			// The menu's preview, filled in behind the intro screen, is not shown.
			Assert.DoesNotContain("+ PreviewIcon", Play.Output.ToString());
		}
		finally { Application.SetVersion(version); }
	}

	// Level stars pay their steps (later levels more), unlock the next level and count toward Veteran;
	// fewer stars than held change nothing, more than three are capped.
	[Theory]
	[InlineData(0, 3, 21, 1)]
	[InlineData(8, 2, 36, 8)]
	public void LevelStarsPayUnlockAndCount(int level, int stars, int points, int lastUnlocked)
	{
		Play.Boot();
		SaveHelper.SetStarsPerItem(MenuElement.Levels, level, stars);
		Assert.Equal(points, SaveHelper.GetCurrentPoints());
		Assert.Equal(lastUnlocked, SaveHelper.GetLastUnlockedLevel());
		Assert.Equal("Progress: " + stars + " / 9", SaveHelper.GetTrophyProgress((int)Achievements.Veteran));

		SaveHelper.SetStarsPerItem(MenuElement.Levels, level, stars - 1);
		Assert.Equal(points, SaveHelper.GetCurrentPoints());
		SaveHelper.SetStarsPerItem(MenuElement.Levels, level, 5);
		Assert.Equal(3, SaveHelper.GetStarsPerItem(MenuElement.Levels, level));
		Assert.Null(SaveHelper.SetStarsPerItem(MenuElement.Levels, SaveInfo.MAX_ITEMS, 1));
	}

	// Upgrades bought a star at a time, as the menu does: each costs its step, a maxed one costs nothing
	// more and unlocks the next tier (0..2 unlock 3; 3, a single star priced 2+3+4 steps, unlocks 4..6).
	[Fact]
	public void UpgradeCostsAndUnlocks()
	{
		Play.Boot();
		Assert.Equal(new[] { 23, 102, 45 }, new[] { SaveHelper.GetImprovementCost(0), SaveHelper.GetImprovementCost(3), SaveHelper.GetImprovementCost(4) });
		Assert.Empty(SaveHelper.GetUnseenItems(MenuElement.Improvements));
		SaveHelper.GetRich();
		Assert.Equal(new[] { 0, 1, 2 }, SaveHelper.GetUnseenItems(MenuElement.Improvements));

		Assert.Empty(Buy(0));
		Assert.Equal(34, SaveHelper.GetImprovementCost(0));
		Assert.Empty(Buy(0));
		Assert.Equal(-1, SaveHelper.GetStarsPerItem(MenuElement.Improvements, 3));
		Assert.Equal(new[] { 3 }, Buy(0));
		Assert.Equal(300 - 23 - 34 - 45, SaveHelper.GetCurrentPoints());
		Assert.Equal(0, SaveHelper.GetImprovementCost(0));
		Assert.False(SaveHelper.IncrementStarsPerItem(MenuElement.Improvements, 0));

		Assert.Equal(new[] { 4, 5, 6 }, Buy(3));
		Assert.Equal(198 - 102, SaveHelper.GetCurrentPoints());
		Assert.Equal(0, SaveHelper.GetStarsPerItem(MenuElement.Improvements, 6));
		Assert.Equal(-1, SaveHelper.GetStarsPerItem(MenuElement.Improvements, 7));
		Assert.Equal("Progress: 4 / 7", SaveHelper.GetTrophyProgress((int)Achievements.Masterful));
		// Upgrades are flagged only once every available one is affordable (4..6 cost 45, then 4 costs 68).
		Assert.Equal(new[] { 1, 2, 4, 5, 6 }, SaveHelper.GetUnseenItems(MenuElement.Improvements));
		Buy(4);
		Assert.Equal(51, SaveHelper.GetCurrentPoints());
		Assert.Empty(SaveHelper.GetUnseenItems(MenuElement.Improvements));
	}

	static int[] Buy(int id) { return SaveHelper.SetStarsPerItem(MenuElement.Improvements, id, SaveHelper.GetStarsPerItem(MenuElement.Improvements, id) + 1); }

	// A goal reached gives one star at once (flagged until seen, counted for OverAchiever); goals passed
	// several at a time give the rest through CheckTrophies; single-star trophies show no progress.
	[Fact]
	public void TrophyGoals()
	{
		Play.Boot();
		for (int i = 1; i < 10; i++) Assert.False(SaveHelper.PwnedEnemy());
		Assert.True(SaveHelper.PwnedEnemy());
		Assert.Equal("Progress: 10 / 35", SaveHelper.GetTrophyProgress((int)Achievements.ForJustice));
		Assert.Equal(new[] { (int)Achievements.ForJustice }, SaveHelper.GetUnseenItems(MenuElement.Achievements));
		SaveHelper.SawUpdate(MenuElement.Achievements, (int)Achievements.ForJustice);
		Assert.Empty(SaveHelper.GetUnseenItems(MenuElement.Achievements));
		Assert.Equal("Progress: 1 / 6", SaveHelper.GetTrophyProgress((int)Achievements.OverAchiever));

		Assert.True(SaveHelper.ChainPwnedEnemies(40));
		Assert.Equal(1, SaveHelper.GetStarsPerItem(MenuElement.Achievements, (int)Achievements.Relentless));
		bool[] leveledUp = SaveHelper.CheckTrophies();
		Assert.True(leveledUp[(int)Achievements.Relentless]);
		Assert.False(leveledUp[(int)Achievements.ForJustice]);
		Assert.Equal("Complete!", SaveHelper.GetTrophyProgress((int)Achievements.Relentless));

		Assert.Equal("", SaveHelper.GetTrophyProgress((int)Achievements.ISeeYou));
		SaveHelper.SetStarsPerItem(MenuElement.Achievements, (int)Achievements.ISeeYou, 3);
		Assert.Equal(1, SaveHelper.GetStarsPerItem(MenuElement.Achievements, (int)Achievements.ISeeYou));
		Assert.Equal("Complete!", SaveHelper.GetTrophyProgress((int)Achievements.ISeeYou));
	}
}
