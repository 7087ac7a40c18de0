using UnityEngine;
using Heyzap;

public class AdManager : MonoBehaviour {

	private long timePreviousAd;

	private void Start() {

		// Players who own purchase 1 never start the ad SDK or fetch interstitials.
		if(!Manager.instance.inAppPurchaseManager.HasPurchased(1, true)) {

			// The HideDebugLogs call disables HeyzapAds's console logging.
			HeyzapAds.HideDebugLogs();
			HeyzapAds.HideThirdPartyDebugLogs();
			
			HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", 1);
			
			HZInterstitialAd.SetDisplayListener (delegate(string adState, string adTag){
				OnInterstitialEvent(adState, adTag);
			});
			
			CacheInterstitial();
		}
	}

	private void OnInterstitialEvent(string _adState, string _adTag) {

		if (_adState.Equals("available")) {
			// A Heyzap ad in now available to show.
			// After this point, it's safe to try to show one.
		}
		
		// A click is treated like a close: the ad time is recorded, music resumes and the next ad
		// is fetched.
		if (_adState.Equals("hide")) {
			
			// The interstitial ad is closed
			InterstitialClosed();
			// Attempt to cache another interstitial ad
			CacheInterstitial();
		}
		
		if (_adState.Equals("click")) {
			
			// The interstitial ad is clicked
			InterstitialClosed();
			// Attempt to cache another interstitial ad
			CacheInterstitial();
		}
		
		if (_adState.Equals("audio_starting")) {
			
		}
		
		if (_adState.Equals("audio_finished")) {
			
		}
	}
	
	private void CacheInterstitial() {

		HZInterstitialAd.Fetch();
	}
	
	private void InterstitialClosed() {

		// To enable continous playing, space the interstitial calls accordingly
			
		long timeNow = Manager.instance.helperManager.UnixTimeNow();
			
		// A zero or negative clock reading keeps the previous time, so the spacing check is not
		// reset.
		if(timeNow > 0) {
			
			timePreviousAd = timeNow;	
		}

		Manager.instance.analyticsManager.LogEvent("Ad-Interstitial-Closed");
		Manager.instance.audioManager.UnpauseMusic(Music.None);
	}
	
	/// <summary>
	/// When nothing is cached, the call only starts a fetch, so this game over shows no ad.
	/// </summary>
	private void ShowInterstitialAd() {

		if(HZInterstitialAd.IsAvailable() == true) {

			Manager.instance.audioManager.PauseMusic(Music.None);
			Manager.instance.analyticsManager.LogEvent("Ad-Interstitial-Show");
			HZInterstitialAd.Show();

		} else {

			CacheInterstitial();
		}
	}
	
	public void ShowGameOverAd() {

		if(OkToShowAds() == true) {

			ShowInterstitialAd();
		}
	}

	/// <summary>
	/// Ads are suppressed for 60 seconds after the previous ad closed. Example: closed at 1000,
	/// game over at 1030 gives no ad; at 1060 an ad is allowed. A clock earlier than the stored
	/// time also allows one.
	/// </summary>
	private bool OkToShowAds() {

		if(Manager.instance.inAppPurchaseManager.HasPurchased(1, true)) {

			return false;
		}

		if(timePreviousAd != 0) {
		
			long timeNow = Manager.instance.helperManager.UnixTimeNow();
		
			// Disable ads if previous ad was displayed within specified interval
			if(timePreviousAd <= timeNow && timeNow - timePreviousAd < 60) {
			
				return false;
			}

		} else {

			return true;
		}

		return true;
	}
}
