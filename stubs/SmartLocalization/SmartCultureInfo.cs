// Stand-in for the SmartLocalization asset's SmartCultureInfo: plain, for running the game's scripts outside Unity.
using System.Globalization;

namespace SmartLocalization
{
	public class SmartCultureInfo
	{
		public string languageCode;
		public string englishName;
		public string nativeName;

		// The names come from .NET's culture data; the code stands in when it has none.
		public SmartCultureInfo(string languageCode)
		{
			this.languageCode = languageCode;
			englishName = nativeName = languageCode;
			try {
				var c = CultureInfo.GetCultureInfo(languageCode);
				englishName = c.EnglishName;
				nativeName = c.NativeName;
			}
			catch (CultureNotFoundException) {}
		}
	}
}
