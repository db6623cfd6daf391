/*
 * Reports gameplay and purchase events to Unity Analytics. Each custom event builds a fresh
 * string-keyed parameter dictionary and sends it with Analytics.CustomEvent. MatchEnded updates
 * two static match counters, and SessionEnd reports whatever they hold when it is called.
 * GamePurchased logs a transaction instead of a custom event. GameCompleted flattens a save record
 * into one large event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public static class AnalyticsHelper {
	/// <summary>
	/// Incremented only in MatchEnded's normal branch, where level IDs up to 8 count as offline and
	/// higher ones as online; early quits are never counted.
	/// </summary>
	public static int OFFLINE_MATCHES;
	public static int ONLINE_MATCHES;

	public static void SessionEnd() {
		string name = "SessionEnded";
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		// Time.time is seconds since startup, rounded to a whole number, e.g. 125.6 becomes 126.
		parameters.Add("sessionDuration", Mathf.RoundToInt(Time.time));
		parameters.Add("offlineMatches", OFFLINE_MATCHES);
		parameters.Add("onlineMatches", ONLINE_MATCHES);
		Analytics.CustomEvent(name, parameters);
	}

	public static void SealBroken() {
		string name = "SealBroken";
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		Analytics.CustomEvent(name, parameters);
	}

	public static void GamePurchased() {
		// Debug builds return before the transaction, so test purchases are never logged.
		if (Debug.isDebugBuild) {  // Avoid unit testing purchases
			return;
		}
		// Submit a sale transaction for the normal price of the game in euros.
		Analytics.Transaction("Purchased Game Android (" + The_Helper.AddSpacesBeforeCapitals(The_Helper.Android_getMarketPlace().ToString()) + ")", 1.97m, "EUR");
	}

	public static void AchievementUnlocked(int achievementID) {
		string title = Info.GetInfo(MenuElement.Achievements, achievementID).title;
		int numStars = SaveHelper.GetStarsPerItem(MenuElement.Achievements, achievementID);

		string name = "AchievementUnlocked";
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("achievementTitle", title);
		parameters.Add("achievementStars", numStars);
		Analytics.CustomEvent(name, parameters);
	}

	public static void MatchEnded(int levelID, int timeTaken, int roundsPlayed, int[] powerUpsUsed, bool success) {
		Dictionary<string, object> parameters;
		// All three conditions must hold for the early branch. For example, 1 round, 10 seconds
		// and a failure gives MatchEndedEarly, while 1 round in 12 seconds gives a normal
		// MatchEnded.
		if (roundsPlayed < 2 && timeTaken < 12 && !success) {  // Should mean they quit early
			string name = "MatchEndedEarly";
			parameters = new Dictionary<string, object>();
			parameters.Add("levelID", levelID);
			parameters.Add("timeTaken", timeTaken);
			parameters.Add("roundsPlayed", roundsPlayed);
			Analytics.CustomEvent(name, parameters);
		} else {
			string name = "MatchEnded";
			parameters = new Dictionary<string, object>();
			parameters.Add("levelID", levelID);
			parameters.Add("timeTaken", timeTaken);
			parameters.Add("roundsPlayed", roundsPlayed);
			// powerUpsUsed must have at least four entries, read in this fixed order; a shorter
			// array throws IndexOutOfRangeException.
			parameters.Add("pU_Force", powerUpsUsed[0]);
			parameters.Add("pU_Return", powerUpsUsed[1]);
			parameters.Add("pU_Fellowship", powerUpsUsed[2]);
			parameters.Add("pU_Darkening", powerUpsUsed[3]);
			parameters.Add("success", success);
			Analytics.CustomEvent(name, parameters);

			// Level 8 counts as offline and level 9 as online.
			if (levelID <= 8) { OFFLINE_MATCHES++; } else { ONLINE_MATCHES++; }
		}
	}

	internal static void GameCompleted(SaveInfo saveInfo) {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("totalTimePlayed", saveInfo.timePlayed);

		for (int i = 0; i < saveInfo.failedAttemptsPerLevel.Length; i++) {
			// Keys take the Roman form of the index from ToRoman, starting from index 0.
			parameters.Add("failedAttempts_" + The_Helper.ToRoman(i), saveInfo.failedAttemptsPerLevel[i]);
		}
		for (int i = 0; i < saveInfo.starsPerLevel.Length; i++) {
			string levelName = Info.GetInfo(MenuElement.Levels, i).title;
			// Titles become keys directly. Empty titles are skipped, and a title already used as
			// any key keeps its first value, because Dictionary.Add throws on a duplicate key.
			if (levelName.CompareTo(string.Empty) != 0 && !parameters.ContainsKey(levelName)) {
				parameters.Add(levelName, saveInfo.starsPerLevel[i]);
			}
		}
		for (int i = 0; i < saveInfo.starsPerImprovement.Length; i++) {
			string improvementName = Info.GetInfo(MenuElement.Improvements, i).title;
			if (improvementName.CompareTo(string.Empty) != 0 && !parameters.ContainsKey(improvementName)) {
				parameters.Add(improvementName, saveInfo.starsPerImprovement[i]);
			}
		}
		// The same rule applies here, so achievement titles that clash with level or improvement
		// titles are dropped.
		for (int i = 0; i < saveInfo.starsPerAchievement.Length; i++) {
			string achievementName = Info.GetInfo(MenuElement.Achievements, i).title;
			if (achievementName.CompareTo(string.Empty) != 0 && !parameters.ContainsKey(achievementName)) {
				parameters.Add(achievementName, saveInfo.starsPerAchievement[i]);
			}
		}

		string name = "GameCompleted";
		Analytics.CustomEvent(name, parameters);
	}
}
