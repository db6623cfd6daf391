using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TextTests : IDisposable
{
	static readonly string Shipped = LanguageManager.LanguageDataFolder;

	public void Dispose() { LanguageManager.LanguageDataFolder = Shipped; }

	[Fact]
	public void IntroMenuAndMatchShowOnlyRealTexts()
	{
		Play.Boot();
		Seen = "";
		Play.Click("PlayButton", 6);
		for (int i = 0; i < 20 && !Play.IsShown("MenuPanel"); i++) Try("SkipButton", 1.5f);
		Assert.True(Play.IsShown("MenuPanel"));
		var run = Play.Output.ToString();

		// Levels 0..3 won: every menu window is open, and the menu's own tutorial runs first.
		for (int i = 0; i < 4; i++) SaveHelper.SetStarsPerItem(MenuElement.Levels, i, 3);
		Play.Boot(keepSave: true);
		Play.Click("PlayButton", 3);
		foreach (var name in new[] { "ImprovementsTab", "Improvement0", "UpgradeButton" }) Play.Click(name, 1);
		foreach (var window in new[] { "Improvement", "Achievement", "Info", "Multiplayer", "Level" })
		{
			Try(window + (window == "Info" || window == "Multiplayer" ? "Tab" : "sTab"), 1);
			for (int i = 0; i < 9; i++) Try(window + i, 0.5f);
		}
		Play.Click("FullVersionButton", 1);
		Try("PurchaseFailureOkButton", 0.5f);

		// A match: the team placed, its story line, then the texts of its turns and of its end, as the game calls them.
		Play.Click("Level3", 0.5f);
		Play.Click("PlayLevelButton", 6);
		Play.Click("SmallCoinButton", 1);
		Play.Click("ReadyButton", 3);
		Assert.True(Play.IsShown("InGameUI"));
		foreach (DialogueManager.Feeling f in Enum.GetValues(typeof(DialogueManager.Feeling)))
			foreach (var p in new[] { DialogueManager.Personas.Inscribed, DialogueManager.Personas.UnInscribed })
				DialogueManager.NewDialogue(p, f, Color.white);
		var gameOver = typeof(GameManager).GetMethod("GameOver", BindingFlags.Instance | BindingFlags.NonPublic);
		gameOver.Invoke(GameManager.instance, new object[] { GameManager.teams[1] });
		Play.Wait(1);
		Assert.True(Play.IsShown("DefeatDialog"));
		gameOver.Invoke(GameManager.instance, new object[] { GameManager.teams[0] });
		Play.Wait(1);
		Assert.True(Play.IsShown("VictoryDialog"));
		Play.Click("VictoryMenuButton", 6);
		Assert.True(Play.IsShown("MenuPanel"));

		run += Play.Output.ToString() + Seen;
		Assert.Contains("DialogueText: <i>Long ago", run);
		Assert.Contains("MenuTitle: Achievements", run);
		Assert.Contains("ItemTitle: Multiplayer", run);
		Assert.Contains("DialogueText: In the Dodecagon", run);
		Assert.DoesNotContain("MISSING TRANSLATION", run);
		Assert.DoesNotContain("_0_", run);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void KeywordShowsItsOwnTextInBoldAndItsColour()
	{
		UseLanguages(("en", (k, v) => k == "Keywords.RoyalGuard" ? "Crown Guard" : v));
		Play.Boot();
		Play.Click("PlayButton", 6);
		Play.Click("SkipButton", 4);

		Assert.Contains("DialogueText: <i>Its <b><color=#216D7DFF>Crown Guard</color></b> kept watch", Play.Output.ToString());
	}

	[Fact]
	public void ChosenLanguageChangesTheTextsAndIsKeptForTheNextStart()
	{
		UseLanguages(("en", (k, v) => v), ("de", (k, v) => v == "" ? "" : "DE " + v));
		Play.Boot();
		Assert.Contains("[dropdown LanguageSelector = 1 en]", Engine.Describe());

		Play.Find("LanguageSelector").GetComponent<Dropdown>().value = 0;
		Play.Click("PlayButton", 6);
		Assert.Contains("DialogueText: <i>DE Long ago", Play.Output.ToString());
		Assert.Equal("Flagde", Play.Find("LanguageSelector").GetComponent<Image>().sprite.name);

		Play.Boot(keepSave: true);
		Assert.Contains("[dropdown LanguageSelector = 0 de]", Engine.Describe());
		Play.Click("PlayButton", 6);
		Assert.Contains("DialogueText: <i>DE Long ago", Play.Output.ToString());
		Assert.Empty(Engine.Errors);
	}

	// No saved code: the device's language, if there is one, else English, is stored; an unknown one leaves English loaded;
	// the selector preselects the chosen language, else its first option, and shows the loaded one's flag.
	[Theory]
	[InlineData(null, "fr", "en", "en", "1 en")]
	[InlineData(null, "de", "de", "de", "0 de")]
	[InlineData("xx", "fr", "en", "xx", "0 de")]
	public void StartLoadsTheSavedLanguage(string saved, string device, string loaded, string kept, string selected)
	{
		UseLanguages(("en", (k, v) => v), ("de", (k, v) => "DE " + v));
		var culture = System.Globalization.CultureInfo.CurrentUICulture;
		System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo(device);
		try
		{
			Play.Boot();
			if (saved != null) { PlayerPrefs.SetString("languageCode", saved); Play.Boot(keepSave: true); }
		}
		finally { System.Globalization.CultureInfo.CurrentUICulture = culture; }

		Assert.Equal(loaded, TextManager.languageManager.CurrentlyLoadedCulture.languageCode);
		Assert.Equal((loaded == "en" ? "" : "DE ") + "Levels", TextManager.GetString("MenuManager.Levels"));
		Assert.Equal(kept, PlayerPrefs.GetString("languageCode"));
		Assert.Contains("[dropdown LanguageSelector = " + selected + "]", Engine.Describe());
		Assert.Equal("Flag" + loaded, Play.Find("LanguageSelector").GetComponent<Image>().sprite.name);
	}

	// Missing key: the marker; empty text: no text; placeholders are left for the caller.
	[Theory]
	[InlineData("No.Such.Key", "!MISSING TRANSLATION No.Such.Key!")]
	[InlineData("Dialogue.Story.0.PreGame", "")]
	[InlineData("MenuManager.Improvements.Progress", "_0_ of _1_")]
	public void GetStringReadsTheLoadedLanguage(string key, string expected)
	{
		var own = new Dictionary<string, string> { ["MenuManager.Improvements.Progress"] = "_0_ of _1_" };
		UseLanguages(("en", (k, v) => own.TryGetValue(k, out var o) ? o : v));
		Play.Boot();

		Assert.Equal(expected, TextManager.GetString(key));
	}

	// A tap on the button if it is shown and enabled; what is shown then is kept (texts set while hidden are not printed).
	static string Seen = "";
	static void Try(string name, float then)
	{
		var b = Play.Find(name)?.GetComponent<Button>();
		if (b && b.Click()) { Play.Wait(then); Seen += string.Join("\n", Engine.Describe()); }
	}

	// A language folder of the test's own: one file per language, each text of the shipped English file
	// passed through translate(key, text).
	static void UseLanguages(params (string code, Func<string, string, string> translate)[] languages)
	{
		var folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
		Directory.CreateDirectory(folder);
		foreach (var (code, translate) in languages)
		{
			var doc = XDocument.Load(Path.Combine(Shipped, "Language.en.resx"));
			foreach (var d in doc.Root.Elements("data")) d.Element("value").Value = translate((string)d.Attribute("name"), d.Element("value").Value);
			doc.Save(Path.Combine(folder, "Language." + code + ".resx"));
		}
		LanguageManager.LanguageDataFolder = folder;
	}
}
