/*
 * Drives the boot scene, the intro and outro stories, the ten-finger unlock gesture, the link and
 * authenticate buttons, the congratulations dialog and the pooled audio through the Play and
 * Engine harness, and checks what each shows and plays. Story playback is stepped frame by frame
 * by SkipThrough, which records each distinct dialogue line and taps the skip button once per
 * line. Add keeps only changes, so the recorded pictures, clips and mixer snapshots read as
 * sequences. StartLevel and Win set up a finished match from a save with every level open before
 * returning to the menu. WatchedIntro boots twice so the second boot reads the intro-watched mark
 * from the kept save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lean;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

public class IntroOutroTests
{
	/// <summary>
	/// One frame at 30 frames per second, about 0.0333 s; SkipThrough advances by it and counts it
	/// against its limit, so a limit of 200 allows about 6000 frames.
	/// </summary>
	const float Step = 1f / 30f;

	[Fact]
	public void IntroScreenLoopsItsMusicAndShowsTheLanguageSelectorButNoAuthenticateButton()
	{
		Play.Boot();
		var music = IntroUIManager.instance.GetComponent<AudioSource>();
		Play.Wait(5); // longer than the 4 s clip

		Assert.Equal("IntroPrePlay", music.clip.name);
		Assert.True(music.isPlaying && music.loop);
		// Compared to three decimal places.
		Assert.Equal(0.8f, music.volume, 3);
		Assert.Contains("[dropdown LanguageSelector = 0 en]", Engine.Describe());
		Assert.False(Play.IsShown("AuthenticateButton"));
		Assert.False(Play.IsShown("Cinema"));
		Assert.True(IntroUIManager.instance.introBackground.activeInHierarchy);
	}

	[Fact]
	public void PlayTellsTheStoryOnceThenGoesStraightToTheMenu()
	{
		Play.Boot();
		var intro = IntroUIManager.instance;
		var music = intro.GetComponent<AudioSource>();
		var bar = DialogueManager.instance.dialogueLoadingBar.GetComponent<Image>();
		List<string> pictures = new List<string>(), clips = new List<string>(), snapshots = new List<string>();
		// -1 marks the loading bar as not yet seen; its fill on the first frame it shows is kept
		// in firstFill, and maxFill tracks the highest fill.
		float firstFill = -1, maxFill = 0;
		Play.Click("PlayButton");
		Assert.False(Play.IsShown("LoadingBar"));

		// Runs for up to 200 s until the menu shows; each frame records the cinema sprite ("-"
		// while hidden), the music clip and the mixer snapshot, each only when it changes.
		var lines = SkipThrough(() => Play.IsShown("MenuPanel"), 200, () =>
		{
			Add(pictures, Play.IsShown("Cinema") ? intro.cinema.sprite.name : "-");
			Add(clips, music.clip.name);
			Add(snapshots, AudioMixerSnapshot.current.name);
			if (Play.IsShown("LoadingBar")) { if (firstFill < 0) firstFill = bar.fillAmount; maxFill = Math.Max(maxFill, bar.fillAmount); }
		});

		// Sixteen lines, 00 to 15, each in the italic tags the dialogue window adds; D2 pads the
		// index, so 3 becomes "03".
		Assert.Equal(Enumerable.Range(0, 16).Select(i => "<i>" + TextManager.GetString("IntroUIManager.Story." + i.ToString("D2")) + "</i>"), lines);
		// "Black" appears twice because Add drops only consecutive repeats; "-" at both ends is
		// the cinema hidden before and after the story.
		Assert.Equal(new[] { "-", "Black", "Faerul", "RoyalGuard", "Advisor", "AdvisorMetamorphosis", "RoyalGuardCoin", "Men", "MenCoins", "Black", "-" }, pictures);
		Assert.Equal(new[] { "IntroPrePlay", "IntroLoop", "IntroPart1", "IntroPart2", "IntroPart3", "IntroLoop" }, clips);
		Assert.Equal(new[] { "Normal", "Story", "Normal" }, snapshots);
		Assert.InRange(firstFill, 0, 0.05f);
		Assert.Equal(1, maxFill);
		Assert.True(SaveHelper.hasWatchedIntro);
		Assert.False(Play.IsShown("IntroPanel") || Play.IsShown("SkipButton") || Play.IsShown("LoadingBar"));
		Assert.False(intro.introBackground.activeInHierarchy);

		// A fresh boot on the kept save: with the intro watched, Play leads to the menu and no
		// dialogue text is written.
		Play.Boot(keepSave: true);
		Play.Click("PlayButton", 1.5f);
		Assert.True(Play.IsShown("MenuPanel"));
		Assert.DoesNotContain("DialogueText", Play.Output.ToString());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TenFingerSealUnlocksAndAHeldFingerEndsTheStory()
	{
		WatchedIntro();
		// Two groups of five fingers, each held 0.6 s and lifted together, make the ten that break
		// the seal.
		Hold(5, 0.6f);
		Hold(5, 0.6f);
		Assert.True(StaticValues.UNLOCK_MODE);
		Assert.Contains("DialogueText:   10-Pronged Seal broken!", Play.Output.ToString());

		// Unlock mode tells the watched story again; a held finger ends it.
		Play.Click("PlayButton", 5);
		Assert.Contains(TextManager.GetString("IntroUIManager.Story.00"), DialogueManager.instance.dialogueText.text);
		// One finger held 0.6 s, then 1.5 s for the menu to show.
		Hold(1, 0.6f, then: 1.5f);
		Assert.True(Play.IsShown("MenuPanel"));
		Assert.False(Play.IsShown("IntroPanel"));
	}

	[Theory]
	[InlineData(1, 10, 0.6f)] // one finger at a time counts nothing
	[InlineData(2, 4, 0.6f)]  // eight in all
	[InlineData(5, 2, 0.1f)]  // taps, not held
	public void SealNeedsTenHeldFingersReleasedInGroups(int fingers, int times, float hold)
	{
		Play.Boot();
		for (int i = 0; i < times; i++) Hold(fingers, hold);
		Assert.False(StaticValues.UNLOCK_MODE);
		Assert.DoesNotContain("Seal", Play.Output.ToString());
	}

	[Fact]
	public void LinkButtonsOpenTheirAddressAfterASecondAndIgnoreTapsMeanwhile()
	{
		Play.Boot();
		var names = new[] { "Facebook", "Twitter", "GooglePlus", "Website" };
		var urls = new[] { "https://www.facebook.com/", "https://twitter.com/", "https://plus.google.com/", "https://example.org/studio" };
		for (int i = 0; i < 4; i++)
		{
			// Clears the captured output so only this round's "open" lines are checked.
			Play.Output.GetStringBuilder().Clear();
			Play.Click(names[i] + "Button", 0.5f);
			// Taps the next button, wrapping from the last to the first through % 4; 0.9 s after
			// the first click nothing has opened yet.
			Play.Click(names[(i + 1) % 4] + "Button", 0.4f);
			Assert.DoesNotContain("open", Play.Output.ToString());
			Play.Wait(0.2f);
			// Only the first button's address opened, once: the second tap was ignored.
			Assert.Equal(new[] { "open " + urls[i] }, Play.Output.ToString().Split('\n').Where(l => l.StartsWith("open")).Select(l => l.Trim()));
		}
	}

	[Fact]
	public void AuthenticateLocksBothButtonsUntilTheAttemptIsReported()
	{
		Play.Boot();
		var intro = IntroUIManager.instance;
		var auth = intro.authenticateButton.GetComponent<Button>();
		intro.Authenticate();
		Assert.False(auth.interactable);
		// Play.Click throws here, so Play is locked along with the authenticate button.
		Assert.Throws<InvalidOperationException>(() => Play.Click("PlayButton"));
		// A failed attempt makes the authenticate button interactable again but leaves it hidden.
		intro.AuthenticateAttempted(false);
		Assert.True(auth.interactable);
		Assert.False(Play.IsShown("AuthenticateButton"));
		intro.Authenticate();
		// A successful attempt leaves the button locked and hidden, and Play goes on to the
		// intro's cinema.
		intro.AuthenticateAttempted(true);
		Assert.False(auth.interactable);
		Assert.False(Play.IsShown("AuthenticateButton"));
		Play.Click("PlayButton", 1.5f);
		Assert.True(Play.IsShown("Cinema"));
	}

	[Fact]
	public void CongratsShowsOnTheIntroUntilChecked()
	{
		Play.Boot();
		SaveHelper.SetStarsPerItem(MenuElement.Achievements, 2, 3);
		// "Base" loaded again, as returning from a match does, with the progress in memory.
		UnityEngine.SceneManagement.SceneManager.LoadScene("Base");
		Play.Wait(0.5f);
		Assert.True(Play.IsShown("CongratsDialog"));
		Play.Click("CongratsOkButton");
		Assert.False(Play.IsShown("CongratsDialog"));
		// OK records the message as seen, so the next load of "Base" shows no dialog.
		Assert.True(SaveHelper.hasSeenCongratsMessage);
		UnityEngine.SceneManagement.SceneManager.LoadScene("Base");
		Play.Wait(0.5f);
		Assert.False(Play.IsShown("CongratsDialog"));
	}

	// Level 8 won (Win sets the winner; the match is not played out): the outro's story lines, then its credits,
	// which cannot be skipped; then the Levels window, and a second win goes straight to the menu.
	[Fact]
	public void WinningLevelEightPlaysTheOutroOnce()
	{
		StartLevel(8);
		Win(true);
		var credits = new List<string>();
		var outro = OutroUIManager.instance;
		bool skipInCredits = false;
		// Ends when the outro manager is gone (Unity's destroyed-object check is false), or after
		// 300 s.
		var lines = SkipThrough(() => !outro, 300, () =>
		{
			if (outro && Play.IsShown("Credits")) Add(credits, outro.creditsText.text);
			// Latches true if the skip button shows on any frame after the first non-empty credits
			// text.
			skipInCredits |= credits.Any(c => c != "") && Play.IsShown("SkipButton");
		});

		Assert.Equal(Enumerable.Range(0, 9).Select(i => "<i>" + TextManager.GetString("Outro.StoryCredits." + i.ToString("D2")) + "</i>"), lines);
		Assert.Equal(Enumerable.Range(9, 8).Select(i => TextManager.GetString("Outro.StoryCredits." + i.ToString("D2"))), credits.Where(c => c != ""));
		Assert.False(skipInCredits);
		Play.Wait(0.5f);
		Assert.True(SaveHelper.hasWatchedOutro);
		Assert.Equal(MenuElement.Levels, MenuManager.currentElement);
		Assert.True(Play.IsShown("MenuPanel") && Play.IsShown("LevelsWindow"));
		Assert.False(Play.IsShown("IntroPanel") || Play.IsShown("OutroPanel"));
		Assert.Equal("Normal", AudioMixerSnapshot.current.name);

		// fresh is false, so the level is started from the Levels window the outro left showing;
		// with the outro watched, this win goes straight to the menu.
		StartLevel(8, fresh: false);
		Win(true);
		Play.Wait(1.5f);
		Assert.False(Play.IsShown("OutroPanel"));
		Assert.True(Play.IsShown("MenuPanel"));
		Assert.Empty(Engine.Errors);
	}

	[Theory]
	[InlineData(8, false, false, false)] // the computer won
	[InlineData(7, true, false, false)]  // not the last level
	[InlineData(8, true, true, true)]    // watched, but unlock mode shows it again
	public void ReturnToMenuPlaysTheOutroOnlyAfterWinningLevelEight(int level, bool playerWins, bool watchedUnlocked, bool outro)
	{
		StartLevel(level);
		// Set after the level has started, so only the outro's choice depends on them.
		if (watchedUnlocked) { SaveHelper.MarkOutroWatched(); StaticValues.UNLOCK_MODE = true; }
		Win(playerWins);
		Play.Wait(2);
		Assert.Equal(outro, Play.IsShown("OutroPanel"));
		// The menu shows exactly when the outro does not.
		Assert.Equal(!outro, Play.IsShown("MenuPanel"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void HeldFingerEndsTheOutroOnlyInUnlockMode(bool unlocked)
	{
		StartLevel(8);
		// Set before Win, so an unlocked run wins by a held finger and the victory dialog's menu
		// button.
		StaticValues.UNLOCK_MODE = unlocked;
		Win(true);
		Play.Wait(6); // the music's fade in; then the outro listens to fingers
		Hold(1, 0.6f, then: 2);
		Assert.Equal(unlocked, SaveHelper.hasWatchedOutro);
		Assert.Equal(unlocked, Play.IsShown("MenuPanel"));
		Assert.Equal(!unlocked, Play.IsShown("OutroPanel"));
	}

	[Fact]
	public void AudioPoolOfTwentyQueuesFadesAndSwitchesSnapshots()
	{
		Play.Boot();
		var sources = AudioManager.instance.GetComponentsInChildren<AudioSource>();
		Assert.Equal(20, sources.Length);
		// Twenty half-volume ChargeLoop requests fill the pool; the Fire request queues behind
		// them.
		for (int i = 0; i < 20; i++) AudioManager.PlayClip(AudioManager.AudioClips.ChargeLoop, 0.5f);
		AudioManager.PlayClipAtPoint(AudioManager.AudioClips.Fire, new Vector3(1, 0, 2), 0.5f);
		Play.Wait(1.6f); // two frames a request: all 20 busy, the 21st waits for a free source
		Assert.Equal(20, sources.Count(s => s.isPlaying && s.clip.name == "ChargeLoop" && s.volume == 0.5f && s.spatialBlend == 0));
		Play.Wait(0.8f); // the first ChargeLoop (2 s) has ended
		// Fire took the first source freed; it sits at the requested point and is fully 3D
		// (spatialBlend 1), while PlayClip's sources stay 2D.
		var fire = sources.Single(s => s.isPlaying && s.clip.name == "Fire");
		Assert.Equal(new Vector3(1, 0, 2), fire.transform.position);
		Assert.Equal(1, fire.spatialBlend);

		// KillAll is private and static, so it is called by reflection with no arguments.
		typeof(AudioManager).GetMethod("KillAll", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		Play.Wait(0.5f);
		// Halfway through, the sources still playing have faded from 0.5 to between 0.1 and 0.45.
		Assert.All(sources.Where(s => s.isPlaying), s => Assert.InRange(s.volume, 0.1f, 0.45f));
		Play.Wait(0.6f);
		// After 1.1 s in all, every source has stopped and its volume is back at 1.
		Assert.All(sources, s => Assert.True(!s.isPlaying && s.volume == 1));

		var seen = new List<string>();
		foreach (var step in new Action[] { () => AudioManager.ToggleStory(true), () => AudioManager.TogglePause(true), () => AudioManager.TogglePause(false),
			() => AudioManager.ToggleStory(false), () => AudioManager.TogglePause(true), () => AudioManager.TogglePause(false) })
		{ step(); seen.Add(AudioMixerSnapshot.current.name); }
		// Unpausing returns to the snapshot in force before the pause: Story during the story,
		// Normal after it.
		Assert.Equal(new[] { "Story", "Paused", "Story", "Normal", "Paused", "Normal" }, seen);
	}

	// Plays until done, tapping the skip button once a new line as soon as it can; the lines shown, in order.
	static List<string> SkipThrough(Func<bool> done, float max, Action frame = null)
	{
		var lines = new List<string>();
		// The text last tapped for, so each line gets at most one skip tap.
		string tapped = null;
		for (float t = 0; t < max && !done(); t += Step)
		{
			Engine.Frame(Step);
			frame?.Invoke();
			// Frames without a dialogue manager or a shown window record nothing.
			if (!DialogueManager.instance || !Play.IsShown("DialogueWindow")) continue;
			string text = DialogueManager.instance.dialogueText.text;
			Add(lines, text);
			// If the skip button is missing or the click fails, the comparison with true is false,
			// so tapped is unchanged and the tap is tried again next frame.
			if (text != tapped && Play.Find("SkipButton")?.GetComponent<Button>().Click() == true) tapped = text;
		}
		return lines;
	}

	/// <summary>
	/// LastOrDefault gives null on an empty list, so the first non-null value is always added; a
	/// null value on an empty list is not.
	/// </summary>
	static void Add(List<string> list, string value) { if (list.LastOrDefault() != value) list.Add(value); }

	// Fingers put down together, held, then lifted together.
	static void Hold(int fingers, float seconds, float then = 0.2f)
	{
		// Fingers are 20 px apart from x = 600 on y = 360, so five fingers are at 600, 620, 640,
		// 660 and 680.
		for (int i = 0; i < fingers; i++) LeanTouch.HostDown(i, new Vector2(600 + 20 * i, 360));
		Play.Wait(seconds);
		for (int i = 0; i < fingers; i++) LeanTouch.HostUp(i);
		Play.Wait(then);
	}

	static void WatchedIntro()
	{
		Play.Boot();
		SaveHelper.MarkIntroWatched();
		Play.Boot(keepSave: true);
	}

	// The full version bought, every level open and the intro watched; the level started from the menu.
	static void StartLevel(int id, bool fresh = true)
	{
		if (fresh)
		{
			WatchedIntro();
			// With the full version and every level open, any level id can be clicked from the
			// Levels window.
			SaveHelper.isFullVersion = true;
			SaveHelper.MaxLevels();
			Play.Click("PlayButton", 1.5f);
		}
		Play.Click("Level" + id);
		Play.Click("PlayLevelButton", 2);
		// Checks that the match loaded the requested level.
		Assert.Equal(id, GameManager.instance.levelId);
	}

	// The end of the match: in unlock mode the game's own win (a held finger), then the victory dialog's menu button;
	// otherwise the state a finished match leaves (its winner), then the return to the menu.
	static void Win(bool player)
	{
		// return skips setting the winner, because the held finger has already won the match.
		if (player && StaticValues.UNLOCK_MODE) { Hold(1, 0.6f); Play.Click("VictoryMenuButton"); return; }
		// The first team whose isPlayer matches; Win(false) picks the first computer team.
		GameManager.winner = GameManager.teams.First(t => t.isPlayer == player);
		ConfirmationManager.instance.OnReturnToMenuButtonClicked();
	}
}
