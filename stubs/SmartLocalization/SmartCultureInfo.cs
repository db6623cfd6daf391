// Stand-in for the SmartLocalization asset's SmartCultureInfo: plain, for running the game's scripts outside Unity.
namespace SmartLocalization
{
	public class SmartCultureInfo
	{
		public string languageCode;

		public SmartCultureInfo(string languageCode) { this.languageCode = languageCode; }
	}
}
