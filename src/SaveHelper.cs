/*
 * Keeps the player's progress in one static SaveInfo and wraps each change to it: stars for
 * levels, improvements and achievements, points earned and spent, trophy progress, and settings.
 * SetStarsPerItem is the hub: it awards or charges points, feeds trophy progress, unlocks the next
 * level or improvement tier, and saves, while TrophyProgress and IncrementStarsPerItem call back
 * into it. Most mutators end with Save, which hands the whole SaveInfo to The_Helper.Save; a few
 * flags live directly in PlayerPrefs. A stars value of -1 means locked and 0 means unlocked with
 * none earned. Until Load runs, reads see a fresh default SaveInfo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SaveHelper{
//BEGIN INTERFACE	
	//Configuration
	public static int 	NUM_LEVELS 					= 9;
	public static int 	TRIAL_MAX_LEVEL				= 3;
	
	//Simple Get Functions
	public static int 	GetLastUnlockedLevel(){
		// Scans from the last level down to the first entry that is not -1; with none found the
		// index reaches -1 and is clamped to 0.
		int lastUnlocked = saveInfo.starsPerLevel.Length - 1;
		for(; lastUnlocked >= 0; lastUnlocked--){
			if(saveInfo.starsPerLevel[lastUnlocked] >= 0){ break; } 
		}
		
		return Mathf.Clamp(lastUnlocked, 0, SaveInfo.MAX_ITEMS-1);
	}
	public static int	GetCurrentPoints(){
		return saveInfo.points;
	}
	public static string GetTrophyProgress(int id){
		
		int currentStars 	= GetStarsPerItem(MenuElement.Achievements, id);
		
		// A trophy at its star cap reads as complete; single-star trophies (ids 6 and up) show no
		// counter.
		if(currentStars >= GetMaxStarsPerItem(MenuElement.Achievements, id)){
			return TextManager.GetString("MenuManager.Improvements.Complete");
		}
		else if(GetMaxStarsPerItem(MenuElement.Achievements, id) <= 1){
			return string.Empty;
		}
		// Progress is a running total, so id 0 at one star with 12 progress fills _0_ with 12 and
		// _1_ with 18.
		var s = TextManager.GetString("MenuManager.Improvements.Progress");
		s = s.Replace("_0_", saveInfo.progressPerTrophy[id].ToString());
		s = s.Replace("_1_", GetTrophyGoals(id).ToString());
		
		return s;
	}
	private static int GetTrophyGoals(int id){
		int numStars 		= GetStarsPerItem(MenuElement.Achievements, id);
		int goal			= 1;
		
		// Goals are cumulative totals for the next star: id 0 needs 9, 18, 27; id 1 needs 7, 13,
		// 19; id 2 needs 6, 13, 20. Ids 3 to 5 use fixed tables, and any case not listed keeps the
		// goal of 1.
		switch(id){
			case 0:
				goal			= 9*(numStars + 1);
				break;
			case 1:
				goal			= 1 + 6*(numStars + 1);
				break;
			case 2:
				goal			= 7*(numStars + 1) - 1;
				break;
			case 3:
				if(numStars == 0){
					goal			= 10;
				}
				else if(numStars == 1){
					goal			= 35;
				}
				else if(numStars == 2){
					goal			= 100;
				}
				break;
			case 4:
				if(numStars == 0){
					goal			= 5;
				}
				else if(numStars == 1){
					goal			= 15;
				}
				else if(numStars == 2){
					goal			= 40;
				}
				break;
			case 5:
				if(numStars == 0){
					goal			= 8;
				}
				else if(numStars == 1){
					goal			= 25;
				}
				else if(numStars == 2){
					goal			= 75;
				}
				break;
		}
		
		return goal;
	}
	
	//Logic For Improvement Cost
	public static int	GetImprovementCost(int id){
		int currentStars 	= GetStarsPerItem(MenuElement.Improvements, id);
		// A locked improvement (-1) is priced as if it had zero stars.
		currentStars 		= Mathf.Max(currentStars, 0);
		int maxStars		= GetMaxStarsPerItem(MenuElement.Improvements, id);
		
		return PointsForNextStar(MenuElement.Improvements, id, currentStars, maxStars);
	}
	
	private static int PointsForNextStar(MenuElement element, int id, int currentStars, int maxStars){
		
		// Below zero (locked) or at the cap there is no next star, so the price is 0; unlocking an
		// item through SetStarsPerItem is therefore free.
		if(currentStars < 0 || currentStars >= maxStars)	return 0;
		
		int starPoints		= PointsForNextStar_NoMulti(element, currentStars);
		
		// Single-star items cost all three base steps together: for improvement 3 that is 2+3+4 =
		// 9 before the multiplier.
		if(maxStars == 1){
			starPoints 			 = PointsForNextStar_NoMulti(element, 0);
			starPoints 			+= PointsForNextStar_NoMulti(element, 1);
			starPoints 			+= PointsForNextStar_NoMulti(element, 2);
		}
		
		// Improvement 0 at zero stars costs 2*(0.758*15), about 22.7, rounded to 23; improvement 3
		// costs 9*11.37, about 102.
		return Mathf.RoundToInt(starPoints*ItemMultiplier(element,id));
		
	}
	
	public static void AddExtraPointsVictory(int id, int stars){
		
		// Only ids below NUM_LEVELS earn level bonus points.
		if(id >= NUM_LEVELS) return;
		
		var extraPoints 	= 0f;
		for(int i = 0; i < stars; i++){
			// Stars already held earn a tenth of their price: level 0 with one stored star and a
			// three-star win gives 0.5+7+9 = 16.5, rounded up to 17.
			if(GetStarsPerItem(MenuElement.Levels, id) <= i)	extraPoints += PointsForNextStar(MenuElement.Levels, id, i, 3);
			else extraPoints += PointsForNextStar(MenuElement.Levels, id, i, 3)/10f;
			
		}
		AwardExtraPoints(Mathf.CeilToInt(extraPoints));
	}
	public static void AddExtraPointsTimePlayed(float timePlayed){
		// Mathf.Log with one argument is the natural log: 0 time gives 5*1 = 5, and 100 gives
		// 5*ceil(5.62) = 30.
		var timePoints 	= 5 * Mathf.CeilToInt( Mathf.Log(timePlayed+1) + 1 );
		
		AwardExtraPoints(timePoints);
	}
	public static void AddExtraPointsEnemiesDowned(int enemiesDowned_Points){
		// A tenth, rounded up: 25 gives 3.
		var extraPoints	= Mathf.CeilToInt(enemiesDowned_Points*0.1f);
		
		AwardExtraPoints(extraPoints);
	}
	public static void AddExtraPointsLevelAttempted(int id){
		// Worth the first-star price of that level: level 0 gives 5, level 8 gives 15.
		int extraPoints 	= PointsForNextStar(MenuElement.Levels, id, 0, GetMaxStarsPerItem(MenuElement.Levels, id));
		AwardExtraPoints(extraPoints);
	}
	
	
	private static float ItemMultiplier(MenuElement element, int id){
		
		// Later levels pay more: id 0 gives 1, id 2 gives 2, id 8 gives 3.
		if(element == MenuElement.Levels) return Mathf.Log( id+1, 3 ) + 1;
		// IMPROVEMENT_COST_MULTIPLIER is about 0.758, so tiers 0 and 1 scale by about 11.37 and
		// tier 2 by about 22.7.
		if(element == MenuElement.Improvements) return IMPROVEMENT_COST_MULTIPLIER * ImprovementTierMultiplier(GetImprovementTier(id));
		
		return 1;
	}
	private static int ImprovementTierMultiplier(int tier){
		switch(tier){
			case 0:
				return 15;
			case 1:
				return 15;
			case 2:
				return 30;
			default:
				return 1;
		}
	}
	
	/// <summary>
	/// Base prices before multipliers; star counts outside 0 to 2 and other element types return 0.
	/// </summary>
	private static int PointsForNextStar_NoMulti(MenuElement type, int currentStars){
		if(type == MenuElement.Levels){
			switch(currentStars){
				case 0:
					return 5;	
				case 1:
					return 7;	
				case 2:
					return 9;	
			}
		}
		else if(type == MenuElement.Improvements){
			switch(currentStars){
				case 0:
					return 2;
				case 1:
					return 3;
				case 2:
					return 4;
			}
		}
		return 0;
	}
	/// <summary>
	/// Evaluated once from NUM_LEVELS, which is initialised earlier in textual order: 3*9*16/570 =
	/// 432/570, about 0.758. Later changes to NUM_LEVELS do not update it.
	/// </summary>
	private static float IMPROVEMENT_COST_MULTIPLIER 			= 3*NUM_LEVELS*(NUM_LEVELS+7)*1f/(190*3);
//END INTERFACE

//SAVE	

	private const string _SaveInfoKey				= "SaveInfo";
	private const string _HasRespondedPositively	= "SaveInfo_HasRespondedPositively";
	private const string _HasSeenCongratsMessage	= "SaveInfo_HasSeenCongratsMessage";
	private const string _IsFullVersion				= "SaveInfo_IsFullVersion";
	private const string _HasShownDemoLimits		= "SaveInfo_HasShownDemoLimits";
	private const string _PreviousVersions			= "SaveInfo_PreviousVersions";

	/// <summary>
	/// Star, point and setting accessors read and write this instance, and Load replaces it.
	/// </summary>
	private static SaveInfo saveInfo = new SaveInfo();
	public static float SENSITIVITY {
		get { return saveInfo.sensitivity; }
		// Each setting change writes the whole save at once.
		set { saveInfo.sensitivity = value; Save(); }
	}
	public static bool VIBRATION_ON {
		get { return saveInfo.vibrationOn; }
		set { saveInfo.vibrationOn = value; Save(); }
	}
	public static bool SOUND_ON {
		get { return saveInfo.soundOn; }
		// Also applies the setting to the global listener volume immediately.
		set { saveInfo.soundOn = value; AudioListener.volume = value ? 1 : 0; Save(); }
	}
	
	public static int GetStarsPerItem(MenuElement type, int id){
		
		// Ids past the array size read as -1, the same as locked.
		if(id >= SaveInfo.MAX_ITEMS){ return -1; }
		
		switch(type){
			case MenuElement.Levels:
				return saveInfo.starsPerLevel[id];
			case MenuElement.Improvements:
				return saveInfo.starsPerImprovement[id];
			case MenuElement.Achievements:
				return saveInfo.starsPerAchievement[id];
			default:
				return 0;
		}
	}
	public static int[] SetStarsPerItem(MenuElement type, int id, int numStars){
		// Returns null, not an empty array, for ids past the arrays; the level unlock after the
		// last level lands here.
		if(id >= SaveInfo.MAX_ITEMS){ return null; }
		
		int maxStars						= GetMaxStarsPerItem(type, id);
		numStars 							= Mathf.Min(numStars, maxStars);
		
		var	chainUnlocks 					= new List<int>();
		
		// Update Trial Progress
		int previousBest					= GetStarsPerItem(type, id);
		// Returns early without saving if the item is already capped or the new count is no
		// better.
		if(previousBest >= maxStars) { return chainUnlocks.ToArray(); }
		if(numStars <= previousBest) { return chainUnlocks.ToArray(); }
		// Counts only stars actually earned; an unlock from -1 to 0 gives 0, which TrophyProgress
		// ignores.
		int newStars						= numStars - Mathf.Max(previousBest, 0);
		
		switch(type){
			case MenuElement.Levels:
				// Starting at -1 adds nothing because PointsForNextStar prices that step at 0;
				// going from 0 to 2 stars on level 0 adds 5+7 = 12.
				for(int i = previousBest; i < numStars; i++){
					saveInfo.points								+= PointsForNextStar(MenuElement.Levels, id, i, maxStars);
				}
				
				saveInfo.starsPerLevel[id]	= numStars;
				
				// After this, the first earned star unlocks the next level by raising its -1 to 0;
				// if that level is already unlocked, the nested call returns early.
				TrophyProgress(Achievements.Veteran, newStars);
				//Unlock next level
				if(numStars > 0){ SetStarsPerItem(MenuElement.Levels, id + 1, Mathf.Max( GetStarsPerItem(MenuElement.Levels, id+1), 0 ) ); }
				break;
			case MenuElement.Improvements:
				
				// Charges one star's price, the one after previousBest; an unlock from -1 costs 0.
				saveInfo.points 							-= PointsForNextStar(MenuElement.Improvements, id, previousBest, maxStars);
				
				saveInfo.starsPerImprovement[id]			= numStars;
				
				TrophyProgress(Achievements.Masterful, newStars);
				
				// Capping an improvement opens the next tier.
				if(numStars >= maxStars){ ChainUnlockUpgrades(id, chainUnlocks); }
				
				break;
			case MenuElement.Achievements:
				
				saveInfo.starsPerAchievement[id]			= numStars;
				// Flags the trophy so GetUnseenItems lists it until SawUpdate clears it.
				saveInfo.trophyUpdated[id]					= true;
				
				TrophyProgress(Achievements.OverAchiever, newStars);
				
				break;
		}
		
		// Nested calls from level unlocks, chain unlocks and trophy stars save on their own before
		// this one.
		Save();
		
		return chainUnlocks.ToArray();
	}
	
	//BEGIN-Trophies
	internal static bool PassedLevelWithAchievement(Achievements trophy){
		return TrophyProgress(trophy, 1);
	}
	
	private static int GetMaxImprovementCost(){
		
		var max 	= 0;
		
		for(int i = 0; i < SaveInfo.MAX_ITEMS; i++){
			// Finds the dearest next star among unlocked, uncapped improvements.
			if(GetImprovementCost(i) > max	&& 
				GetStarsPerItem(MenuElement.Improvements, i) >= 0	&&
				GetStarsPerItem(MenuElement.Improvements, i) < GetMaxStarsPerItem(MenuElement.Improvements, i)){
				
				max 	= GetImprovementCost(i);
				
			}
		}
		return max;
	}
	
	public static List<int> GetUnseenItems(MenuElement element){
		
		List<int> itemsIds 	= new List<int>();
		
		if(element == MenuElement.Improvements 		&& 
		   GetCurrentPoints() < GetMaxImprovementCost() ){
			return itemsIds;
		}
		
		for(int i = 0; i < SaveInfo.MAX_ITEMS; i++){
			//Point Condition
			if(element == MenuElement.Improvements){
				
				if(GetCurrentPoints() < GetImprovementCost(i)){ continue; }
				if(GetStarsPerItem(MenuElement.Improvements, i) < 0){ continue; }
				if(GetStarsPerItem(MenuElement.Improvements, i) >= 
					GetMaxStarsPerItem(MenuElement.Improvements, i)){ continue; }
				
				itemsIds.Add(i);
				
			}
			else if(element == MenuElement.Achievements && saveInfo.trophyUpdated[i]){
				
				itemsIds.Add(i);
				
			}
		}

		return itemsIds;
	}

	public static bool[] CheckTrophies(){
		var hasLeveledUpTrophy 	= new bool[SaveInfo.MAX_ITEMS];
		// Four passes let a trophy whose stored progress already passes several goals gain one
		// star per pass, enough to reach the three-star cap.
		for(int j = 0; j <= 3; j++){
			for(int i = 0; i < SaveInfo.MAX_ITEMS; i++){
				if(	saveInfo.progressPerTrophy[i] >= GetTrophyGoals(i)){
					// The OR keeps a true from any pass; IncrementStarsPerItem returns false once
					// the trophy is capped.
					hasLeveledUpTrophy[i] |= IncrementStarsPerItem(MenuElement.Achievements, i);
				}
			}	
		}
		
		return hasLeveledUpTrophy;
	}
	
	public static bool IncrementStarsPerItem(MenuElement type, int id){
		if(GetStarsPerItem(type, id) >= GetMaxStarsPerItem(type, id)){ return false; }
		
		// Adding one to a locked item (-1) unlocks it at 0 rather than earning a star.
		SetStarsPerItem(type, id, GetStarsPerItem(type, id) + 1);
		return true;
	}
	
	public static int GetMaxStarsPerItem(MenuElement type, int id){
		switch(type){
			case MenuElement.Levels:
				return 3;
			case MenuElement.Improvements:
				// Improvement 3 and achievements 6 to 8 are single-star items.
				return id == 3 ? 1 : 3;
			case MenuElement.Achievements:
				return id >= 6 ? 1 : 3;
			case MenuElement.Info:
				return 0;
			default:
				return 0;
		}
	}
	
	private static int GetImprovementTier(int id){
		// Ids 0 to 2 are tier 0, id 3 is tier 1, and ids 4 and up are tier 2.
		if(id <= 2) return 0;
		if(id == 3) return 1;
		return 2;
	}
	
	private static void ChainUnlockUpgrades(int id, List<int> chainUnlocks){
		switch(GetImprovementTier(id)){
			case 0:
				// Each of improvements 0 to 2 lands here when capped; only the first changes
				// anything, as later calls find 3 already unlocked and return early, though 3 is
				// still added to chainUnlocks each time.
				SetStarsPerItem(MenuElement.Improvements, 3, 0);
				chainUnlocks.Add(3);
				break;
			case 1:
				SetStarsPerItem(MenuElement.Improvements, 4, 0);
				SetStarsPerItem(MenuElement.Improvements, 5, 0);
				SetStarsPerItem(MenuElement.Improvements, 6, 0);
				chainUnlocks.AddRange(new int[]{4,5,6});
				break;
			// Tier 2 unlocks nothing; ids 7 and 8 are not opened here.
			case 2:
				break;
		}
	}
	
	public static bool PwnedEnemy(){ return TrophyProgress(Achievements.ForJustice, 1); }
	public static bool ChainPwnedEnemies(int increment){ return TrophyProgress(Achievements.Relentless, increment); }
	public static bool UsedPowerUp(){ return TrophyProgress(Achievements.ElementallyFavored, 1); }
	
	//Returns true if achievement is so far only awaiting display
	private static bool TrophyProgress(Achievements trophy, int increment){
		bool didAwardStar = false;
		
		// Zero or negative increments change nothing and skip the save.
		if(increment <= 0){ return false; }
		
		int t = (int)trophy;
		
		saveInfo.progressPerTrophy[t]		+= increment;
		
		// At most one star per call even if progress passes several goals; CheckTrophies catches
		// up the rest. The star path saves through SetStarsPerItem, and the other branch saves
		// here.
		if(saveInfo.progressPerTrophy[t] 	>= GetTrophyGoals(t) &&
		GetStarsPerItem(MenuElement.Achievements, t) < GetMaxStarsPerItem(MenuElement.Achievements, t)){
			didAwardStar = true;
			IncrementStarsPerItem(MenuElement.Achievements, t);
			AnalyticsHelper.AchievementUnlocked(t);
		}
		else{ Save(); }
		
		return didAwardStar;
	}
	
	public static void SawUpdate(MenuElement element, int id){

		if(id < 0 || id >= SaveInfo.MAX_ITEMS) return;
		// Achievements already seen return without saving.
		if(element == MenuElement.Achievements && saveInfo.trophyUpdated[id] == false){ return; }
		
		if(element == MenuElement.Achievements){ saveInfo.trophyUpdated[id] = false; }
		
		// The congratulations show when the capped OverAchiever trophy is viewed; this method does
		// not set hasSeenCongratsMessage.
		if(element 											== MenuElement.Achievements 	&& 
			id 												== (int)Achievements.OverAchiever	&& 
			GetStarsPerItem(element, id) 					>= GetMaxStarsPerItem(element, id)	&&
			!hasSeenCongratsMessage){
			
			ConfirmationManager.Display_Congrats();
		
		}
		 
		Save();
	}
	
	private static int GetStarsPerElement(MenuElement element){
		var elementStars	= 0;
		for(int i = 0; i < SaveInfo.MAX_ITEMS; i++){
			// Locked items (-1) count as zero stars.
			elementStars	+= Mathf.Max(0, GetStarsPerItem(element, i));
		}
		return elementStars;
	}
	private static int GetMaxStarsPerElement(MenuElement element){
		var elementStars	= 0;
		for(int i = 0; i < SaveInfo.MAX_ITEMS; i++){
			// With MAX_ITEMS 9 this totals 27 for levels, 25 for improvements and 21 for
			// achievements.
			elementStars	+= Mathf.Max(0, GetMaxStarsPerItem(element, i));
		}
		return elementStars;
	}
	
	//Resets the save file completely, useful for testing
	public static void Reset(){
		// Load runs first so version tracking and the sound setting are applied before the data is
		// replaced with defaults and saved.
		Load();
		
		saveInfo					= new SaveInfo();
		
		Save();
	}
	public static void MaxLevels(){
		Load();
		
		saveInfo.MaxLevels();
		
		Save();
	}
	public static void MaxUpgrades(){
		Load();
		
		saveInfo.MaxUpgrades();
		
		Save();
	}
	public static void GetRich(){
		Load();
		
		saveInfo.points	+= 300;
		Save();
	}
	
	public static void Load(){
		// Runs against the current in-memory data, before it is replaced by the loaded one.
		CheckTrophies(); //Early load check
		
		// The_Helper.Load receives a fresh default SaveInfo, and its result becomes the live save.
		saveInfo				= The_Helper.Load(new SaveInfo());
		
		AudioListener.volume	= SOUND_ON ? 1 : 0;
		
		var versions	= new PreviousVersions(previousVersions);
		if(!versions.list.ContainsInvariant(Application.version)){
			// A save key already present while no version was ever recorded marks the install as
			// the full version and refreshes both menus.
			if(PlayerPrefs.HasKey(_SaveInfoKey) && versions.list.Count == 0){
				isFullVersion	= true;
				IntroUIManager.Refresh();
				MenuManager.Refresh();
			}
			
			versions.list.Add(Application.version);
			
			Debug.Log(Application.version);
			Debug.Log(versions.list.ToReadableString());
			
			// Stored through the private setter, which serialises to XML in PlayerPrefs and also
			// saves.
			SaveHelper.previousVersions	= new PreviousVersions(versions);
		}
	}
	
	private static void Save(){ The_Helper.Save(saveInfo); }
	
	public static void AwardExtraPoints(int points){
		// Zero or negative awards are ignored without a save.
		if(points <= 0){ return; }
		
		saveInfo.points		+= points;
		
		Save();
	}
	
	public static void MarkIntroWatched(){
		if(saveInfo.hasWatchedIntro){ return; }
		
		AnalyticsHelper.GamePurchased();
		saveInfo.hasWatchedIntro = true;
		Save();
	}
	
	public static void MarkOutroWatched(){
		if(saveInfo.hasWatchedOutro){ return; }
		
		saveInfo.hasWatchedOutro = true;
		
		AnalyticsHelper.GameCompleted(saveInfo);
		
		Save();
	}
	
	public static void MarkRespondedToRating(){
		if(saveInfo.hasBeenAskedToRate){ return ; }
		
		saveInfo.hasBeenAskedToRate = true;
		Save();
	}
	
	public static void AddPlayTime(int timeTaken){
		// Does not save; the time is written with the next Save call.
		saveInfo.timePlayed	+= timeTaken;
	}
	
	public static void GameOverDefeat(int levelId){
		if(levelId < 0 || levelId >= SaveInfo.MAX_ITEMS){ return; }
		// Failures are counted only until the level earns its first star.
		if(GetStarsPerItem(MenuElement.Levels, levelId) >= 1 ){ return; }
		
		saveInfo.failedAttemptsPerLevel[levelId]++;
		Save();
	}
	
	public static bool		hasWatchedIntro 			{ get { return saveInfo.hasWatchedIntro; } }
	public static bool		hasWatchedOutro 			{ get { return saveInfo.hasWatchedOutro; } }
	public static bool		hasRespondedToRating 		{ get { return saveInfo.hasBeenAskedToRate; } }
	/// <summary>
	/// Returns a new TeamInfo holding a copy of the improvement stars, so later purchases do not
	/// change it.
	/// </summary>
	public static TeamInfo	teamInfo 					{ get { return new TeamInfo(saveInfo.starsPerImprovement); } }
	
	public static bool		hasRespondedPositively		{ 
		// An unset key reads as -1, which counts as false; the setter also saves the main data.
		get { return PlayerPrefs.GetInt( _HasRespondedPositively 	, -1) >= 1; } 
		set { PlayerPrefs.SetInt( _HasRespondedPositively 	, value ? 1 : 0 ); Save(); }
	}
	public static bool		hasSeenCongratsMessage		{ 
		get { return PlayerPrefs.GetInt( _HasSeenCongratsMessage 	, -1) >= 1; } 
		set { PlayerPrefs.SetInt( _HasSeenCongratsMessage 	, value ? 1 : 0 ); Save(); }
	}
	public static bool		isFullVersion				{ 
		get { 
			var isFullVersion	 = PlayerPrefs.GetInt( _IsFullVersion 		, -1) >= 1;
			return isFullVersion;
		} 
		set { PlayerPrefs.SetInt( _IsFullVersion 		, value ? 1 : 0 ); Save(); }
	}
	public static bool		hasShownDemoLimits			{ 
		get { 
			var hasShownDemoLimits	 = PlayerPrefs.GetInt( _HasShownDemoLimits 	, -1) >= 1;
			return hasShownDemoLimits;
		} 
		set { PlayerPrefs.SetInt( _HasShownDemoLimits 		, value ? 1 : 0 ); Save(); }
	}
	
	
	//Previous Versions
	public static PreviousVersions previousVersions		{ 
		get { 
			// Deserialised on every read, so each access returns a new object; with no key stored
			// it falls back to the serialised form of a new PreviousVersions.
			return PlayerPrefs.GetString( _PreviousVersions, The_Helper.XmlSerializeToString(new PreviousVersions()) ).XmlDeserializeFromString<PreviousVersions>(); 
		} 
		private set { PlayerPrefs.SetString( _PreviousVersions, The_Helper.XmlSerializeToString(value) ); Save(); }
	}
}
//BEGIN A
	[Serializable]
	public class TeamInfo{
		
		/// <summary>
		/// Sized to SaveInfo.MAX_ITEMS; the copying constructor needs a source no longer than that.
		/// </summary>
		public int[] starsPerImprovement 		= new int[SaveInfo.MAX_ITEMS];
		
		public TeamInfo(){}
		
		public TeamInfo(int[] starsPerImprovement){
			// Copies the int values, so the snapshot is independent of the source array.
			starsPerImprovement.CopyTo(this.starsPerImprovement, 0);
		}
		
		
		
	}

	//BreakDown
	// Persistant Members
	// Utility Methods
	[Serializable]
	public class SaveInfo {
		
		//Data
		public bool hasWatchedIntro;
		public bool hasWatchedOutro;
		public bool hasBeenAskedToRate;
		
		public int points;
		public int timePlayed;
		
		public int[] starsPerLevel						= new int[MAX_ITEMS];
		public int[] starsPerImprovement				= new int[MAX_ITEMS];
		public int[] starsPerAchievement				= new int[MAX_ITEMS];
		public bool[] trophyUpdated						= new bool[MAX_ITEMS]; //Marks that the player has not seen an update that enables him to increment a star
		public int[] progressPerTrophy					= new int[MAX_ITEMS];
		
		//Other Settings
		public float sensitivity						= 15;
		public bool vibrationOn							= true;
		public bool soundOn								= true;
		
		//Analytics
		public int[] failedAttemptsPerLevel				= new int[MAX_ITEMS];
	//END MEMBERS
		
		public SaveInfo(){
			timePlayed		= 0;
			for(int i = 0; i < MAX_ITEMS; i++){
				// -1 marks locked levels and improvements; achievements have no locked state and
				// start at 0.
				starsPerLevel[i]		= -1;
				starsPerImprovement[i]	= -1;
				starsPerAchievement[i]	= 0;
				progressPerTrophy[i]	= 0;
				
				failedAttemptsPerLevel[i]	= 0;
				trophyUpdated[i]		= false;
			}
			
			starsPerLevel[0]		= 0;		//Unlock the 1st level
			
			// Improvements 0 to 2 start unlocked; the rest open through ChainUnlockUpgrades.
			starsPerImprovement[0]	= 0;
			starsPerImprovement[1]	= 0;
			starsPerImprovement[2]	= 0;
		}
	//BEGIN INTERFACE	
		public static int MAX_ITEMS						= 9;
		
		public void MaxUpgrades(){
			for(int i = 0; i < MAX_ITEMS; i++){
				// Sets every slot to 3 directly, with no unlocking logic, points or trophy
				// progress.
				starsPerImprovement[i]	= 3;
			}
		}
		public void MaxLevels(){
			for(int i = 0; i < MAX_ITEMS; i++){
				starsPerLevel[i]		= 3;
			}
		}
	//END INTERFACE
	}
//END A
