// Stand-in for Unity's Social API: a plain stand-in forwarding to the platform that is active, the one that
// PlayGamesPlatform.Activate() installs.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> _callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }

		void ReportProgress(string _achievementID, double _progress, Action<bool> _callback);

		void ShowAchievementsUI();
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static ISocialPlatform Active { get; set; }

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportProgress(string _achievementID, double _progress, Action<bool> _callback)
		{
			Active.ReportProgress(_achievementID, _progress, _callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}
	}
}
