// Stand-in for the Google Play Games sign-in and achievements service: Activate installs it as Social's
// platform; sign-in succeeds unless a test says otherwise; achievements reported while signed in are kept,
// and the achievements UI opening is counted.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			public void Authenticate(Action<bool> _callback)
			{
				authenticated = !signInFails;
				Console.WriteLine("[Play Games] " + (authenticated ? "signed in" : "sign-in failed"));
				_callback(authenticated);
			}
		}

		public static bool DebugLogEnabled { get; set; }
		public static PlayGamesPlatform Instance { get; private set; }

		/// <summary>
		/// The stand-in's own: set by a test to make sign-in fail.
		/// </summary>
		public static bool signInFails;

		/// <summary>
		/// The stand-in's own: the achievements reported, and how often the achievements UI was opened.
		/// </summary>
		public readonly List<string> reportedAchievements = new List<string>();
		public int achievementsUIShown;

		private readonly LocalUser user = new LocalUser();

		public ILocalUser localUser { get { return user; } }

		public static PlayGamesPlatform Activate()
		{
			if(Instance == null) {
				Instance = new PlayGamesPlatform();
			}
			Social.Active = Instance;
			return Instance;
		}

		public void SignOut()
		{
			user.authenticated = false;
			Console.WriteLine("[Play Games] signed out");
		}

		public void ReportProgress(string _achievementID, double _progress, Action<bool> _callback)
		{
			if(user.authenticated) {
				reportedAchievements.Add(_achievementID);
				Console.WriteLine("[Play Games] achievement " + _achievementID + " reported");
			}
			_callback(user.authenticated);
		}

		public void ShowAchievementsUI()
		{
			achievementsUIShown++;
			Console.WriteLine("[Play Games] achievements shown");
		}

		internal static void Reset()
		{
			Instance = null;
			signInFails = false;
		}
	}
}
