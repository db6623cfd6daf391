// The "Base" scene: the objects the game's managers live on, their UI (blank placeholders for art and layout)
// and each button wired to the game method the scene calls.
using System;
using System.Collections.Generic;
using System.IO;
using Lean;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class Start
{
	static void BuildBase()
	{
		// Managers that need no UI; TextManager first, since the others ask it for texts when they start.
		var text = Obj("TextManager", null).AddComponent<TextManager>();
		// A flag (blank placeholder) for each language file found, for the intro's language selector.
		text.languages = new List<TextManager.LanguageCodeFlag>();
		if (Directory.Exists(LanguageManager.LanguageDataFolder))
			foreach (var file in Directory.GetFiles(LanguageManager.LanguageDataFolder, "Language.*.resx"))
			{
				string code = Path.GetFileName(file).Split('.')[1];
				text.languages.Add(new TextManager.LanguageCodeFlag(Blank("Flag" + code), code));
			}
		BuildAudioManager();
		BuildResourceManager();
		// Kept across loads once made (the game marks them DontDestroyOnLoad), so a reloaded "Base" adds no copy.
		if (!UnityEngine.Object.FindObjectOfType<IAPManager>()) Obj("IAPManager", null).AddComponent<IAPManager>();
		if (!UnityEngine.Object.FindObjectOfType<LeanTouch>()) UnityEngine.Object.DontDestroyOnLoad(Obj("LeanTouch", null, typeof(LeanTouch)));
		if (!UnityEngine.Object.FindObjectOfType<UnityStandardAssets.Network.LobbyManager>()) BuildLobby();
		Obj("EventSystemChecker", null, typeof(EventSystemChecker));
		BuildCamera();

		var canvas = Ui("Canvas", null, typeof(Canvas)).transform;
		BuildDialogue(canvas);
		BuildConfirmation(canvas);
		BuildMenu(canvas);
		var input = BuildInGame(canvas);
		var preGame = BuildPreGame(canvas);
		BuildIntro(canvas);
		BuildOutro(canvas);
		var hand = Ui("MagicHand", canvas).AddComponent<MagicHand>();
		hand.t = hand.GetComponent<RectTransform>();

		// The tutorial points at these: the coin's place on screen, the Strength, Fire and Play buttons.
		var tutorial = Obj("TutorialManager", null).AddComponent<TutorialManager>();
		Set(tutorial, "coinPosition", Ui("CoinPosition", input.inGameUI.transform).GetComponent<RectTransform>());
		Set(tutorial, "powerUpStrength", input.powerUpButtons[0].GetComponent<RectTransform>());
		Set(tutorial, "fireButton", input.buttonFire.GetComponent<RectTransform>());
		Set(tutorial, "playButton", preGame.Find("ReadyButton").GetComponent<RectTransform>());
		Set(tutorial, "confirmButton", preGame.Find("ConfirmButton").GetComponent<RectTransform>());
		// Where they stand on screen (pixels): the selected coin in the third-person view, Strength above it, Fire and
		// Play at the bottom right.
		input.inGameUI.transform.Find("CoinPosition").localPosition = new Vector3(640, 336, 0);
		input.powerUpButtons[0].transform.localPosition = new Vector3(560, 460, 0);
		input.buttonFire.transform.localPosition = new Vector3(1150, 110, 0);
		preGame.Find("ReadyButton").localPosition = new Vector3(1150, 80, 0);
		var arrows = Obj("PointingArrows", null, typeof(RectTransform), typeof(Canvas));
		Arrow("ArrowLeft", arrows.transform, Direction_2D.Left);
		Arrow("ArrowRight", arrows.transform, Direction_2D.Right);
		tutorial.pointingArrows = arrows.GetComponent<Canvas>();
	}

	static void BuildAudioManager()
	{
		var audio = Obj("AudioManager", null).AddComponent<AudioManager>();
		var clips = new AudioClip[(int)AudioManager.AudioClips.NUM_CLIPS];
		for (int i = 0; i < clips.Length; i++) clips[i] = Resources.Load<AudioClip>(((AudioManager.AudioClips)i).ToString());
		audio.audioClips = clips;
		audio.coinInWaterClips = new List<AudioClip> { Resources.Load<AudioClip>("CoinInWater0"), Resources.Load<AudioClip>("CoinInWater1") };
		Set(audio, "_SFX_AudioMixerGroup", new AudioMixerGroup { name = "SFX" });
		Set(audio, "_MUSIC_AudioMixerGroup", new AudioMixerGroup { name = "Music" });
		Set(audio, "normalSnapshot", new AudioMixerSnapshot { name = "Normal" });
		Set(audio, "storySnapshot", new AudioMixerSnapshot { name = "Story" });
		Set(audio, "pausedSnapshot", new AudioMixerSnapshot { name = "Paused" });
	}

	static void BuildResourceManager()
	{
		var rm = Obj("ResourceManager", null).AddComponent<ResourceManager>();
		rm.prefabs = new ResourceManager.MultiDimensionalGO[(int)ResourceManager.Prefabs.NUM_PREFABS];
		for (int p = 0; p < rm.prefabs.Length; p++)
		{
			var prefab = (ResourceManager.Prefabs)p;
			var slot = rm.prefabs[p] = new ResourceManager.MultiDimensionalGO((int)Coin.Size.NUM_SIZES);
			if (!ResourceManager.IsMultiSize(prefab)) { slot.gameObjects[0] = Resources.Load<GameObject>(prefab.ToString()); continue; }
			for (int s = 0; s < (int)Coin.Size.NUM_SIZES; s++) slot.gameObjects[s] = Resources.Load<GameObject>(prefab.ToString() + (Coin.Size)s);
		}
	}

	// The camera rig: the main camera and the line-of-sight boxes that hide what stands between it and the coin.
	// The curves keep the camera looking at its target: depth = -height / tan(tilt).
	static void BuildCamera()
	{
		var rig = Obj("CameraManager", null);
		var cam = Obj("Main Camera", rig.transform, new Vector3(0, 3.6f, -0.3f), Vector3.one, typeof(Camera), typeof(AudioListener));
		cam.transform.localRotation = Quaternion.Euler(85, 0, 0);
		cam.tag = "MainCamera";
		// The line-of-sight boxes are left out of taps and placement checks ("Ignore Raycast").
		var los = Obj("LosChecker", rig.transform);
		var losIn = Obj("LosIn", los.transform, typeof(BoxCollider));
		var losOut = Obj("LosOut", los.transform, typeof(BoxCollider));
		losIn.layer = losOut.layer = IgnoreRaycastLayer;
		var manager = rig.AddComponent<CameraManager>();
		Set(manager, "losColliderIn", losIn.GetComponent<Collider>());
		Set(manager, "losColliderOut", losOut.GetComponent<Collider>());
		manager.cameraMode = CameraMode.Overview;
		manager.curves = new CameraCurves[Enum.GetNames(typeof(CameraMode)).Length];
		manager.curves[(int)CameraMode.ThirdPerson] = new CameraCurves { curveY = Curve(0.6f, 3), curveZ = Curve(-3.4f, -3.6f), curveTilt = Curve(10, 40) };
		manager.curves[(int)CameraMode.Overview] = new CameraCurves { curveY = Curve(5, 12), curveZ = Curve(-2.9f, -1), curveTilt = Curve(60, 85) };
	}

	static void BuildDialogue(Transform canvas)
	{
		var dialogue = Ui("Dialogue", canvas).AddComponent<DialogueManager>();
		dialogue.window = Group("DialogueWindow", dialogue.transform, false);
		dialogue.window.gameObject.AddComponent<VerticalLayoutGroup>();
		dialogue.portraitImage = Image("Portrait", dialogue.window.transform);
		dialogue.portraitImage.gameObject.AddComponent<LayoutElement>();
		dialogue.dialogueText = Text("DialogueText", dialogue.window.transform);
		// The skip button's listener is added by DialogueManager itself (SkipDialogue).
		dialogue.dialogueSkipButton = GroupButton("SkipButton", dialogue.transform, null, false);
		dialogue.dialogueLoadingBar = Group("LoadingBar", dialogue.transform, false);
		dialogue.dialogueLoadingBar.gameObject.AddComponent<UICircularFill>();
		foreach (DialogueManager.Personas p in Enum.GetValues(typeof(DialogueManager.Personas)))
			if (p != DialogueManager.Personas.Empty) dialogue.portraits[p] = Blank("Portrait" + p);
	}

	static void BuildConfirmation(Transform canvas)
	{
		var root = Ui("Confirmation", canvas);
		root.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>("VictoryMusic");
		var c = root.AddComponent<ConfirmationManager>();
		var t = root.transform;
		var bg = Image("DialogBackground", t);
		bg.enabled = false;
		Set(c, "background", bg);
		UnityEngine.Events.UnityAction hide = c._HideMenus;

		var d = Dialog(c, "exitLevel", "ExitLevelDialog", t);
		Button("ConfirmExitLevelButton", d, c.OnReturnToMenuButtonClicked);
		Button("CancelExitLevelButton", d, hide);

		d = Dialog(c, "gameOverWon", "VictoryDialog", t);
		Set(c, "victoryNormalText", Text("VictoryTitle", d, "Victory!"));
		// Shown instead of the title only with several players (the game switches the two).
		var multiplayerTitle = Text("VictoryTitleMultiplayer", d);
		multiplayerTitle.enabled = false;
		Set(c, "victoryMultiplayerText", multiplayerTitle);
		Set(c, "starManagerTime", Stars("TimeStars", d));
		Set(c, "starManagerLosses", Stars("LossesStars", d));
		Set(c, "starManagerOverall", Stars("OverallStars", d));
		Set(c, "rewardsVictoryText", Text("VictoryRewards", d));
		Button("VictoryMenuButton", d, c.OnReturnToMenuButtonClicked);

		d = Dialog(c, "gameOverLost", "DefeatDialog", t);
		Text("DefeatTitle", d, "Defeat");
		Set(c, "rewardsDefeatText", Text("DefeatRewards", d));
		Button("RetryButton", d, c.OnRetryLevelButtonClicked);
		Button("DefeatMenuButton", d, c.OnReturnToMenuButtonClicked);

		d = Dialog(c, "gameOverDC", "DisconnectedDialog", t);
		Set(c, "rewardsDCText", Text("DisconnectedRewards", d));
		Button("DisconnectedMenuButton", d, c.OnReturnToMenuButtonClicked);

		d = Dialog(c, "resetData", "ResetDataDialog", t);
		Button("ConfirmResetButton", d, c.OnResetDataClicked);
		Button("CancelResetButton", d, hide);

		// Preferences: each switch shows the icon of the state it offers (PreferencesUI hides the other).
		d = Dialog(c, "preferences", "PreferencesDialog", t);
		var prefs = d.gameObject.AddComponent<PreferencesUI>();
		Set(prefs, "soundOn", Button("SoundOnButton", d, () => c.OnPreferenceButtonClicked_Sound(true)).GetComponent<Image>());
		Set(prefs, "soundOff", Button("SoundOffButton", d, () => c.OnPreferenceButtonClicked_Sound(false)).GetComponent<Image>());
		Set(prefs, "vibrationOn", Button("VibrationOnButton", d, () => c.OnPreferenceButtonClicked_Vibration(true)).GetComponent<Image>());
		Set(prefs, "vibrationOff", Button("VibrationOffButton", d, () => c.OnPreferenceButtonClicked_Vibration(false)).GetComponent<Image>());
		Button("PreferencesOkButton", d, hide);
		Button("PreferencesCancelButton", d, () => { c.OnPreferenceButtonClicked_Cancel(); c._HideMenus(); });

		d = Dialog(c, "exitGame", "ExitGameDialog", t);
		Button("ConfirmExitGameButton", d, c.ExitGame);
		Button("CancelExitGameButton", d, hide);

		d = Dialog(c, "rateApp", "RateDialog", t);
		Button("RateButton", d, c.OnRateAppClicked);
		Button("NoThanksButton", d, c.OnRateAppCancelled);

		d = Dialog(c, "congrats", "CongratsDialog", t);
		Button("CongratsOkButton", d, c.OnCongratsCheck);

		d = Dialog(c, "fullVersion", "FullVersionDialog", t);
		Set(c, "purchaseDisplayText", Text("FullVersionPrice", d));
		Button("BuyButton", d, c.OnFullVersionButtonClicked);
		Set(c, "restoreButton", GroupButton("RestoreButton", d, c.OnRestorePurchasesButtonClicked, false));
		Button("CancelBuyButton", d, hide);

		d = Dialog(c, "purchaseSuccess", "PurchaseSuccessDialog", t);
		Button("PurchaseSuccessOkButton", d, hide);

		d = Dialog(c, "purchaseFailure", "PurchaseFailureDialog", t);
		Set(c, "onPurchaseResponseText", Text("PurchaseFailureText", d));
		Button("PurchaseFailureOkButton", d, hide);

		// The purchase log is for developers: kept on a hidden panel.
		c.debugText = Text("DebugText", Group("Debug", t, false).transform);
	}

	static Transform Dialog(ConfirmationManager c, string field, string name, Transform parent)
	{
		var cg = Group(name, parent, false);
		Set(c, field, cg);
		return cg.transform;
	}

	// Stars of a rating (three pictures) under an InfoStarManager.
	static InfoStarManager Stars(string name, Transform parent)
	{
		var go = Ui(name, parent);
		var stars = go.AddComponent<InfoStarManager>();
		stars.starImages = new[] { Image(name + "1", go.transform), Image(name + "2", go.transform), Image(name + "3", go.transform) };
		return stars;
	}

	static void BuildMenu(Transform canvas)
	{
		var root = Ui("Menu", canvas);
		var music = root.AddComponent<AudioSource>();
		music.clip = Resources.Load<AudioClip>("MenuMusic");
		music.volume = 0.6f;
		music.loop = true;
		var m = root.AddComponent<MenuManager>();
		m.menuUI = Group("MenuPanel", root.transform, false);
		var ui = m.menuUI.transform;
		m.title = Text("MenuTitle", ui);
		m.points = Text("Points", ui);
		m.starUnlocked = new Color(1, 0.85f, 0.2f, 1);
		m.starLocked = new Color(0.3f, 0.3f, 0.3f, 1);
		m.buttonsParent = Group("MenuButtons", ui);
		m.returnButton = GroupButton("ReturnButton", ui, m.HideInGameMenu, false);

		// One tab and one window per menu element (not None, nor the intro screen, which is None too).
		var windows = new Dictionary<MenuElement, Transform>();
		foreach (MenuElement e in Enum.GetValues(typeof(MenuElement)))
		{
			if (e == MenuElement.None || e == MenuElement.IntroUIManager || windows.ContainsKey(e)) continue;
			var window = Group(e + "Window", ui, false);
			windows[e] = window.transform;
			m.menuElements[e] = new ButtonContainerPair { button = Button(e + "Tab", m.buttonsParent.transform, null), containerCG = window };
		}
		Icons(windows[MenuElement.Levels], MenuElement.Levels, "Level", SaveHelper.NUM_LEVELS);
		Icons(windows[MenuElement.Improvements], MenuElement.Improvements, "Improvement", 7);
		Icons(windows[MenuElement.Achievements], MenuElement.Achievements, "Achievement", SaveInfo.MAX_ITEMS);
		Icons(windows[MenuElement.Info], MenuElement.Info, "Info", 1);
		// The upgrade tree: 0, 1 and 2 lead to 3, and 3 to 4, 5 and 6.
		foreach (var link in new[] { new[] { 0, 3 }, new[] { 1, 3 }, new[] { 2, 3 }, new[] { 3, 4 }, new[] { 3, 5 }, new[] { 3, 6 } })
		{
			var line = Ui("Line" + link[0] + "To" + link[1], windows[MenuElement.Improvements], typeof(Image)).AddComponent<UILine>();
			line.element = MenuElement.Improvements;
			line.id0 = link[0];
		}
		// The menu tutorial's hands: at the Improvements tab, at the first three upgrades, at the upgrade button.
		Hand("ImprovementsTabHand", m.buttonsParent.transform, PointingHand.Position.Menu);
		for (int i = 0; i < 3; i++) Hand("Improvement" + i + "Hand", windows[MenuElement.Improvements], PointingHand.Position.Container);

		// The chosen item: its stars, title and description, and what can be done with it.
		m.previewIconContainer = Group("PreviewIcon", ui, false);
		var preview = m.previewIconContainer.transform;
		Stars("PreviewStars", preview);
		m.starImages = new[] { Image("MenuStar1", preview), Image("MenuStar2", preview), Image("MenuStar3", preview) };
		m.itemTitle = Text("ItemTitle", preview);
		m.description = Text("Description", preview);
		m.playButton = GroupButton("PlayLevelButton", ui, m.PlayButtonClicked, false);
		// Past the trial's levels the full-version button lies over the Play button and takes its taps.
		m.fullVersionButton = GroupButton("FullVersionButton", m.playButton.transform, m.Display_FullVersion, false);
		m.loadingIcon = Group("LoadingIcon", ui, false);
		m.loadingIcon.gameObject.AddComponent<UICircularFill>().loop = true;
		m.upgradeButtonContainer = Group("UpgradeContainer", ui, false);
		// The upgrade's price and note, and its button and glow, which the game hides for a locked or mastered upgrade.
		var upgrade = m.upgradeButtonContainer.transform;
		m.price = Text("Price", upgrade);
		m.improvementExtra = Text("ImprovementExtra", upgrade);
		GroupButton("UpgradeButton", upgrade, m.UpgradeButtonClicked);
		Group("UpgradeGlow", upgrade).gameObject.AddComponent<Image>();
		// Beside the container, not in it: only the tutorial shows it.
		Hand("UpgradeButtonHand", ui, PointingHand.Position.Button);

		BuildHotseat(m, windows[MenuElement.Multiplayer]);
	}

	// One icon per item: a button that opens the item in the preview (InfoIconManager wires the click itself).
	static void Icons(Transform window, MenuElement element, string name, int count)
	{
		for (int i = 0; i < count; i++)
		{
			var b = Button(name + i, window, null);
			if (element != MenuElement.Info) Stars(name + i + "Stars", b.transform);
			var icon = b.gameObject.AddComponent<InfoIconManager>();
			icon.element = element;
			icon.id = i;
		}
	}

	static PointingHand Hand(string name, Transform parent, PointingHand.Position position)
	{
		var hand = Group(name, parent, false).gameObject.AddComponent<PointingHand>();
		hand.gameObject.AddComponent<Image>();
		return Set(hand, "position", position);
	}

	// Arrows that point the way (MagicArrows), hidden until the tutorial shows them.
	static MagicArrows Arrow(string name, Transform parent, Direction_2D direction)
	{
		var cg = Group(name, parent, false);
		for (int i = 0; i < 3; i++) Image(name + i, cg.transform);
		var arrows = cg.gameObject.AddComponent<MagicArrows>();
		arrows.direction = direction;
		return arrows;
	}

	// The Multiplayer window: two seats on this device, the settings of the match (also the online lobby's) and the
	// way to the online lobby.
	static void BuildHotseat(MenuManager m, Transform window)
	{
		for (int seat = 1; seat <= 2; seat++)
		{
			var go = Ui("Seat" + seat, window);
			var name = Ui("PlayerName" + seat, go.transform).AddComponent<InputField>();
			var color = Image("PlayerColor" + seat, go.transform);
			color.color = seat == 1 ? new Color(0.26f, 0.87f, 1, 1) : new Color(1, 0.98f, 0.24f, 1);
			var player = go.AddComponent<HotseatLobbyPlayer>();
			player.seat = seat - 1;
			player.defaultName = "Player " + seat;
			var ready = Image("Ready" + seat, go.transform).gameObject.AddComponent<Toggle>();
			ready.onValueChanged.AddPersistentListener(player.ChangeReadyState);
			if (seat == 1) { m.playerName1 = name; m.playerColor1 = color; }
			else { m.playerName2 = name; m.playerColor2 = color; }
		}
		var settings = Ui("HotseatSettings", window).AddComponent<LobbySettingsPanel>();
		settings.isHotseat = true;
		settings.levelDropdown = Ui("LevelDropdown", settings.transform, typeof(CanvasGroup)).AddComponent<Dropdown>();
		settings.timeSlider = Ui("TimeSlider", settings.transform, typeof(CanvasGroup)).AddComponent<Slider>();
		settings.timeSlider.minValue = 10;
		settings.timeSlider.maxValue = 60;
		settings.timeSlider.wholeNumbers = true;
		settings.levelText = Text("LevelText", settings.transform);
		settings.timeText = Text("TimeText", settings.transform);
		Set(settings, "availableLevelIDs", new List<int>(HotseatLevels));
		// Online play opens the lobby.
		Button("OnlineButton", window, () => UnityStandardAssets.Network.LobbyManager.Toggle(true));
	}

	// The in-game controls.
	static InGameInput BuildInGame(Transform canvas)
	{
		var input = Ui("InGame", canvas).AddComponent<InGameInput>();
		input.inGameUI = Group("InGameUI", input.transform, false);
		var ui = input.inGameUI.transform;
		input.chargeVisualizer = Image("ChargeBar", ui);
		input.chargeMaxFill = input.energyMaxFill = input.timeMaxFill = 1;
		input.chargeNormal = Color.white;
		input.chargePoweredUp = new Color(0.4f, 0.8f, 1, 1);
		input.buttonFireNormal = Blank("FireNormal");
		input.buttonFirePoweredUp = Blank("FirePoweredUp");
		// A tap on Fire is a press and a release; holding it is the Fire button (`button Fire down|up`).
		input.fireButton = Group("FireButton", ui);
		input.fireButton.gameObject.AddComponent<Image>();
		input.buttonFire = input.fireButton.gameObject.AddComponent<Button>();
		input.buttonFire.onClick.AddPersistentListener(() => { input.Charge(); input.Fire(); });

		input.powerUpButtonContainer = Group("PowerUps", ui, false);
		input.powerUpButtons = new Button[(int)PowerUp.NUM_POWERUPS];
		for (int i = 0; i < input.powerUpButtons.Length; i++)
		{
			int id = i;
			input.powerUpButtons[i] = Button("PowerUp" + (PowerUp)i, input.powerUpButtonContainer.transform, () => input.PowerUpClicked(id));
		}
		input.energyContainer = Group("EnergyContainer", ui);
		input.energyVisualizer = Image("EnergyBar", input.energyContainer.transform);
		input.powerUpGems = new UnityEngine.UI.Image[(int)PowerUp.NUM_POWERUPS];
		for (int i = 0; i < input.powerUpGems.Length; i++) input.powerUpGems[i] = Image("Gem" + (PowerUp)i, input.energyContainer.transform);
		input.brightnessActive = 1;
		input.brightnessInactive = 0.4f;
		input.timeContainer = Group("TimeContainer", ui);
		input.timeVisualizer = Image("TimeBar", input.timeContainer.transform);

		input.secondaryControls = Group("SecondaryControls", ui);
		var s = input.secondaryControls.transform;
		input.buttonNext = Button("NextButton", s, input.NextCoin);
		input.buttonPrevious = Button("PreviousButton", s, input.PreviousCoin);
		input.buttonCamera = Button("CameraButton", s, input.ChangeCamera);
		input.buttonInfo = Button("InfoButton", s, input.ShowInfo);
		input.preferencesButton = GroupButton("PreferencesButton", ui, input.ShowPreferences);
		input.exitButton = GroupButton("ExitButton", ui, input.ShowExit);
		return input;
	}

	// The team builder before a match.
	static Transform BuildPreGame(Transform canvas)
	{
		var pre = Ui("PreGame", canvas).AddComponent<PreGameInput>();
		var ui = Group("PreGameUI", pre.transform, false);
		Set(pre, "preGameUI", ui);
		var t = ui.transform;
		Set(pre, "selectSmall", CoinButton("SmallCoinButton", t, pre.CoinSelectedSmall));
		Set(pre, "selectMedium", CoinButton("MediumCoinButton", t, pre.CoinSelectedMedium));
		Set(pre, "selectLarge", CoinButton("LargeCoinButton", t, pre.CoinSelectedLarge));
		Set(pre, "startGameButton", Button("ReadyButton", t, pre.Ready));
		Set(pre, "discardAllButton", Button("DiscardAllButton", t, pre.DiscardAll));
		Button("DiscardButton", t, pre.DiscardCurrent);
		// Confirms the placed coin; nothing in the game shows it, so it stays inactive.
		Button("ConfirmButton", t, pre.DropCurrent).gameObject.SetActive(false);
		Set(pre, "warning", Text("Warning", t));
		Set(pre, "remainingPointsText", Text("RemainingPoints", t));
		return t;
	}

	// A coin size to buy: the selectable the game greys out when the budget is short (its picture, tinted in the
	// team's colour, and the arrow the level 1 tutorial shows), and the tap on it, which reaches the game even
	// then (a pointer trigger, not a button), so that a coin over budget is refused with the cancel sound.
	static Selectable CoinButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
	{
		var coin = Ui(name.Replace("Button", ""), parent).AddComponent<Selectable>();
		Image(name + "Icon", coin.transform);
		Arrow(name + "Arrow", coin.transform, Direction_2D.Down);
		Button(name, coin.transform, onClick);
		return coin;
	}

	static void BuildIntro(Transform canvas)
	{
		var background = Obj("IntroBackground", null);
		var coin = Material("IntroCoin", new Color(0.85f, 0.7f, 0.3f, 1));
		var left = Renderer(Obj("CoinLeft", background.transform, new Vector3(-2, 0, 5), Vector3.one), coin);
		var right = Renderer(Obj("CoinRight", background.transform, new Vector3(2, 0, 5), Vector3.one), coin);
		var both = Renderer(Obj("CoinBoth", background.transform, new Vector3(0, 0, 5), Vector3.one), coin);

		var root = Ui("Intro", canvas);
		var intro = root.AddComponent<IntroUIManager>();
		intro.introBackground = background;
		intro.coinRendererLeft = left;
		intro.coinRendererRight = right;
		intro.coinRendererBoth = both;
		intro.black = Blank("Black", 16, 9);
		intro.faerul = Blank("Faerul");
		intro.royalGuard = Blank("RoyalGuard");
		intro.advisor = Blank("Advisor");
		intro.advisorMetamorphosis = Blank("AdvisorMetamorphosis");
		intro.royalGuardCoin = Blank("RoyalGuardCoin");
		intro.men = Blank("Men");
		intro.menCoins = Blank("MenCoins");
		intro.prePlay = Clip("IntroPrePlay", 4);
		intro.loop = Clip("IntroLoop", 3);
		intro.part1 = Clip("IntroPart1", 4);
		intro.part2 = Clip("IntroPart2", 3);
		intro.part3 = Clip("IntroPart3", 4);
		intro.volumePrePlay = 0.8f;
		intro.volumeIntro = 1;
		// The story's pictures fill the screen.
		intro.cinema = Image("Cinema", root.transform, intro.black);
		intro.cinema.gameObject.AddComponent<Match_ScreenDims>();

		intro.introUIParent = Group("IntroPanel", root.transform, false);
		var panel = intro.introUIParent.transform;
		intro.playButton = GroupButton("PlayButton", panel, intro.Play);
		intro.authenticateButton = GroupButton("AuthenticateButton", panel, intro.Authenticate, false);
		intro.upgradeToFullVersion_CG = GroupButton("IntroFullVersionButton", panel, ConfirmationManager.Display_FullVersion);
		intro.languageSelector = Ui("LanguageSelector", panel, typeof(Image)).AddComponent<Dropdown>();
		Button("FacebookButton", panel, intro.GoToFacebook);
		Button("TwitterButton", panel, intro.GoToTwitter);
		Button("GooglePlusButton", panel, intro.GoToGooglePlus);
		Button("WebsiteButton", panel, intro.GoToGalvaRixProductions);
	}

	static void BuildOutro(Transform canvas)
	{
		var outro = Ui("Outro", canvas).AddComponent<OutroUIManager>();
		outro.black = Blank("OutroBlack", 16, 9);
		outro.battle = Blank("Battle");
		outro.victory = Blank("Victory");
		outro.transformation = Blank("Transformation");
		outro.loop = Clip("OutroLoop", 3);
		outro.part1 = Clip("OutroPart1", 4);
		outro.credits = Clip("Credits", 8);
		outro.outroUIParent = Group("OutroPanel", outro.transform, false);
		outro.cinema = Image("OutroCinema", outro.outroUIParent.transform, outro.black);
		outro.cinema.gameObject.AddComponent<Match_ScreenDims>();
		outro.creditsText = Text("Credits", outro.outroUIParent.transform);
	}
}
