/*
 * Wraps the SmartLocalization language manager. Startup adopts the device culture when it is
 * supported, then applies the code saved in PlayerPrefs, which OnLanguageChanged rewrites on every
 * switch. GetString resolves a key and replaces each {Keyword} part with a bold, coloured,
 * localized keyword. GetLanguageFlag maps a code to a flag sprite from the serialized list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


using Smart = SmartLocalization;
using System.Resources;

using System;

public class TextManager : Singleton<TextManager> {

	public List<LanguageCodeFlag> languages = new List<LanguageCodeFlag>();

	public static Smart.LanguageManager languageManager {get; private set;}

	#region Unity Editor methods

	// private and static we need, so it doesnt get serialized and shared between windows.
	static string localPathToLanguageFile = "/Resources/LanguageData";
	static string languageFileSuffix = ".resx";

	static List<string> currentLanguageKeys;
	static List<Smart.SmartCultureInfo> availableLanguages;

	// Editor window scroll bar positions.
	static Vector2 valuesScrollPosition = Vector2.zero;
	static Vector2 languagesScrollPosition = Vector2.zero;


	#endregion

	protected override void Initialize()
	{
		languageManager = Smart.LanguageManager.Instance;

		Smart.SmartCultureInfo deviceCulture = languageManager.GetDeviceCultureIfSupported();

		if(deviceCulture != null) {
			languageManager.ChangeLanguage(deviceCulture);
		}
		else {
			this.Log("The device language is not available in the current application. Loading default.", LogType.Log);
		}

		if(languageManager.NumberOfSupportedLanguages > 0) {
			currentLanguageKeys = languageManager.GetAllKeys();
			availableLanguages = languageManager.GetSupportedLanguages();
		}
		else {
			this.Log("No languages are created!, Open the Smart Localization plugin at Window->Smart Localization and create your language!", LogType.Error);
		}

		Smart.LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;

		// With no saved code the loaded language (the device's when supported) is stored and used;
		// an unsupported saved code leaves the current language unchanged.
		string languageCode = PlayerPrefs.GetString("languageCode", string.Empty);

		if(languageCode == string.Empty) {
			languageCode = languageManager.CurrentlyLoadedCulture.languageCode;
			PlayerPrefs.SetString("languageCode", languageCode);
		}

		ChangeLanguage(languageCode);

	}

	/// <summary>
	/// Checks HasInstance first, so teardown does not go through Instance when no manager exists.
	/// </summary>
	protected override void DeInitialize()
	{
		if(Smart.LanguageManager.HasInstance) Smart.LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;

	}

	/// <summary>
	/// Keeps the key cache current and stores the new code, so the next launch restores it.
	/// </summary>
	void OnLanguageChanged(Smart.LanguageManager languageManager) {
		
		currentLanguageKeys = languageManager.GetAllKeys();
		
		PlayerPrefs.SetString("languageCode", languageManager.CurrentlyLoadedCulture.languageCode);
	}

	/// <summary>
	/// Splitting on braces alternates plain text and keyword names, so odd indices are keywords.
	/// E.g. "Beware {Royal Guard}!" splits into "Beware ", "Royal Guard", "!", and index 1 becomes
	/// the RoyalGuard markup. A missing key returns a visible marker instead.
	/// </summary>
	public static string GetString(string textKey)
	{
		string textValue = languageManager.GetTextValue(textKey);

		if(textValue == null)
		{
			return "!MISSING TRANSLATION " + textKey + "!";
		}

		string[] separated = textValue.Split('{', '}');

		string str = string.Empty;

		for(int i = 0; i < separated.Length; i++){

			if(i % 2 == 1)
				separated[i] = TextManager.GetKeyword(separated[i]);

			str += separated[i];

		}


		return str;

	}

	/// <summary>
	/// Spaces are removed before parsing, so "Royal Guard" maps to Keywords.RoyalGuard.
	/// </summary>
	static string GetKeyword(string keyword){

		Keywords enumeratedKeyword = The_Helper.ToEnum<Keywords>(keyword.RemoveSpaces());

		return GetKeyword(enumeratedKeyword);

	}

	/// <summary>
	/// The keyword text comes from the "Keywords." key of the current language; every Keywords
	/// value has an entry in keywordColors.
	/// </summary>
	public static string GetKeyword(Keywords keyword){


		return "<b>" + The_Helper.AddColor(TextManager.GetString("Keywords." + keyword), TextManager.keywordColors[keyword]) + "</b>";

	}

	
	public static readonly Dictionary<Keywords, Color> keywordColors = new Dictionary<Keywords, Color>(){
		{Keywords.RoyalGuard, "216D7DFF".ToColor()},
		{Keywords.RoyalGuards, "216D7DFF".ToColor()},
		{Keywords.Who, "216D7DFF".ToColor()},
		{Keywords.Vengeance, "216D7DFF".ToColor()},
		{Keywords.Justice, "216D7DFF".ToColor()},

		{Keywords.Source, "B65F2DFF".ToColor()},
		{Keywords.Advisor, "B65F2DFF".ToColor()},
		{Keywords.Advisors, "B65F2DFF".ToColor()},
		{Keywords.Evil, "B65F2DFF".ToColor()},

		{Keywords.Goo, "007013FF".ToColor()}
	};

	public enum Keywords
	{
		RoyalGuard, RoyalGuards, Who, Vengeance, Justice, Source, Advisor, Advisors, Evil, Goo
	}

	/// <summary>
	/// Codes the manager does not support are ignored and the current language stays.
	/// </summary>
	public static void ChangeLanguage(string languageCode) {

		if(!languageManager.IsCultureSupported(languageCode))
		{
			return;
		}
		
		languageManager.ChangeLanguage(languageCode);
		
	}

	[System.Serializable]
	public struct LanguageCodeFlag {

		public string code;
		public Sprite flag;

		public LanguageCodeFlag(Sprite flag, string code){

			this.flag = flag;
			this.code = code;

		}
	}

	/// <summary>
	/// Returns the first entry whose code contains the given one, so "en" matches an entry coded
	/// "en-GB"; list order decides ties.
	/// </summary>
	public static Sprite GetLanguageFlag(string languageCode){

		if(!instance) return null;

		foreach(LanguageCodeFlag cl in instance.languages)
		if(cl.code.ContainsInvariant(languageCode)) return cl.flag;

		return null;

	}
}
