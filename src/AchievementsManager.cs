/*
 * Signs the player in to Google Play Games, announces the result through two static events, and
 * unlocks achievements. Awake makes Play Games the backend behind UnityEngine.Social before Start
 * begins the first sign-in. A flag array indexed by ManagerState stops overlapping sign-in
 * attempts. Each achievement is reported once per device: after a successful report, a stored
 * timestamp key blocks any later report. Every unlock call is also sent to analytics.
 */
using UnityEngine;
using GooglePlayGames;
using System;

public class AchievementsManager : MonoBehaviour {

	/// <summary>
	/// One flag per ManagerState value, indexed by casting the enum to int, so its length must
	/// track the enum's member count.
	/// </summary>
	private bool[] managerState;
	/// <summary>
	/// Prefix for storage keys; achievement 3 is stored as "playerAchievement3".
	/// </summary>
	private string achivementDataVariable = "playerAchievement";
	private string[] achievementIDs = new string[] { "YOUR_ACHIEVEMENT_ID_1", "YOUR_ACHIEVEMENT_ID_2", "YOUR_ACHIEVEMENT_ID_3", "YOUR_ACHIEVEMENT_ID_4", "YOUR_ACHIEVEMENT_ID_5" };

	public delegate void GooglePlayGamesLoggedIn();
	/// <summary>
	/// Static, so subscribers hear sign-ins started by any instance; the null checks below are
	/// needed because raising an event with no subscribers would throw.
	/// </summary>
	public static event GooglePlayGamesLoggedIn OnGooglePlayGamesLoggedIn;

	public delegate void GooglePlayGamesLoggedOut();
	public static event GooglePlayGamesLoggedOut OnGooglePlayGamesLoggedOut;

	enum ManagerState {
		LoggingIn,
		LoadingLeaderboard,
		SendingScore,
		SendingScoreChallenge,
		LoadingFriends
	}

	private void OnEnable() {
	}

	private void OnDisable() {
	}

	private void OnApplicationQuit() {
		
	}

	private void Awake() {

		int numManagerStates = Enum.GetNames(typeof(ManagerState)).Length;
		managerState = new bool[numManagerStates];
		for(int i = 0; i < managerState.Length; i++) {
			managerState[i] = false;
		}

		// Activate must run here in Awake so that Social calls made from Start, including the
		// sign-in, go to Play Games.
		PlayGamesPlatform.DebugLogEnabled = false;
		// Activate the Google Play Games platform
		PlayGamesPlatform.Activate();
	}

	private void Start() {

		Activate();
	}

	public void Activate() {

		// While an Authenticate call is still pending, repeat calls are ignored; the flag is
		// cleared only inside the callback, after the event has fired.
		if(!managerState[(int)ManagerState.LoggingIn]) {

			managerState[(int)ManagerState.LoggingIn] = true;

			UnityEngine.Social.localUser.Authenticate((bool success) => {

				if(success) {

					if(OnGooglePlayGamesLoggedIn != null) {

						OnGooglePlayGamesLoggedIn();
					}

				} else {

					if(OnGooglePlayGamesLoggedOut != null) {

						OnGooglePlayGamesLoggedOut();
					}
				}

				managerState[(int)ManagerState.LoggingIn] = false;
			});
		}
	}

	public void Deactivate() {

		// The logged-out event fires only when a signed-in user was actually signed out.
		if(UnityEngine.Social.localUser.authenticated) {

			GooglePlayGames.PlayGamesPlatform.Instance.SignOut();

			if(OnGooglePlayGamesLoggedOut != null) {

				OnGooglePlayGamesLoggedOut();
			}
		}
	}

	public void ToggleLogIn() {

		if(!UnityEngine.Social.localUser.authenticated) {
			
			Activate();

		} else {

			Deactivate();
		}
	}

	public void OpenAchievements() {

		// When not signed in, this starts sign-in instead of showing the UI, so the player must
		// tap again after logging in.
		if(!UnityEngine.Social.localUser.authenticated) {
			
			Activate();

		} else {

			UnityEngine.Social.ShowAchievementsUI();
		}
	}

	public void CompleteAchivement(int _achievementId = 0) {

		if(UnityEngine.Social.localUser.authenticated) {

			// IDs are 1-based and 0 is the default, so 0 or a negative ID skips reporting but is
			// still logged to analytics below.
			if(_achievementId >= 1) {

				string achievementVariable = achivementDataVariable + _achievementId;

				if(!Manager.instance.storageManager.HasLong(achievementVariable)) {

					// ID 1 maps to achievementIDs[0]; 100 marks the achievement fully complete.
					UnityEngine.Social.ReportProgress(achievementIDs[_achievementId - 1], 100.0f, (bool success) => {

						if(success) {

							// The key is saved only on success, so a failed report is retried on
							// the next call.
							Manager.instance.storageManager.SaveLong(achievementVariable, Manager.instance.helperManager.UnixTimeNow());
						}
					});
				}
			}
		}

		Manager.instance.analyticsManager.LogEvent("Achievement-" + _achievementId);
	}
}
