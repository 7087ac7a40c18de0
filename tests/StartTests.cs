/*
 * Tests startup and main-menu behaviour: saved defaults and settings, sign-in, achievements, ads,
 * purchases, debug output and parsing of the command strings that drive the game. Boot restarts
 * the game, optionally with a setup action that changes purchase, sign-in or platform state, and
 * the asserts then check what the restart produced. Events holds the logged event names in order.
 */
using System.Linq;
using Billing;
using GooglePlayGames;
using Heyzap;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	private const string signInLabel = "Canvas/Main Menu/Sign-in Button Label";

	[Fact]
	public void FirstStartSavesDefaultsStartsTheServicesAndSetsTheFish()
	{
		// Start must be the first event logged.
		Assert.Equal("Start", Events[0]);
		Assert.True(Social.localUser.authenticated);
		Assert.Equal("Sign out", Label(signInLabel));
		Assert.True(HeyzapAds.started);
		Assert.True(HZInterstitialAd.IsAvailable());
		Assert.Equal(FishSkin.Piranha_Orange, Field<Fish>(Game.gameManager, "playerInventoryFish").skin);
		Assert.True(Game.audioManager.musicMainMenu.isPlaying);
		EngineLoop.Reset();
		// The -1 default makes a missing key fail the assert instead of reading as 0.
		Assert.Equal(0, PlayerPrefs.GetInt("settingsControlMethod", -1));
		Assert.Equal(0, PlayerPrefs.GetInt("playerHighscore", -1));
		Assert.Equal(Fish.Default, PlayerPrefs.GetInt("playerFish"));
		Assert.Equal(1, PlayerPrefs.GetInt("settingsMusic"));
		Assert.Equal(1, PlayerPrefs.GetInt("settingsSounds"));
	}

	[Fact]
	public void OwningPurchaseOneKeepsTheAdServiceOff()
	{
		// With purchase 1 owned at start, the ad service is neither started nor asked to fetch.
		Boot(() => BillingService.MarkBoughtForTest(1));
		Assert.False(HeyzapAds.started);
		Assert.Equal(0, HZInterstitialAd.fetched);
	}

	[Fact]
	public void FailedSignInShowsSignIn()
	{
		Boot(() => PlayGamesPlatform.signInFails = true);
		Assert.Equal("Sign in", Label(signInLabel));
	}

	[Fact]
	public void ToggledSettingsShowOnTheLabelsAndAreReadBackOnTheNextStart()
	{
		// Both toggles turn their setting off, and the Boot below shows that the off state is
		// saved and read back.
		Run("AudioManager.ToggleMusic", "AudioManager.ToggleSounds");
		Assert.Equal("Music: off", Label("Canvas/Main Menu/Music Button Label"));
		Assert.Equal("Sounds: off", Label("Canvas/Main Menu/Sounds Button Label"));
		Assert.False(Game.audioManager.musicMainMenu.isPlaying);
		Boot();
		Assert.False(Game.audioManager.GetMusic());
		Assert.False(Game.audioManager.GetSounds());
		Assert.Equal("Music: off", Label("Canvas/Main Menu/Music Button Label"));
		Assert.False(Game.audioManager.musicMainMenu.isPlaying);
		// Turning music on again restarts the main menu music at once.
		Run("AudioManager.ToggleMusic");
		Assert.Equal("Music: on", Label("Canvas/Main Menu/Music Button Label"));
		Assert.True(Game.audioManager.musicMainMenu.isPlaying);
	}

	[Fact]
	public void ChosenFishIsSavedAndSpawnedWith()
	{
		Run("DataManager.SetPlayerFish 6");
		Boot();
		Join();
		Assert.Equal(FishSkin.Shark_Blue, Local.playerTransform.Find("Group/Body").GetChild(0).GetComponent<FishScript>().skin);
	}

	[Fact]
	public void OffAndroidTheGameStillStartsAndPlays()
	{
		Boot(() => Application.platform = RuntimePlatform.LinuxEditor);
		Assert.Equal(2, QualitySettings.antiAliasing);
		Join();
		Assert.NotNull(Local);
		Assert.Equal(600, Swimmers.childCount);
	}

	[Fact]
	public void AchievementIsReportedOncePerDeviceAndLoggedEveryTime()
	{
		// Completing the same achievement twice reports it once but logs it both times.
		Run("AchievementsManager.CompleteAchivement 2", "AchievementsManager.CompleteAchivement 2");
		Assert.Equal(new[] { "YOUR_ACHIEVEMENT_ID_2" }, PlayGamesPlatform.Instance.reportedAchievements);
		Assert.Equal(2, Events.Count(name => name == "Achievement-2"));
		Boot();
		Run("AchievementsManager.CompleteAchivement 2");
		// After a restart the achievement is still known as completed, so nothing new is reported.
		Assert.Empty(PlayGamesPlatform.Instance.reportedAchievements);
	}

	[Fact]
	public void SigningOutStopsReportsAndOpeningAchievementsSignsInFirst()
	{
		// ToggleLogIn signs out, and an achievement completed while signed out is logged but not
		// reported.
		Run("AchievementsManager.ToggleLogIn", "AchievementsManager.CompleteAchivement 1");
		Assert.Equal("Sign in", Label(signInLabel));
		Assert.Empty(PlayGamesPlatform.Instance.reportedAchievements);
		Assert.Contains("Achievement-1", Events);
		// The first OpenAchievements only signs in; the achievements UI opens on the second call.
		Run("AchievementsManager.OpenAchievements");
		Assert.Equal("Sign out", Label(signInLabel));
		Assert.Equal(0, PlayGamesPlatform.Instance.achievementsUIShown);
		Run("AchievementsManager.OpenAchievements");
		Assert.Equal(1, PlayGamesPlatform.Instance.achievementsUIShown);
		// Toggling twice signs out and back in.
		Run("AchievementsManager.ToggleLogIn", "AchievementsManager.ToggleLogIn");
		Assert.True(Social.localUser.authenticated);
	}

	[Fact]
	public void GameOverAdShowsTheCachedInterstitialAndNoneWithinAMinuteOfItsClose()
	{
		Run("AdManager.ShowGameOverAd");
		Assert.Equal(1, HZInterstitialAd.shown);
		// Menu music pauses while the ad is shown and resumes when it closes.
		Assert.False(Game.audioManager.musicMainMenu.isPlaying);
		Assert.Contains("Ad-Interstitial-Show", Events);
		// Waiting for the full ad length lets the ad close.
		Host.Wait(HZInterstitialAd.adLength);
		Assert.Contains("Ad-Interstitial-Closed", Events);
		Assert.True(Game.audioManager.musicMainMenu.isPlaying);
		Assert.True(HZInterstitialAd.IsAvailable());
		// A cached ad is available, but the second request comes within a minute of the close, so
		// the shown count stays 1.
		Run("AdManager.ShowGameOverAd");
		Assert.Equal(1, HZInterstitialAd.shown);
	}

	[Fact]
	public void NoGameOverAdOncePurchaseOneIsOwned()
	{
		BillingService.MarkBoughtForTest(1);
		Run("AdManager.ShowGameOverAd");
		Assert.Equal(0, HZInterstitialAd.shown);
	}

	[Fact]
	public void DebugMessageSetsTheDebugLabel()
	{
		Run("DebugManager.DebugMessage hello");
		Assert.Equal("hello", Label("Canvas/Debug Label"));
	}

	[Fact]
	public void MalformedCommandsAreAnsweredAsUnknownAndATextParameterTakesTheRestOfTheLine()
	{
		System.IO.TextWriter console = System.Console.Out;
		System.IO.StringWriter output = new System.IO.StringWriter();
		// Console output is captured to read the replies. The finally block restores it even if
		// Run throws.
		System.Console.SetOut(output);
		try {
			// Commands missing a parameter and a non-numeric fish index are answered as unknown,
			// while the nickname keeps its space, because a text parameter takes the rest of the
			// line.
			Run("wait", "stick 1", "touch 1", "DataManager.SetPlayerFish abc", "UIManager.SetPlayerNickName Ann Lee");
		} finally {
			System.Console.SetOut(console);
		}
		Assert.Equal(new[] { "Unknown command: wait", "Unknown command: stick 1", "Unknown command: touch 1", "Unknown command: DataManager.SetPlayerFish abc" }, output.ToString().Split(System.Environment.NewLine, System.StringSplitOptions.RemoveEmptyEntries).Where(line => line.StartsWith("Unknown")));
		Join();
		Assert.Equal("Ann Lee", Local.nametag.Find("Ingame Name Label").GetComponent<TMPro.TextMeshProUGUI>().text);
	}
}
