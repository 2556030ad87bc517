/*
 * Maps achievement keys to platform IDs and reports achievement progress through the Social API,
 * which Setup points at Google Play Games. A JSON resource is loaded into a static key-to-ID
 * table, and GetSetting reloads it on any miss. The PlayerPrefs flag "DisableGameCenter" is shared
 * state between the methods: Setup, the login callback and AchievementProgress read it, and those
 * same methods plus DisableGameCenter and AuthenticateGameCenter write it. Setup must run first so
 * that Social calls go to the activated platform.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class AchievementManager {

	private static Dictionary<string, string> settings = new Dictionary<string, string>();

	/// <summary>
	/// Clear is needed because Add throws on a key that is already present, so reloading into a
	/// filled table would fail. Each top-level JSON property becomes one entry, with its value
	/// turned to text.
	/// </summary>
	private static void fillSettings() {
		settings.Clear();

		var jsonTextFile = Resources.Load("JSON/AchievementsGoogle") as TextAsset;
		Newtonsoft.Json.Linq.JObject jsonTextFileObject = Newtonsoft.Json.Linq.JObject.Parse(jsonTextFile.text);

		foreach(var element in jsonTextFileObject) {
			settings.Add(element.Key, element.Value.ToString());
		}
	}

	/// <summary>
	/// On a miss the table is reloaded once. If the key is still missing, the key itself is
	/// returned and used as the platform ID, e.g. "ALogin" stays "ALogin".
	/// </summary>
	public static string GetSetting(string key) {
		if(settings.ContainsKey(key) == false) {
			fillSettings();
		}

		if(settings.ContainsKey(key) == false) {
			return key;
		}

		return settings[key];
	}

	private static Action<bool> pz;

	public static void Setup() {
		fillSettings();
		// create client config
		var config = (new PlayGamesClientConfiguration.Builder()).Build();
		// initialize and activate the platform
		PlayGamesPlatform.InitializeInstance(config);
		// disable debugging output
		PlayGamesPlatform.DebugLogEnabled = false;
		PlayGamesPlatform.Activate();

		// A player with no stored flag is not signed in automatically until UserPrefs "daysPlayed"
		// reaches 3, unless AuthenticateGameCenter is called.
		if(PlayerPrefs.HasKey("DisableGameCenter") == false && UserPrefs.GetInt("daysPlayed", 0) < 3) {
			return;
		}

		if(PlayerPrefs.GetInt("DisableGameCenter", 0) == 1) {
			return;
		}

		GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);

		loginGameCenter();
	}

	public static void DisableGameCenter() {
		PlayerPrefs.SetInt("DisableGameCenter", 1);
	}

	/// <summary>
	/// Clears the opt-out flag right after starting the login. A failed login that happens while
	/// the network is reachable can set the flag to 1 again.
	/// </summary>
	public static void AuthenticateGameCenter() {
		loginGameCenter();
		PlayerPrefs.SetInt("DisableGameCenter", 0);
	}

	private static void loginGameCenter() {
		Social.localUser.Authenticate(success => {
			if(success) {
				// A missing flag means no login has ever finished, so unlocks earned earlier are
				// reported once based on the current level. For example, level 10 reports Guide
				// and Bucket but not Moves.
				bool firstLogin = PlayerPrefs.HasKey("DisableGameCenter") == false;
				PlayerPrefs.SetInt("DisableGameCenter", 0);
				AchievementProgress("ALogin", 100);

				if(firstLogin) {
					int level = UserPrefs.GetInt("CurrentLevel", 0);
					if(level >= 4) {
						AchievementProgress("AUnlockedGuide", 100);
					}
					if(level >= 7) {
						AchievementProgress("AUnlockedBucket", 100);
					}
					if(level >= 22) {
						AchievementProgress("AUnlockedMoves", 100);
					}
				}
			}
			else if(Application.internetReachability != NetworkReachability.NotReachable) {
				DisableGameCenter();
			}
		});
	}

	public static void AchievementProgress(string achievement, double progress) {
		if(PlayerPrefs.GetInt("DisableGameCenter", 0) == 1 && Social.localUser.authenticated == false) {
			return;
		}

		if(Social.localUser.authenticated == false) {
			Debug.Log("gamecenter user not authenticated");
			return;
		}

		// Values below 100 become whole-step increments, e.g. 20.7 adds 20 steps. A value of 100
		// or more reports the achievement as complete.
		if(progress < 100) {
			GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(GetSetting(achievement), Mathf.FloorToInt((float)progress), (success) => {
				Debug.Log("increment achievement " + achievement + " " + success);
			});
			return;
		}

		Social.ReportProgress(GetSetting(achievement), progress, (result) => {
			Debug.Log("reported achievement " + achievement + " " + result);
		});
	}
}
