/*
 * Drives the lobby's shared match settings: which level to play and the time value from a slider.
 * Initialize wires the dropdown and slider, fills the level options, picks a random level and a
 * start time, then pushes both through Refresh. Each change goes out as an RPC from every
 * server-side LobbyPlayer and is mirrored into the read-only labels. The static members read and
 * write the single instance and fall back to defaults or do nothing when no instance exists.
 */
using SmartLocalization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LobbySettingsPanel : Singleton<LobbySettingsPanel>
{
	public static string selectedEnvironment
	{
		get
		{
			LobbySettingsPanel instance = LobbySettingsPanel.instance;
			// The dropdown index also indexes the parallel lists filled by Translate, so option i
			// always matches availableLevelIDs[i].
			return (!instance) ? string.Empty : instance.availableLevelEnvironments[instance.levelDropdown.value];
		}
	}

	public static int selectedLevel
	{
		get
		{
			LobbySettingsPanel instance = LobbySettingsPanel.instance;
			return (!instance) ? (-1) : instance.availableLevelIDs[instance.levelDropdown.value];
		}
	}

	public static float selectedTime
	{
		get
		{
			LobbySettingsPanel instance = LobbySettingsPanel.instance;
			return (!instance) ? (-1f) : instance.timeSlider.value;
		}
	}

	/// <summary>
	/// Its options are rebuilt by Translate in the same order as availableLevelIDs.
	/// </summary>
	public Dropdown levelDropdown;

	public Slider timeSlider;

	public Text levelText;

	public Text timeText;

	public bool isHotseat;

	[SerializeField]
	private List<int> availableLevelIDs = new List<int>();

	private List<string> availableLevelEnvironments = new List<string>();

	private List<string> availableLevelNames = new List<string>();

	public static void SetHost(bool on)
	{
		LobbySettingsPanel instance = LobbySettingsPanel.instance;
		if (!instance)
		{
			return;
		}
		// A host edits through the controls; anyone else only sees the label.
		instance.levelText.enabled = !on;
		The_Helper.Toggle(instance.levelDropdown.GetComponent<CanvasGroup>(), on);
		The_Helper.Toggle(instance.timeSlider.GetComponent<CanvasGroup>(), on);
	}

	protected override void Initialize()
	{
		// Removing listeners first keeps a repeated Initialize from registering the handlers
		// twice.
		levelDropdown.onValueChanged.RemoveAllListeners();
		levelDropdown.onValueChanged.AddListener(OnLevelChanged);
		timeSlider.onValueChanged.RemoveAllListeners();
		timeSlider.onValueChanged.AddListener(OnTimeChanged);
		TextManager.languageManager.OnChangeLanguage += TM_OnChangeLanguage;
		Translate();
		// Random.Range with ints excludes 9000, so this yields 0..8999 reduced modulo the option
		// count; the dropdown needs at least one option here.
		instance.levelDropdown.value = Random.Range(0, 9000) % instance.levelDropdown.options.Count;
		// 0.5 is mapped into the slider's min..max range by The_Helper.RetargetedFrom_01.
		instance.timeSlider.value = The_Helper.RetargetedFrom_01(0.5f, instance.timeSlider.minValue, instance.timeSlider.maxValue, true);
		// Refresh broadcasts and labels the starting values.
		Refresh();
		SetHost(isHotseat);
		ToggleLock(false);
	}

	private void TM_OnChangeLanguage(LanguageManager languageManager)
	{
		Translate();
	}

	/// <summary>
	/// Rebuilds all three lists and the dropdown options from availableLevelIDs. It runs again on
	/// each language change so the option texts follow the current language.
	/// </summary>
	private void Translate()
	{
		levelDropdown.ClearOptions();
		availableLevelEnvironments.Clear();
		availableLevelNames.Clear();
		foreach (int availableLevelID in availableLevelIDs)
		{
			LevelInfo levelInfo = StaticValues.levelInfo[availableLevelID];
			availableLevelEnvironments.Add(levelInfo.environmentName);
			Info info = Info.GetInfo(MenuElement.Levels, availableLevelID);
			availableLevelNames.Add(info.title);
		}
		List<string> list = new List<string>();
		for (int i = 0; i < availableLevelEnvironments.Count; i++)
		{
			// The dropdown text comes from the "LevelNames." key of the environment, while the
			// label set by OnLevelChanged uses the Info title instead.
			list.Add(TextManager.GetString("LevelNames." + availableLevelEnvironments[i]));
		}
		levelDropdown.AddOptions(list);
	}

	public static void Refresh()
	{
		LobbySettingsPanel instance = LobbySettingsPanel.instance;
		if (!instance)
		{
			return;
		}
		instance.OnLevelChanged(instance.levelDropdown.value);
		instance.OnTimeChanged(instance.timeSlider.value);
	}

	public void OnLevelChanged(int newValue)
	{
		// Only server-side players send the RPC, so clients receive the new level and do not
		// rebroadcast it.
		LobbyPlayer[] componentsInScene = The_Helper.GetComponentsInScene<LobbyPlayer>(false);
		foreach (LobbyPlayer lobbyPlayer in componentsInScene)
		{
			if (lobbyPlayer.isServer)
			{
				lobbyPlayer.RpcChangeLevel(availableLevelEnvironments[newValue]);
			}
		}
		SetLevel(availableLevelNames[newValue]);
	}

	/// <summary>
	/// Same broadcast pattern as OnLevelChanged, sending the raw slider value.
	/// </summary>
	public void OnTimeChanged(float newValue)
	{
		LobbyPlayer[] componentsInScene = The_Helper.GetComponentsInScene<LobbyPlayer>(false);
		foreach (LobbyPlayer lobbyPlayer in componentsInScene)
		{
			if (lobbyPlayer.isServer)
			{
				lobbyPlayer.RpcChangeTime(newValue);
			}
		}
		SetTime(newValue);
	}

	public static void SetLevel(string value)
	{
		LobbySettingsPanel instance = LobbySettingsPanel.instance;
		if (!instance)
		{
			return;
		}
		instance.levelText.text = value;
	}

	public static void SetTime(float value)
	{
		LobbySettingsPanel instance = LobbySettingsPanel.instance;
		if (!instance)
		{
			return;
		}
		// The "#" format rounds to a whole number and prints nothing for zero: 42.6 gives "43", 0
		// gives "".
		instance.timeText.text = value.ToString("#");
	}

	/// <summary>
	/// Locking disables both controls; Initialize starts them unlocked.
	/// </summary>
	internal static void ToggleLock(bool on)
	{
		LobbySettingsPanel instance = LobbySettingsPanel.instance;
		if (!instance)
		{
			return;
		}
		instance.levelDropdown.interactable = !on;
		instance.timeSlider.interactable = !on;
	}
}
