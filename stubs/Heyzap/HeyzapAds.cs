// Stand-in for the Heyzap ad service: once started, Fetch makes an interstitial available and reports
// "available"; Show reports "show", and "hide" when the ad closes, which it does by itself after
// adLength seconds of game time.
using System;
using UnityEngine;

namespace Heyzap
{
	public static class HeyzapAds
	{
		/// <summary>
		/// The stand-in's own: whether the service was started.
		/// </summary>
		public static bool started;

		public static void Start(string _publisherId, int _options)
		{
			started = true;
		}

		public static void HideDebugLogs()
		{
		}

		public static void HideThirdPartyDebugLogs()
		{
		}
	}

	public static class HZInterstitialAd
	{
		public delegate void AdDisplayListener(string _adState, string _adTag);

		/// <summary>
		/// The stand-in's own: how long a shown ad stays open, and how many were fetched and shown.
		/// </summary>
		public const float adLength = 5f;
		public static int fetched;
		public static int shown;

		private static AdDisplayListener listener;
		private static bool available;
		private static Ticker showing;

		public static void SetDisplayListener(AdDisplayListener _listener)
		{
			listener = _listener;
		}

		public static void Fetch()
		{
			if(HeyzapAds.started && !available) {
				available = true;
				fetched++;
				Notify("available");
			}
		}

		public static bool IsAvailable()
		{
			return available;
		}

		public static void Show()
		{
			if(available && showing == null) {
				available = false;
				shown++;
				float closeTime = Time.time + adLength;
				showing = Ticker.Create("~Heyzap Interstitial", () => {
					if(Time.time >= closeTime) {
						UnityEngine.Object.Destroy(showing.gameObject);
						showing = null;
						Notify("hide");
					}
				});
				Notify("show");
			}
		}

		private static void Notify(string _adState)
		{
			Console.WriteLine("[Heyzap] interstitial " + _adState);
			if(listener != null) {
				listener(_adState, "");
			}
		}

		internal static void Reset()
		{
			HeyzapAds.started = false;
			listener = null;
			available = false;
			showing = null;
			fetched = shown = 0;
		}
	}
}
