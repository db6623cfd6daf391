/*
 * Holds shared game constants: colours parsed from hex strings by The_Helper.ToColor, one
 * LevelInfo per level, base points and energy, and power-up prices. The language code is read from
 * PlayerPrefs on each access and is "en" when unset.
 */
using UnityEngine;

public static class StaticValues{
//BEGIN INTERFACE
	public static bool UNLOCK_MODE						= false;
	public static string LANGUAGE_CHOSEN { get { return PlayerPrefs.GetString("languageCode", "en"); } } // the language the player chose, as TextManager keeps it
	
	public static readonly Color gooColor 				= The_Helper.ToColor("007013FF");
	public static readonly Color royalGuardColor		= The_Helper.ToColor("43DDFFFF");
	public static readonly Color enemyColor				= The_Helper.ToColor("FFF93EFF");
	public static readonly Color advisorColor			= The_Helper.ToColor("FF8640FF");
	
	public static readonly Color royalGuard_TextColor	= The_Helper.ToColor("216D7DFF");
	public static readonly Color advisor_TextColor		= The_Helper.ToColor("B65F2DFF");
	
	public static readonly Color crackColor				= The_Helper.ToColor("5E5601FF");
	
	/// <summary>
	/// Nine entries, indexed by level id, matching SaveHelper.NUM_LEVELS.
	/// </summary>
	public static readonly LevelInfo[] levelInfo		= new LevelInfo[]{
		new LevelInfo(240, "Cellar"),
		new LevelInfo(120, "Cellar"),
		new LevelInfo(150, "Bridge"),
		new LevelInfo(180, "Dodecagon"),
		new LevelInfo(120, "Rise"),
		new LevelInfo(150, "Diamond"),
		new LevelInfo(180, "Diamond"),
		new LevelInfo(180, "Octagon"),
		new LevelInfo(180, "Octagon")
	};
	
	public static int BASE_STARTING_POINTS				= 21;
	
	public static int BASE_ENERGY_PER_TURN				= 4;
	
	public static int PowerUpCost(PowerUp pU){
		// Prices rise by 4 from Strength to Darkening; any other power-up costs 0.
		switch(pU){
			case PowerUp.Strength:
				return 3;
			case PowerUp.Return:
				return 7;
			case PowerUp.Fellowship:
				return 11;
			case PowerUp.Darkening:
				return 15;
			default:
				return 0;
		}
	}
//END INTERFACE
}
