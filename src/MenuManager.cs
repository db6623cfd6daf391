/*
 * Runs the main menu as a singleton that pairs each MenuElement with a tab button and a content
 * CanvasGroup, switches between windows and fills one shared preview panel from SaveHelper data.
 * Toggle(true) loads the save, picks a window through SelectMenuWindow, then RefreshAll redraws
 * icons, preview, lock lines and tab buttons; clicking an item icon goes through IconClicked into
 * RefreshPreviewIcon. The static currentElement and the instance's currentId together decide what
 * the preview, play and upgrade buttons act on. Initialize starts two endless coroutines: one
 * pulses buttons or icons for unseen items, and one turns the newTrophies flags set by
 * UpgradeButtonClicked into achievement dialogues.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using System.Linq;

public class MenuManager : Singleton<MenuManager>
{

	/// <summary>
	/// Keyed by window; each entry holds that window's tab button, its content container and, once
	/// Initialize runs, the item icons belonging to it.
	/// </summary>
	public DictionaryOfMenuElementAndUI menuElements = new DictionaryOfMenuElementAndUI();

	////////

	public Text title;
	public Text points;

	public CanvasGroup menuUI;
	public CanvasGroup buttonsParent;
	public CanvasGroup returnButton;

	public Color starUnlocked;
	public Color starLocked;
	public Image[] starImages;

	public CanvasGroup loadingIcon;
	public CanvasGroup playButton;
	public CanvasGroup fullVersionButton;
	public CanvasGroup upgradeButtonContainer;

	public CanvasGroup previewIconContainer;
	public Text itemTitle;
	public Text description;
	public Text price;
	public Text improvementExtra;

	////////

	AudioSource aS;
	/// <summary>
	/// Static, so it is not tied to one MenuManager instance; Toggle(true) sets it to the window to
	/// open and resets it to None right after opening.
	/// </summary>
	public static MenuElement elementToLoad = MenuElement.Levels;
	/// <summary>
	/// None means no window has been chosen yet, which makes Toggle(true) open Levels; otherwise
	/// the last window is reopened.
	/// </summary>
	public static MenuElement currentElement = MenuElement.None;
	/// <summary>
	/// Index of the selected item inside currentElement; Levels starts on the last unlocked level,
	/// other windows start at 0, and IconClicked overwrites it.
	/// </summary>
	int currentId;

	////////

	static float originalVolume = -1;
	/// <summary>
	/// Indexed by achievement id; UpgradeButtonClicked replaces the whole array with CheckTrophies'
	/// result, and ChainTrophyDisplay reads the field afresh on each pass, so it sees the new
	/// array.
	/// </summary>
	bool[] newTrophies = new bool[SaveInfo.MAX_ITEMS];

	////////

	void OnApplicationQuit()
	{
		AnalyticsHelper.SessionEnd();
	}

	////////

	void Update ()
	{
		// The return button is only visible in the in-game info mode set up by ShowInGameInfo, so
		// Escape closes the menu only there.
		if(The_Helper.IsActive(returnButton) && Input.GetKeyUp(KeyCode.Escape))
		{
			HideInGameMenu();
		}
	}


	////////

	public static void ToggleButtons(bool on)
	{
		if(!instance)
			return;

		// During the menu tutorial, button states are left exactly as the tutorial set them.
		if(TutorialManager.CURRENT_TUTORIAL == TutorialManager.Tutorial.Menu)
			return;

		foreach (KeyValuePair<MenuElement, ButtonContainerPair> kvp in instance.menuElements)
		{
			// The open window's own tab always stays non-interactable, so it cannot be clicked
			// again.
			kvp.Value.button.interactable = on && kvp.Key != currentElement;
		}
	}

	////////

	protected override void Initialize()
	{
		#region Lobby
		// The static list is rebuilt from this object's children on each Initialize.
		lobbyPlayers = The_Helper.ToList(GetComponentsInChildren<HotseatLobbyPlayer>());
		#endregion

		aS = GetComponent<AudioSource>();

		if(originalVolume < 0)
			originalVolume = aS.volume;

		foreach (KeyValuePair<MenuElement, ButtonContainerPair> kvp in menuElements)
		{
			// Each click listener captures its own element and opens that window.
			MenuElement element = kvp.Key;
			// All containers start hidden; SelectMenuWindow later shows only the selected one.
			if(kvp.Value.containerCG)
				The_Helper.Toggle(kvp.Value.containerCG, false);
			
			kvp.Value.button.onClick.AddListener(() => 
            {
				SelectMenuWindow(element);
			});

			kvp.Value.button.interactable = true;
			// Cached per window so UnseenCheck can find an icon by id without searching the scene.
			kvp.Value.iconManagers = The_Helper.GetComponentsInScene<InfoIconManager>().Where(i => i.element == element).ToList();
		}

		// Clears coroutines already running on this component so the three endless loops are not
		// started twice.
		StopAllCoroutines();
		StartCoroutine(ChainTrophyDisplay());
		StartCoroutine(UnseenCheck(MenuElement.Improvements));
		StartCoroutine(UnseenCheck(MenuElement.Achievements));

		// The menu begins hidden until Toggle(true) or OnLevelWasLoaded shows it.
		Toggle(false);
	}

	public static void Refresh()
	{
		if(!instance)
			return;

		instance.RefreshAll();
	}

	void OnLevelWasLoaded(int levelId)
	{
		// Scene index 0 shows the menu only if IntroUIManager.WAS_IN_GAME is set; otherwise it is
		// hidden.
		if(levelId == 0)
			Toggle(IntroUIManager.WAS_IN_GAME);
	}

	public static void SetMultiplayer_CG(CanvasGroup cG)
	{
		if(!instance)
			return;

		instance.menuElements[MenuElement.Multiplayer].containerCG = cG;
		// Reselecting the current window shows or hides the new container to match the open
		// window.
		instance.SelectMenuWindow(currentElement);
	}

	public static void Toggle(bool on)
    {
		if(!instance)
			return;
		
		DialogueManager.HideDialogueWindow();

		if(instance.menuUI)
			The_Helper.Toggle(instance.menuUI, on);

		if(on)
		{
			The_Helper.InterpolateVolume(instance.aS, originalVolume, 1f, false);
			instance.aS.Play();
			instance.aS.loop = true;

			DialogueManager.HideDialogueWindow();

			SaveHelper.Load();
			// First opening goes to Levels, later openings reopen the last window.
			if(currentElement == MenuElement.None)
				elementToLoad = MenuElement.Levels;
			else
				elementToLoad = currentElement;
			instance.SelectMenuWindow(elementToLoad);
			elementToLoad = MenuElement.None;
			instance.RefreshAll();

			The_Helper.Toggle(instance.buttonsParent, true);
			The_Helper.Toggle(instance.returnButton, false);

			// Rating request
			if(SaveHelper.GetLastUnlockedLevel() >= 3 && !SaveHelper.hasRespondedToRating || SaveHelper.GetStarsPerItem(MenuElement.Levels, 8) > 0 && !SaveHelper.hasRespondedPositively)
			{
				The_Helper.CheckInternetConnection(hasInternet =>
				{
					if(hasInternet)
						ConfirmationManager.Display_RateApp();
				});
			}

			// New players
			if(SaveHelper.GetCurrentPoints() >= SaveHelper.GetImprovementCost(0) || SaveHelper.GetCurrentPoints() >= SaveHelper.GetImprovementCost(1) || SaveHelper.GetCurrentPoints() >= SaveHelper.GetImprovementCost(2))
			{
				if(SaveHelper.GetStarsPerItem(MenuElement.Improvements, 0) == 0 && SaveHelper.GetStarsPerItem(MenuElement.Improvements, 1) == 0 && SaveHelper.GetStarsPerItem(MenuElement.Improvements, 2) == 0)
					TutorialManager.StartTutorial(TutorialManager.Tutorial.Menu);
			}

			// Ready at Home
			foreach (HotseatLobbyPlayer hotseatLobbyPlayer in The_Helper.GetComponentsInScene<HotseatLobbyPlayer>())
			{
				hotseatLobbyPlayer.ResetName();
			} // end foreach
		} // end if(on)
		else
		{
			if(instance.aS.isPlaying)
				The_Helper.InterpolateVolume(instance.aS, 0, 1f, false, a => 
				{
					if(instance && instance.aS)
						instance.aS.Stop();
				});
			The_Helper.Toggle(instance.menuElements[MenuElement.Multiplayer].containerCG, false);
		} // end else
    }

	void RefreshButtons()
	{
		// Tabs unlock with progress: Improvements at level 1, Achievements at 2, Multiplayer at 3.
		menuElements[MenuElement.Improvements].button.gameObject.SetActive(SaveHelper.GetLastUnlockedLevel() >= 1);
		menuElements[MenuElement.Achievements].button.gameObject.SetActive(SaveHelper.GetLastUnlockedLevel() >= 2);
		menuElements[MenuElement.Multiplayer].button.gameObject.SetActive(SaveHelper.GetLastUnlockedLevel() >= 3);

		ToggleButtons(true);
	}

	/// <summary>
	/// Endless loop. It polls until unseen items exist, then pulses either the element's button,
	/// when another window is open, or the matching icons, when this window is open. It waits for
	/// each pulse to finish, or a frame when none could start, before polling again.
	/// </summary>
	IEnumerator UnseenCheck(MenuElement elementToCheck)
	{		
		List<int> changes = new List<int>();
		while(true)
		{
			while(changes.Count == 0)
			{
				changes = SaveHelper.GetUnseenItems(elementToCheck);
				yield return new WaitForEndOfFrame();
			}

			while(changes.Count > 0)
			{				
				bool isAnimationFinished = true;
				// The tab is pulsed only while another window is open and the tab can be clicked;
				// if no pulse starts, isAnimationFinished stays true and the wait below lasts a
				// single frame.
				if(currentElement != elementToCheck && menuElements[elementToCheck].button.interactable)
				{
					if(TutorialManager.CURRENT_TUTORIAL != TutorialManager.Tutorial.Menu)
					{
						The_Helper.InterpolateScale(menuElements[elementToCheck].button, Vector3.one * 1.2f, 0.43f, true, a => isAnimationFinished = true);
						isAnimationFinished = false;
					}
				}
				else if(currentElement == elementToCheck) // Eg. improvements window is open
				{
					foreach (int id in changes)
					{
						try
						{
							// Takes the first icon with this id; with none, indexing the empty
							// list throws, and the exception is logged so the other ids are still
							// pulsed. All pulses share one flag, so the first to finish ends the
							// wait.
							The_Helper.InterpolateScale(menuElements[elementToCheck].iconManagers.Where(i => i.id == id).ToList()[0], Vector3.one * 1.1f, 0.43f, true, a => isAnimationFinished = true);
							isAnimationFinished = false;
						}
						catch(Exception e)
						{
							Debug.LogException(e);
						}
					}
				}

				// The do-while always yields at least one frame before the unseen items are read
				// again.
				do
				{
					yield return new WaitForEndOfFrame();
				}
				while(!isAnimationFinished);

				changes = SaveHelper.GetUnseenItems(elementToCheck);				
			}
			yield return new WaitForEndOfFrame();
		}
	}

	public void PlayButtonClicked()
	{
		if(currentElement == MenuElement.Levels)
		{
			// The level scene is named by its index, so item 4 loads its environment scene, then
			// scene "4".
			StartCoroutine(LoadLevelAsync(StaticValues.levelInfo[currentId].environmentName, currentId.ToString()));
		}
		else if(currentElement == MenuElement.Multiplayer && LobbySettingsPanel.selectedLevel >= 0)
		{
			// A negative selectedLevel means no lobby level is chosen; otherwise the scene name
			// takes an "M" suffix, e.g. level 2 loads "2M".
			StartCoroutine(LoadLevelAsync(LobbySettingsPanel.selectedEnvironment, LobbySettingsPanel.selectedLevel + "M"));
		}
	}

	IEnumerator LoadLevelAsync(string environmentName, string levelName)
	{
		The_Helper.Toggle(playButton, false);
		The_Helper.Toggle(loadingIcon, true);
		loadingIcon.GetComponent<UICircularFill>().Restart();

		// The environment loads first and the level second, both additive, so the menu scene stays
		// loaded beneath them.
		AsyncOperation async = SceneManager.LoadSceneAsync(environmentName, LoadSceneMode.Additive);
		yield return async;

		async = SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Additive);
		yield return async;

		The_Helper.Toggle(loadingIcon, false);
		The_Helper.Toggle(playButton, true);

		ConfirmationManager.HideMenus();		
	}

	public void UpgradeButtonClicked()
	{
		// Does nothing when the next star is unaffordable or the improvement already has its 3
		// stars.
		if(SaveHelper.GetCurrentPoints() < SaveHelper.GetImprovementCost(currentId))
			return;

		int stars = SaveHelper.GetStarsPerItem(MenuElement.Improvements, currentId);

		if(stars == 3)
			return;

		SaveHelper.SetStarsPerItem(MenuElement.Improvements, currentId, stars+1);
		// Flags for newly earned trophies go to ChainTrophyDisplay, which shows them one by one.
		newTrophies = SaveHelper.CheckTrophies();

		RefreshAll();

		// After the refresh, the button's state is checked again against the cost of the next
		// star.
		upgradeButtonContainer.GetComponentInChildren<Button>().interactable = SaveHelper.GetCurrentPoints() >= SaveHelper.GetImprovementCost(currentId);

		FlashPoints(false);
	}

	/// <summary>
	/// Clears each raised flag before showing it, then waits the longer of the dialogue's remaining
	/// time and 5 seconds, so awards never overlap; with DURATION_LEFT at 3 it waits 5.
	/// </summary>
	IEnumerator ChainTrophyDisplay()
	{
		while(true)
		{
			for (int i = 0; i < newTrophies.Length; i++)
			{
				if(!newTrophies[i])
					continue;
				
				newTrophies[i] = false;

				string message = TextManager.GetString("Dialogue.AchievementAwarded");
				// The _0_ placeholder becomes the achievement title, quoted in bold italics on a
				// new line.
				message = message.Replace("_0_", "\n<b><i>\"" + Info.GetInfo(MenuElement.Achievements, i).title + "\"</i></b>");

				DialogueManager.NewDialogue(DialogueManager.Personas.Trophy, message, InfoStarManager.starUnlocked);

				float duration = Mathf.Max(DialogueManager.DURATION_LEFT, 5);

				float t = 0;
				while( t < duration )
				{
					yield return new WaitForEndOfFrame();
					t+= Time.deltaTime;
				}
			}
			yield return new WaitForEndOfFrame();
		}
	}

	public void SelectMenuWindow(MenuElement elementToActivate)
	{
		// During the menu tutorial, selecting the already open window is ignored; otherwise
		// reselecting refreshes it.
		if(elementToActivate == currentElement && TutorialManager.CURRENT_TUTORIAL == TutorialManager.Tutorial.Menu)
			return;
		
		currentElement = elementToActivate;
		// The key is built from the enum name, e.g. "MenuManager.Levels".
		title.text = TextManager.GetString("MenuManager." + elementToActivate.ToString());

		switch(elementToActivate)
		{
		case MenuElement.Levels: 
			currentId = SaveHelper.GetLastUnlockedLevel();
			Highlight(MenuElement.Levels, currentId);
			RefreshAll();

			// The upgrade prompt shows once, when a trial player reaches TRIAL_MAX_LEVEL; the
			// saved flag stops it from repeating.
			if(!SaveHelper.isFullVersion && SaveHelper.GetLastUnlockedLevel() == SaveHelper.TRIAL_MAX_LEVEL && !SaveHelper.hasShownDemoLimits)
			{
				ConfirmationManager.Display_FullVersion();
				SaveHelper.hasShownDemoLimits = true;
			}

			break;
		case MenuElement.Multiplayer:
			currentId = 0;
			TogglePreviewIcon(true);
			RefreshAll();
			break;
		default: 
			currentId = 0;
			TogglePreviewIcon(false);
			RefreshLines();
			break;
		}

		// Play shows only for Levels and Multiplayer; the upgrade panel stays hidden until an
		// improvement icon is clicked in IconClicked.
		The_Helper.Toggle(instance.playButton, elementToActivate == MenuElement.Levels || elementToActivate == MenuElement.Multiplayer);
		The_Helper.Toggle(instance.upgradeButtonContainer, false);
		The_Helper.Toggle(instance.loadingIcon, false);

		foreach (KeyValuePair<MenuElement, ButtonContainerPair> kvp in menuElements)
		{
			// Tab buttons stay locked for the whole menu tutorial, even those of other windows.
			kvp.Value.button.interactable = kvp.Key != elementToActivate && TutorialManager.CURRENT_TUTORIAL != TutorialManager.Tutorial.Menu;
			if(kvp.Value.containerCG)
				The_Helper.Toggle(kvp.Value.containerCG, kvp.Key == elementToActivate);
		}
	}

	public static void TogglePreviewIcon(bool on)
	{
		if(!instance)
			return;

		The_Helper.Toggle(instance.previewIconContainer, on);
	}

	void RefreshPreviewIcon()
	{
		// A negative star count is treated as locked below: it disables play and shows unlock
		// conditions for improvements.
		int stars = SaveHelper.GetStarsPerItem(currentElement, currentId);
		int maximum = SaveHelper.GetMaxStarsPerItem(currentElement, currentId);

		TogglePreviewIcon(true);
		if(currentElement == MenuElement.None)
			return;

		Info info = Info.GetInfo(currentElement, currentId);
		previewIconContainer.GetComponentInChildren<InfoStarManager>().Refresh(stars, maximum, currentElement == MenuElement.Improvements || currentElement == MenuElement.Levels);
		
		RectTransform descriptionRT = description.GetComponent<RectTransform>();
		// The description and preview anchors are set per window type so the text fits beside or
		// under the preview.
		if(currentElement == MenuElement.Info)
			descriptionRT.anchorMin = new Vector2(descriptionRT.anchorMin.x, 0);
		else if(currentElement == MenuElement.Achievements)
			descriptionRT.anchorMin = new Vector2(descriptionRT.anchorMin.x, 0.2f);
		else if(currentElement == MenuElement.Levels || currentElement == MenuElement.Improvements)
			descriptionRT.anchorMin = new Vector2(descriptionRT.anchorMin.x, 0.3f);
		
		RectTransform previewIconContainerRT = previewIconContainer.GetComponent<RectTransform>();
		previewIconContainerRT.anchorMin = new Vector2(previewIconContainerRT.anchorMin.x, currentElement == MenuElement.Info || currentElement == MenuElement.Achievements ? 0 : 0.4f);


		
		itemTitle.text = info.title;
		description.text = info.description;
		if(currentElement == MenuElement.Achievements)
			description.text += "\n\n" + SaveHelper.GetTrophyProgress(currentId) + "\n"; 
		
		The_Helper.Toggle(fullVersionButton, false);


		if(currentElement == MenuElement.Levels)
		{
			playButton.GetComponent<Button>().interactable = stars >= 0 && TutorialManager.CURRENT_TUTORIAL != TutorialManager.Tutorial.Menu;

			#region Demo ended
			// Levels past TRIAL_MAX_LEVEL offer the full version only when it is not owned yet.
			The_Helper.Toggle(fullVersionButton, currentId > SaveHelper.TRIAL_MAX_LEVEL && !SaveHelper.isFullVersion);
			#endregion
			}
		else if(currentElement == MenuElement.Multiplayer)
		{
			// Play starts disabled, then each lobby player's current ready state is applied again.
			playButton.GetComponent<Button>().interactable = false;

			foreach (HotseatLobbyPlayer hotseatLobbyPlayer in The_Helper.GetComponentsInScene<HotseatLobbyPlayer>())
			{
				hotseatLobbyPlayer.ChangeReadyState(hotseatLobbyPlayer.isReady);
			}
		}
		else if(currentElement == MenuElement.Improvements)
		{
			foreach (Image image in upgradeButtonContainer.GetComponentsInChildren<Image>())
			{
				CanvasGroup cG0 = image.GetComponent<CanvasGroup>();
				if(!cG0)
					continue;
				
				// Upgrade visuals show only for an unlocked improvement that is not yet maxed.
				The_Helper.Toggle(cG0, stars < maximum && stars >= 0);
			}
			upgradeButtonContainer.GetComponentInChildren<Button>().interactable = SaveHelper.GetCurrentPoints() >= SaveHelper.GetImprovementCost(currentId);

			if(stars >= SaveHelper.GetMaxStarsPerItem(currentElement, currentId))
			{
				improvementExtra.text = "<b>" + TextManager.GetString("MenuManager.Improvements.Mastered") + "</b>";
				improvementExtra.fontSize = 89;
				improvementExtra.resizeTextForBestFit = false;
				price.text = string.Empty;
			}
			else
			{
				if(stars < 0)
				{
					// A locked improvement 3 needs improvements 0 to 2 mastered, and 4 to 6 need
					// improvement 3; for other ids the extra text is not changed here.
					switch(currentId)
					{
					case 3: 
						improvementExtra.resizeTextMaxSize = 49;
						improvementExtra.resizeTextForBestFit = true;
						string text = TextManager.GetString("MenuManager.Improvements.MasterThreeToUnlock");
						text = text.Replace("_0_", "<b>" + Info.GetInfo(MenuElement.Improvements, 0).title + "</b>");
						text = text.Replace("_1_", "<b>" + Info.GetInfo(MenuElement.Improvements, 1).title + "</b>");
						text = text.Replace("_2_", "<b>" + Info.GetInfo(MenuElement.Improvements, 2).title + "</b>");
						improvementExtra.text = text;
						break;
					case 4: case 5: case 6:
						improvementExtra.resizeTextMaxSize = 59;
						improvementExtra.resizeTextForBestFit = true;
						string text2 = TextManager.GetString("MenuManager.Improvements.MasterOneToUnlock");
						text2 = text2.Replace("_0_", "<b>" + Info.GetInfo(MenuElement.Improvements, 3).title + "</b>");
						improvementExtra.text = text2;
						break;
					}								
					price.text = string.Empty;
				}
				else
				{
					improvementExtra.text = string.Empty;
					// The _0_ placeholder becomes the cost of the next star.
					price.text = TextManager.GetString("MenuManager.Improvements.CostToImprove").Replace("_0_", SaveHelper.GetImprovementCost(currentId).ToString());
				}
			}
		}
	}

	public static void IconClicked(MenuElement elementToActivate, int id)
	{
		if(!instance)
			return;
		
		// Changes the selection without SelectMenuWindow, so the open container and the tab states
		// stay as they are.
		currentElement = elementToActivate;
		instance.currentId = id;

		The_Helper.Toggle(instance.playButton, elementToActivate == MenuElement.Levels);
		instance.RefreshPreviewIcon();

		The_Helper.Toggle(instance.upgradeButtonContainer, elementToActivate == MenuElement.Improvements);
		instance.upgradeButtonContainer.GetComponentInChildren<Button>().interactable = SaveHelper.GetCurrentPoints() >= SaveHelper.GetImprovementCost(id);

		The_Helper.Toggle(instance.loadingIcon, false);

		if(elementToActivate == MenuElement.Achievements)
			SaveHelper.SawUpdate(MenuElement.Achievements, id);
	}

	void RefreshIcon(MenuElement type, int id)
	{
		// Refreshes only the icon matching type and id, along with the points display;
		// RefreshAllIcons does the same for every icon.
		foreach (InfoIconManager infoIconManager in The_Helper.GetComponentsInScene<InfoIconManager>())
		{
			if(infoIconManager.element == type && infoIconManager.id == id)
				infoIconManager.Refresh(SaveHelper.GetStarsPerItem(infoIconManager.element, infoIconManager.id), SaveHelper.GetMaxStarsPerItem(infoIconManager.element, infoIconManager.id));
		}

		points.text = SaveHelper.GetCurrentPoints().ToString();
	}

	public static void ShowInGameInfo()
	{
		if(!instance)
			return;
		
		// Reuses the menu as an in-game info screen: the music that Toggle(true) just started is
		// stopped, the tabs are hidden and only the return button remains.
		Toggle(true);

		DialogueManager.HideDialogueWindow();

		instance.aS.Stop();
		instance.SelectMenuWindow(MenuElement.Info);
		instance.RefreshAll();

		The_Helper.Toggle(instance.buttonsParent, false);
		The_Helper.Toggle(instance.returnButton, true);

		AudioManager.TogglePause(true);
	}

	public void HideInGameMenu()
	{
		// Undoes ShowInGameInfo: hides the menu, restores the tabs and resumes game audio.
		Toggle(false);

		The_Helper.Toggle(instance.buttonsParent, true);
		The_Helper.Toggle(instance.returnButton, false);

		AudioManager.TogglePause(false);
	}

	internal static void HighlightPrevious()
	{
		if(!instance)
			return;
	}

	void Highlight(MenuElement type, int id)
	{
		foreach (InfoIconManager infoIconManager in The_Helper.GetComponentsInScene<InfoIconManager>())
		{
			if(infoIconManager.element == type && infoIconManager.id == id)
				infoIconManager.GetComponent<Button>().Select();
		}
	}

	public void Display_FullVersion()
	{
		ConfirmationManager.Display_FullVersion();
	}

	void RefreshAll()
	{
		// Icons and points first, then preview, lock lines and finally tab buttons, which also
		// reapplies interactability.
		RefreshAllIcons();
		RefreshPreviewIcon();
		RefreshLines();
		RefreshButtons();
	}

	void RefreshAllIcons()
	{
		foreach (InfoIconManager infoIconManager in The_Helper.GetComponentsInScene<InfoIconManager>())
		{
			infoIconManager.Refresh(SaveHelper.GetStarsPerItem(infoIconManager.element, infoIconManager.id), SaveHelper.GetMaxStarsPerItem(infoIconManager.element, infoIconManager.id));
		}

		points.text = SaveHelper.GetCurrentPoints().ToString();
	}

	void RefreshLines()
	{
		foreach (UILine uILine in The_Helper.GetComponentsInScene<UILine>())
		{
			// A line shows as locked while the item at its id0 has fewer than its maximum stars.
			uILine.ToggleLock(SaveHelper.GetStarsPerItem(uILine.element, uILine.id0) < SaveHelper.GetMaxStarsPerItem(uILine.element, uILine.id0));
		}
	}

	public static void FlashPoints(bool up)
	{
		if(!instance)
			return;

		// Pulses the points text up to 1.2 scale for gains or down to 0.8 for spending.
		The_Helper.InterpolateScale(instance.points, Vector3.one * (up ? 1.2f : 0.8f), 0.5f, true);
	}

	#region Lobby
	public static List<HotseatLobbyPlayer> lobbyPlayers = new List<HotseatLobbyPlayer>();

	public Image playerColor1;
	public Image playerColor2;
	public InputField playerName1;
	public InputField playerName2;
	#endregion
}

/// <summary>
/// A concrete, non-generic subclass so Unity can serialize the dictionary and show it in the
/// inspector.
/// </summary>
[Serializable]
public class DictionaryOfMenuElementAndUI : SerializableDictionary<MenuElement, ButtonContainerPair>
{
	public DictionaryOfMenuElementAndUI(){}
	public DictionaryOfMenuElementAndUI(Dictionary<MenuElement, ButtonContainerPair> dictionary) : base(dictionary){}
}

[Serializable]
public class ButtonContainerPair
{
	public Button button;
	public CanvasGroup containerCG;
	/// <summary>
	/// Filled at runtime by Initialize, so it is hidden from the inspector.
	/// </summary>
	[HideInInspector]
	public List<InfoIconManager> iconManagers;
}
