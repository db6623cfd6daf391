// Stand-in for the SmartLocalization asset's LanguageManager: reads the .resx language files, for running the game's scripts outside Unity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace SmartLocalization
{
	public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

	public class LanguageManager : MonoBehaviour
	{
		// Holds one "Language.<code>.resx" file per language; tests point it at their own data.
		public static string LanguageDataFolder = Path.Combine(AppContext.BaseDirectory, "Resources", "LanguageData");

		static LanguageManager instance;

		public ChangeLanguageEventHandler OnChangeLanguage;

		List<SmartCultureInfo> languages;
		Dictionary<string, string> texts = new Dictionary<string, string>();

		public static LanguageManager Instance {
			get {
				if (instance == null) {
					var go = new GameObject("LanguageManager");
					go.AddComponent<LanguageManager>().Setup();
				}
				return instance;
			}
		}

		public static bool HasInstance { get { return instance != null; } }

		public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

		public int NumberOfSupportedLanguages { get { return languages.Count; } }

		void Awake() { Setup(); }

		// Lists the languages found and loads English (else the first one found), without raising the event.
		void Setup()
		{
			if (instance != null && instance != this) return;
			if (languages != null) return;
			instance = this;
			languages = new List<SmartCultureInfo>();
			if (Directory.Exists(LanguageDataFolder))
				foreach (var f in Directory.GetFiles(LanguageDataFolder, "Language.*.resx").OrderBy(f => f, StringComparer.Ordinal))
					languages.Add(new SmartCultureInfo(Path.GetFileName(f).Split('.')[1]));
			var first = languages.Find(c => c.languageCode == "en") ?? languages.FirstOrDefault();
			if (first != null) Load(first);
		}

		void OnDestroy() { if (instance == this) instance = null; }

		void Load(SmartCultureInfo culture)
		{
			var file = Path.Combine(LanguageDataFolder, "Language." + culture.languageCode + ".resx");
			texts = XDocument.Load(file).Root.Elements("data").ToDictionary(
				d => (string)d.Attribute("name"), d => (string)d.Element("value") ?? "");
			CurrentlyLoadedCulture = culture;
		}

		public void ChangeLanguage(SmartCultureInfo cultureInfo) { ChangeLanguage(cultureInfo.languageCode); }

		public void ChangeLanguage(string languageCode)
		{
			var culture = languages.Find(c => c.languageCode == languageCode);
			if (culture == null) { Debug.LogError("LanguageManager: language not supported: " + languageCode); return; }
			Load(culture);
			if (OnChangeLanguage != null) OnChangeLanguage(this);
		}

		public List<string> GetAllKeys() { return texts.Keys.ToList(); }

		public SmartCultureInfo GetDeviceCultureIfSupported()
		{
			return languages.Find(c => c.languageCode == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
		}

		public List<SmartCultureInfo> GetSupportedLanguages() { return new List<SmartCultureInfo>(languages); }

		public string GetTextValue(string key)
		{
			string value;
			return key != null && texts.TryGetValue(key, out value) ? value : null;
		}

		public bool IsCultureSupported(string languageCode) { return languages.Exists(c => c.languageCode == languageCode); }
	}
}
