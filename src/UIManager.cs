/*
 * Switches among the main, in-game and game-over menus, keeps score, level and power-up labels in
 * step with events from AchievementsManager, NetworkingManager and PlayerScript, and moves each
 * player's nametag, map marker and crosshair every frame. Joining a room starts a coroutine that
 * waits for the local player, then shows the in-game menu and raises OnGameStarted; leaving the
 * room returns to the main menu. shownLevel links ShowIngameMenu and OnPlayerScoreIncreased, so
 * the level-up sound plays only on a real rise. Most work is passed to the managers reached
 * through Manager.instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIManager : MonoBehaviour {

	public delegate void GameStarted();
	/// <summary>
	/// Raised only from WaitForLocalPlayer, so listeners can rely on gameManager.localPlayer being
	/// set; it is null with no subscribers, hence the null checks before each raise.
	/// </summary>
	public static event GameStarted OnGameStarted;

	public delegate void PowerupSelected(byte _powerup);
	/// <summary>
	/// The byte is a Powerup value from Boost to Aquarium inclusive, picked in RollPowerup.
	/// </summary>
	public static event PowerupSelected OnPowerupSelected;

	public delegate void PlayerNickNameChanged(string _name);
	public static event PlayerNickNameChanged OnPlayerNickNameChanged;

	[Header("Menus")]
	public GameObject menuMain;
	public GameObject menuIngame;
	public GameObject menuGameOver;

	[Header("Main menu")]
	public InputField inputNickName;
	public TextMeshProUGUI labelMusic;
	public TextMeshProUGUI labelSounds;
	public TextMeshProUGUI labelLogIn;

	[Header("Ingame")]
	public TextMeshProUGUI labelScore;
	public TextMeshProUGUI labelLevel;
	public TextMeshProUGUI labelPowerup;
	public TextMeshProUGUI labelStats;
	public RectTransform ingamePlayerNameGroup;
	public RectTransform ingameCrosshairGroup;
	public RectTransform ingameMapGroup;
	public RectTransform localPlayerMapMarker;
	/// <summary>
	/// Added in screen pixels after WorldToScreenPoint, so the gap above the player stays the same
	/// at any camera distance.
	/// </summary>
	public float nametagHeight = 60.0f;
	public float mapRadius = 75.0f;

	[Header("Game over")]
	public TextMeshProUGUI labelGameOverScore;
	public TextMeshProUGUI labelGameOverHighscore;
	public GameObject newHighscoreBadge;

	private float powerupRouletteTime = 1.5f;
	/// <summary>
	/// Zero means no level has been shown since the in-game menu was last reset, which keeps the
	/// first score update from playing the level-up sound.
	/// </summary>
	private int shownLevel;

	private void OnEnable() {

		AchievementsManager.OnGooglePlayGamesLoggedIn += OnGooglePlayGamesLoggedIn;
		AchievementsManager.OnGooglePlayGamesLoggedOut += OnGooglePlayGamesLoggedOut;
		NetworkingManager.OnMultiplayerRoomJoined += OnMultiplayerRoomJoined;
		NetworkingManager.OnMultiplayerRoomLeft += OnMultiplayerRoomLeft;
		PlayerScript.OnPlayerScoreIncreased += OnPlayerScoreIncreased;
		PlayerScript.OnPlayerPowerupActivated += OnPlayerPowerupActivated;
	}

	/// <summary>
	/// Removes exactly the handlers added in OnEnable; the events are static, so a handler left
	/// attached would keep this object referenced and still be called.
	/// </summary>
	private void OnDisable() {

		AchievementsManager.OnGooglePlayGamesLoggedIn -= OnGooglePlayGamesLoggedIn;
		AchievementsManager.OnGooglePlayGamesLoggedOut -= OnGooglePlayGamesLoggedOut;
		NetworkingManager.OnMultiplayerRoomJoined -= OnMultiplayerRoomJoined;
		NetworkingManager.OnMultiplayerRoomLeft -= OnMultiplayerRoomLeft;
		PlayerScript.OnPlayerScoreIncreased -= OnPlayerScoreIncreased;
		PlayerScript.OnPlayerPowerupActivated -= OnPlayerPowerupActivated;
	}

	/// <summary>
	/// AudioManager.Start has read the music setting by now, since it sits before this on the Manager.
	/// </summary>
	private void Start() {

		ShowMenu(menuMain);
		Manager.instance.audioManager.PlayMusic(Music.MainMenu);
	}

	private void ShowMenu(GameObject _menu) {

		// Exactly one menu is active when _menu is one of the three; any other value, null
		// included, hides all of them.
		menuMain.SetActive(_menu == menuMain);
		menuIngame.SetActive(_menu == menuIngame);
		menuGameOver.SetActive(_menu == menuGameOver);
	}

	#region Main menu

	/// <summary>
	/// The main menu's play button.
	/// </summary>
	public void Play() {

		Manager.instance.audioManager.PlaySoundFx(SoundFX.ButtonClick);
		Manager.instance.networkingManager.JoinGame();
	}

	public string GetPlayerNickName() {

		return inputNickName.text;
	}

	/// <summary>
	/// The nickname field's end of editing.
	/// </summary>
	public void SetPlayerNickName(string _name) {

		inputNickName.text = _name;

		if(OnPlayerNickNameChanged != null) {

			OnPlayerNickNameChanged(_name);
		}
	}

	public void SetMusic(bool _state) {

		labelMusic.text = _state ? "Music: on" : "Music: off";
	}

	public void SetSounds(bool _state) {

		labelSounds.text = _state ? "Sounds: on" : "Sounds: off";
	}

	private void OnGooglePlayGamesLoggedIn() {

		labelLogIn.text = "Sign out";
	}

	private void OnGooglePlayGamesLoggedOut() {

		labelLogIn.text = "Sign in";
	}

	#endregion

	#region Game

	private void OnMultiplayerRoomJoined() {

		// A coroutine is needed because the local player may not have spawned yet when the room is
		// joined.
		StartCoroutine(WaitForLocalPlayer());
	}

	/// <summary>
	/// The game starts once the local player has spawned.
	/// </summary>
	private IEnumerator WaitForLocalPlayer() {

		while(Manager.instance.gameManager.localPlayer == null) {

			yield return null;
		}

		ShowIngameMenu();
		Manager.instance.audioManager.CrossfadeMusic(Music.Ingame);

		if(OnGameStarted != null) {

			OnGameStarted();
		}
	}

	/// <summary>
	/// A new game, or a respawn, starts with no score and no power-up.
	/// </summary>
	private void ShowIngameMenu() {

		ShowMenu(menuIngame);
		shownLevel = 0;
		// Calling the handler with score 0 resets the score and level labels; shownLevel is 0
		// here, so no level-up sound plays.
		OnPlayerScoreIncreased(0);
		labelPowerup.text = "";
	}

	private void OnMultiplayerRoomLeft() {

		// StopCoroutine by name only stops coroutines started by name, which SelectRandomPowerup
		// does; this keeps a pending roll from picking a power-up after the room is left.
		StopCoroutine("RollPowerup");
		ShowMenu(menuMain);
		Manager.instance.audioManager.CrossfadeMusic(Music.MainMenu);
	}

	private void OnPlayerScoreIncreased(int _score) {

		int level = Manager.instance.gameManager.GetLevelForScore(_score).level;
		// Example: shownLevel 2 and a score that reaches level 3 plays the sound; right after a
		// reset shownLevel is 0, so nothing plays whatever level the score gives.
		if(shownLevel > 0 && level > shownLevel) {

			Manager.instance.audioManager.PlaySoundFx(SoundFX.LevelUp);
		}
		shownLevel = level;

		labelScore.text = _score.ToString();
		labelLevel.text = "Level " + level;
	}

	private void OnPlayerPowerupActivated() {

		labelPowerup.text = "";
	}

	public void SelectRandomPowerup() {

		// Restarting means only one roll at a time can finish and raise OnPowerupSelected.
		StopCoroutine("RollPowerup");
		StartCoroutine("RollPowerup");
	}

	/// <summary>
	/// The roulette turns, then stops on a power-up, which becomes the one to activate.
	/// </summary>
	private IEnumerator RollPowerup() {

		Manager.instance.audioManager.PlaySoundFx(SoundFX.PowerupRoulette);
		// WaitForSeconds uses scaled game time, so the roulette lasts powerupRouletteTime seconds
		// unless Time.timeScale changes.
		yield return new WaitForSeconds(powerupRouletteTime);
		Manager.instance.audioManager.StopSoundFx(SoundFX.PowerupRoulette);

		// The int overload of Random.Range excludes its maximum, hence the +1: were Boost 1 and
		// Aquarium 4, Range(1, 5) yields 1 to 4. Only values between the two are ever picked.
		byte powerup = (byte)Random.Range((int)Powerup.Boost, (int)Powerup.Aquarium + 1);
		Manager.instance.audioManager.PlaySoundFx(SoundFX.PowerupSelected);
		labelPowerup.text = ((Powerup)powerup).ToString();

		if(OnPowerupSelected != null) {

			OnPowerupSelected(powerup);
		}
	}

	public Transform GetIngamePlayerNameGroup() {

		return ingamePlayerNameGroup;
	}

	public Transform GetIngameCrosshairGroup() {

		return ingameCrosshairGroup;
	}

	public Transform GetIngameMapGroup() {

		return ingameMapGroup;
	}

	public RectTransform GetLocalPlayerMapMarker() {

		return localPlayerMapMarker;
	}

	public void SetNametagToPlayerPosition(Player _player) {

		_player.nametag.position = Camera.main.WorldToScreenPoint(_player.playerTransform.position) + new Vector3(0, nametagHeight, 0);
	}

	/// <summary>
	/// The map shows the whole world, its borders mapRadius from the map's centre.
	/// </summary>
	public void SetMapmarkerToPlayerPosition(Player _player) {

		Vector2 border = Manager.instance.gameManager.GetWorldBorderTopRight();
		Vector3 position = _player.playerTransform.position;
		// Each axis is scaled by the world's top-right border, so a player at border.x lands
		// mapRadius to the right and one at -border.x lands mapRadius to the left. Example: border
		// (100, 50), player at (50, -25), mapRadius 75 gives (37.5, -37.5).
		_player.mapmarker.localPosition = new Vector3(position.x / border.x * mapRadius, position.y / border.y * mapRadius, 0);
	}

	/// <summary>
	/// Keeps the nametags, map markers and crosshairs on their players, after the camera has moved.
	/// </summary>
	private void LateUpdate() {

		List<Player> players = Manager.instance.gameManager.players;
		// Outside the Playing state the overlays are left where they are.
		if(players != null && Manager.instance.gameManager.gameState == GameState.Playing) {

			foreach(Player player in players) {

				if(player.nametag != null && player.nametag.gameObject.activeSelf) {

					SetNametagToPlayerPosition(player);
				}

				if(player.mapmarker != null && player.mapmarker.gameObject.activeSelf) {

					SetMapmarkerToPlayerPosition(player);
				}

				if(player.crosshair != null) {

					// The crosshair follows the laser beam's transform rather than the player's,
					// and it is moved whether or not it is active.
					player.crosshair.position = Camera.main.WorldToScreenPoint(player.playerScript.playerFXLaserScript.beam.transform.position);
				}
			}
		}
	}

	/// <summary>
	/// Lists the players in the room by score, the highest first.
	/// </summary>
	public void UpdateIngameStats() {

		// Sorting a copy leaves gameManager.players in its own order, the list LateUpdate walks.
		List<Player> players = new List<Player>(Manager.instance.gameManager.players);
		// Comparing b with a sorts the highest score first; List.Sort is not stable, so players
		// with equal scores may swap places between updates.
		players.Sort((a, b) => b.playerDataScript.score.CompareTo(a.playerDataScript.score));

		List<string> lines = new List<string>();
		foreach(Player player in players) {

			lines.Add(player.playerDataScript.nickname + " " + player.playerDataScript.score);
		}

		labelStats.text = string.Join("\n", lines);
	}

	public void TakeShareScreenshot() {

		Manager.instance.audioManager.PlaySoundFx(SoundFX.CameraShutter);
		// The capture is written at the end of the frame; on mobile a relative name like this goes
		// under Application.persistentDataPath.
		ScreenCapture.CaptureScreenshot("share.png");
	}

	#endregion

	#region Game over

	/// <summary>
	/// Shows the score and the high score; a new high score is announced once.
	/// </summary>
	public void ShowGameOverMenu() {

		ShowMenu(menuGameOver);
		labelGameOverScore.text = Manager.instance.gameManager.playerScore.ToString();
		labelGameOverHighscore.text = Manager.instance.dataManager.playerHighscore.ToString();
		// The badge is set before the flag is cleared below, so it shows this time. Clearing the
		// flag keeps a later showing of this menu from announcing the same high score again.
		newHighscoreBadge.SetActive(Manager.instance.gameManager.newHighscore);

		if(Manager.instance.gameManager.newHighscore) {

			Manager.instance.audioManager.PlaySoundFx(SoundFX.NewHighscore);
			Manager.instance.gameManager.newHighscore = false;
		}

		Manager.instance.adManager.ShowGameOverAd();
	}

	/// <summary>
	/// The game-over menu's play-again button.
	/// </summary>
	public void PlayAgain() {

		Manager.instance.audioManager.PlaySoundFx(SoundFX.ButtonClick);
		// The labels are reset before the respawn. Unlike a room join, this neither raises
		// OnGameStarted nor changes the music.
		ShowIngameMenu();
		Manager.instance.gameManager.RespawnPlayer();
	}

	/// <summary>
	/// The menu button: leaves the room and goes back to the main menu, stopping the game's sounds.
	/// </summary>
	public void BackToMenu() {

		Manager.instance.audioManager.StopGlobalSoundFX();
		Manager.instance.audioManager.PlaySoundFx(SoundFX.ButtonBackClick);
		// The return to the main menu and its music happens later, in OnMultiplayerRoomLeft, once
		// NetworkingManager raises OnMultiplayerRoomLeft.
		Manager.instance.networkingManager.LeaveGame();
	}

	#endregion
}
