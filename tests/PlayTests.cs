/*
 * Tests that drive a running game through scripted command strings and check what the player sees
 * and hears. Each test joins or plays into a room, changes the player's position, input or score,
 * advances time with wait commands, and asserts on scene objects, player data, audio sources and
 * mixer snapshots. Data and PlayerPart are shortcuts into the local player object that the tests
 * read after each step. Timings such as the 1.5 s roulette and the 5 s powerup duration are
 * checked with waits just before and just after the boundary.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class PlayTests : GameTest
{
	/// <summary>
	/// Shortcut to the local player's data: score, level, rotation, movement state and active
	/// powerup.
	/// </summary>
	private static PlayerDataScript Data { get { return Local.playerDataScript; } }

	/// <summary>
	/// Transform.Find returns null for a missing path, so a NotNull or Null assert on the result
	/// checks whether a child object exists.
	/// </summary>
	private static Transform PlayerPart(string _path)
	{
		return Local.playerTransform.Find(_path);
	}

	[Fact]
	public void PlayJoinsARoomAndSpawnsThePlayerTheWorldAndTheIngameMusic()
	{
		// Play is sent twice, and the Single assert below then shows that the second press does
		// not add a second player.
		Run("UIManager.Play", "UIManager.Play", "wait 0.1");
		Assert.True(PhotonNetwork.inRoom);
		Assert.Single(Game.gameManager.players);
		Assert.Equal(GameState.Playing, Game.gameManager.gameState);
		Assert.Equal(FishSkin.Piranha_Orange, PlayerPart("Group/Body").GetChild(0).GetComponent<FishScript>().skin);
		Assert.Equal("Player", Local.nametag.Find("Ingame Name Label").GetComponent<TMPro.TextMeshProUGUI>().text);
		Assert.True(Local.nametag.gameObject.activeInHierarchy);
		Assert.True(Game.uiManager.GetLocalPlayerMapMarker().gameObject.activeInHierarchy);
		Transform world = GameObject.Find("World1(Clone)").transform;
		// The spawn point must lie outside every obstacle's circle radius.
		foreach(Transform obstacle in world) {
			Assert.True(Vector3.Distance(obstacle.position, Local.playerTransform.position) > obstacle.GetComponent<CircleCollider2D>().radius);
		}
		Assert.Equal(11, world.childCount);
		Assert.Equal(20, Powerups.childCount);
		Assert.Equal(600, Swimmers.childCount);
		// After the clone is renamed, Find returning null shows that no second world clone was
		// spawned.
		world.name = "Seen";
		Assert.Null(GameObject.Find("World1(Clone)"));
		Run("wait 2.5");
		Assert.True(Game.audioManager.musicIngame.isPlaying);
		Assert.False(Game.audioManager.musicMainMenu.isPlaying);
		float volume;
		// GetFloat returns false if the mixer exposes no such parameter, so this assert also
		// checks that the parameter exists.
		Assert.True(Game.audioManager.audioMixer.GetFloat("musicVolume", out volume));
		Assert.Equal(0, volume);
	}

	[Fact]
	public void AFishWithoutHairStillTakesItsSkinsColours()
	{
		// Deleting the Hair child from the prefab checks that colouring the body and tail does not
		// depend on that child.
		Object.Destroy(Game.poolManager.prefabFishes[(int)FishSkin.Piranha_Orange].transform.Find("Hair").gameObject);
		Join();
		Transform fish = PlayerPart("Group/Body").GetChild(0);
		Assert.Equal(new Color32(239, 82, 35, 255), fish.Find("Body").GetComponent<SVGImporter.SVGRenderer>().color);
		Assert.Equal(new Color32(113, 35, 19, 255), fish.Find("Tail").GetComponent<SVGImporter.SVGRenderer>().color);
	}

	[Fact]
	public void TheStickSteersWithinTheBordersAndTheCameraAndGroupFollow()
	{
		Join();
		// The start is 10 units inside the x = 80 border, so the border is reached in the second
		// second of steering.
		Local.playerTransform.position = new Vector3(70, 0, 0);
		Run("stick 1 0", "wait 1");
		// 70 plus one second at 6 units per second gives 76.
		Assert.Equal(76, Local.playerTransform.position.x, 0);
		Assert.Equal(0, Local.playerTransform.position.y, 3);
		Assert.Equal(90, Data.rot, 1);
		Assert.True(Camera.main.transform.position.x > 74);
		// The network group must match the id of the grid part under the fish.
		Assert.Equal(Game.gameManager.GetGridPartForPosition(Local.playerTransform.position).id, Local.photonView.group);
		Run("wait 1");
		// Another second would reach 82, but the position is held at the border of 80.
		Assert.Equal(80, Local.playerTransform.position.x);
		Run("stick 0 0", "wait 1");
		Assert.Equal(80, Local.playerTransform.position.x);
	}

	[Fact]
	public void TouchSteersTowardTheFingerStopsNearItAndTwoFingersBoost()
	{
		Run("DataManager.SetControlMethod 1");
		Join();
		// The camera is centred on the fish first so that WorldToScreenPoint gives finger
		// positions relative to it.
		Game.gameManager.FocusCameraOnTransform(Local.playerTransform);
		Vector3 start = Local.playerTransform.position;
		Vector3 finger = Camera.main.WorldToScreenPoint(start + new Vector3(0, -5, 0));
		Run("touch " + finger.x + " " + finger.y, "wait 0.5");
		// The finger is 5 units below the fish, and half a second at 6 units per second moves it 3
		// units toward the finger.
		Assert.Equal(start.y - 3, Local.playerTransform.position.y, 1);
		Assert.Equal(0, Data.rot, 1);
		Vector3 fish = Camera.main.WorldToScreenPoint(Local.playerTransform.position);
		// A touch on the fish itself stops it, and the position after the following release must
		// not drift by 0.05 or more.
		Run("touch " + fish.x + " " + fish.y, "wait 1");
		Vector3 stopped = Local.playerTransform.position;
		Run("release", "wait 0.5");
		Assert.True(Vector3.Distance(stopped, Local.playerTransform.position) < 0.05f);
		// Two fingers at once switch to state 3, the same state the boost test reads while
		// boosting.
		Run("touch " + finger.x + " " + finger.y + " " + finger.x + " " + finger.y, "wait 0.5");
		Assert.Equal(3, Data.state);
		Assert.True(Local.playerScript.boost < 100);
	}

	[Fact]
	public void BoostSpeedsUpAndDrainsWhileHeldThenRefillsWithinItsLimits()
	{
		Join();
		Vector3 start = Local.playerTransform.position;
		// The stick points up and action2 holds the boost.
		Run("stick 0 1", "action2", "wait 0.5");
		Assert.Equal(3, Data.state);
		Assert.Equal(55, Local.playerScript.boost, 1);
		// Half a second at 6 times 1.75 moves the fish 5.25 units up.
		Assert.Equal(start.y + 0.5f * 6 * 1.75f, Local.playerTransform.position.y, 1);
		Assert.True(Game.audioManager.soundfxBoost.isPlaying);
		Run("wait 1");
		// When the boost runs out the state falls back to 1 even though the stick is still held.
		Assert.Equal(0, Local.playerScript.boost);
		Assert.Equal(1, Data.state);
		Run("release", "wait 1");
		// One second after release the refill has reached 15. Ten more seconds at that pace would
		// pass 100, so the exact 100 below checks the cap.
		Assert.Equal(15, Local.playerScript.boost, 1);
		Assert.False(Game.audioManager.soundfxBoost.isPlaying);
		Run("wait 10");
		Assert.Equal(100, Local.playerScript.boost);
	}

	[Fact]
	public void EatingASwimmerScoresItsSizeTimesTheLevelLeavesBloodAndBringsItBack()
	{
		Join();
		int score = Data.score;
		Vector3 place = Local.playerTransform.position;
		// A swimmer of size 2 at level 1 adds 2 to the score.
		Transform swimmer = FeedSwimmer(2);
		Assert.Equal(score + 2, Data.score);
		// The eaten swimmer is brought back more than a unit from where it was eaten.
		Assert.True(Vector3.Distance(swimmer.position, place) > 1);
		// Blood must be an active pooled object left at the exact spot of the meal.
		Assert.Contains(Game.poolManager.transform.Cast<Transform>(), child => child.GetComponent<BloodScript>() != null && child.gameObject.activeSelf && Vector3.Distance(child.position, place) < 0.01f);
		Assert.Equal(Data.score.ToString(), Label("Canvas/Ingame Menu/Ingame Score Label"));
		Data.score = 99;
		Data.level = 2;
		// At level 2 a size 2 swimmer adds 2 times 2, giving 103. That crosses into level 3 and
		// plays the level-up sound.
		FeedSwimmer(2);
		Assert.Equal(99 + 2 * 2, Data.score);
		Assert.Equal(3, Data.level);
		Assert.Equal("Level 3", Label("Canvas/Ingame Menu/Ingame Level Label"));
		Assert.True(Game.audioManager.soundfxLevelUp.isPlaying);
		Assert.Equal("3", Local.nametag.Find("Ingame Name Label/Level/Level Label").GetComponent<TMPro.TextMeshProUGUI>().text);
		Run("wait 2");
		// The expected scale is 1 plus three times the level progression, and the camera size
		// grows by the same amount from 7. At progression 0 the scale is 1 and the size is 7.
		float scale = 1 + Game.gameManager.GetLevelProgression(Data.score) * 3;
		Assert.Equal(scale, Local.playerTransform.localScale.x, 3);
		Assert.Equal(7 + scale - 1, Camera.main.orthographicSize, 3);
	}

	[Fact]
	public void LevelFiveAndTenCompleteTheirAchievements()
	{
		Join();
		Data.score = 999;
		FeedSwimmer();
		Assert.Equal(5, Data.level);
		// The score is set 9 below 112500 with the level at 9, so that one meal reaches level 10.
		Data.score = 112500 - 9;
		Data.level = 9;
		FeedSwimmer();
		Assert.Equal(10, Data.level);
		// Levels 5 and 10 each report one achievement, in that order.
		Assert.Equal(new[] { "YOUR_ACHIEVEMENT_ID_4", "YOUR_ACHIEVEMENT_ID_5" }, GooglePlayGames.PlayGamesPlatform.Instance.reportedAchievements);
	}

	[Fact]
	public void TouchingAPowerupRemovesItRefillsTheFieldAndRunsTheRoulette()
	{
		Join();
		Transform powerup = Powerups.GetChild(0);
		// Moving the powerup onto the fish lets one frame of physics pick it up.
		powerup.position = Local.playerTransform.position;
		Run("wait 0.04");
		// The collected powerup is unparented, and a new one keeps the field at 20.
		Assert.Null(powerup.parent);
		Assert.Equal(20, Powerups.childCount);
		Assert.True(Game.audioManager.soundfxPowerupRoulette.isPlaying);
		// The roulette sound stops after 1.5 s and the selected sound takes over.
		Run("wait 1.5");
		Assert.False(Game.audioManager.soundfxPowerupRoulette.isPlaying);
		Assert.True(Game.audioManager.soundfxPowerupSelected.isPlaying);
		byte selected = Game.gameManager.GetPlayerPowerup();
		Assert.InRange(selected, (byte)Powerup.Boost, (byte)Powerup.Aquarium);
		Assert.Equal(((Powerup)selected).ToString(), Label("Canvas/Ingame Menu/Ingame Powerup Label"));
		// action1 activates the chosen powerup, and the powerup label is then cleared.
		Run("action1", "wait 0.04", "release");
		Assert.Equal(selected, Data.powerup);
		Assert.Equal("", Label("Canvas/Ingame Menu/Ingame Powerup Label"));
	}

	[Fact]
	public void ADoubleTapActivatesTheSelectedPowerupWithTouch()
	{
		Run("DataManager.SetControlMethod 1");
		Join();
		Game.gameManager.FocusCameraOnTransform(Local.playerTransform);
		Vector3 fish = Camera.main.WorldToScreenPoint(Local.playerTransform.position);
		Game.gameManager.SetPlayerPowerup((byte)Powerup.Invincible);
		string tap = "touch " + fish.x + " " + fish.y;
		// A single tap on the fish leaves the powerup inactive; a second tap within the short gap
		// activates it.
		Run(tap, "wait 0.04", "release", "wait 0.04");
		Assert.Equal(0, Data.powerup);
		Run(tap, "wait 0.04", "release", "wait 0.04");
		Assert.Equal((byte)Powerup.Invincible, Data.powerup);
	}

	[Fact]
	public void EachPowerupShowsItsEffectAndSoundUntilItsDurationEnds()
	{
		Join();
		AudioMixer mixer = Game.audioManager.audioMixer;
		// Runs every powerup from Boost to Aquarium in turn, resetting between them through the
		// duration checks at the end of the loop.
		for(Powerup powerup = Powerup.Boost; powerup <= Powerup.Aquarium; powerup++) {
			Game.gameManager.SetPlayerPowerup((byte)powerup);
			Run("action1", "wait 0.04", "release");
			Assert.Equal((byte)powerup, Data.powerup);
			// The body is captured here so that the sorting-layer check after the powerup ends
			// reads the same fish.
			Transform body = PlayerPart("Group/Body").GetChild(0);
			switch(powerup) {
				case Powerup.Boost:
				case Powerup.Invincible:
					Assert.True(PlayerPart("Group/FX-" + powerup).gameObject.activeSelf);
					Assert.NotNull(PlayerPart("Group/Sounds/Sound PowerupActivated" + (powerup == Powerup.Boost ? "Boost" : "Invincibility") + "(Clone)"));
					break;
				case Powerup.Wave:
					// Wave moves the fish to the Background layer, and the score stays the same
					// after a meal.
					Assert.Equal(SortingLayer.NameToID("Background"), body.Find("Body").GetComponent<SVGImporter.SVGRenderer>().sortingLayerID);
					Assert.True(Game.audioManager.soundfxPowerupActivatedWave.isPlaying);
					Assert.Equal("Lowpassed", mixer.currentSnapshot.name);
					int score = Data.score;
					FeedSwimmer();
					Assert.Equal(score, Data.score);
					break;
				case Powerup.Laser:
					Assert.True(PlayerPart("Group/FX-Laser/Beam").gameObject.activeInHierarchy);
					Assert.NotNull(Local.crosshair);
					Assert.NotNull(PlayerPart("Group/Sounds/Sound PowerupActivatedLaser(Clone)"));
					int before = Data.score;
					// A swimmer placed on the laser beam is eaten within one frame and adds 1.
					Swimmers.GetChild(0).position = PlayerPart("Group/FX-Laser/Beam").position;
					Run("wait 0.04");
					Assert.Equal(before + 1, Data.score);
					break;
				case Powerup.Aquarium:
					Assert.True(PlayerPart("Group/FX-Aquarium").gameObject.activeSelf);
					Assert.Equal("Lowpassed Low", mixer.currentSnapshot.name);
					break;
			}
			// The powerup is still active at 4.8 s and gone at 5 s.
			Run("wait 4.8");
			Assert.Equal((byte)powerup, Data.powerup);
			Run("wait 0.2");
			Assert.Equal(0, Data.powerup);
			Assert.Equal(0, Game.gameManager.GetPlayerPowerup());
			// After the powerup ends, no powerup effect may stay active and the crosshair is
			// removed.
			Assert.False(PlayerPart("Group/FX-Boost").gameObject.activeSelf || PlayerPart("Group/FX-Invincible").gameObject.activeSelf
				|| PlayerPart("Group/FX-Laser/Beam").gameObject.activeSelf || PlayerPart("Group/FX-Aquarium").gameObject.activeSelf);
			Assert.Null(Local.crosshair);
			Assert.Equal("Normal", mixer.currentSnapshot.name);
			Assert.Equal(SortingLayer.NameToID("Character Middle"), body.Find("Body").GetComponent<SVGImporter.SVGRenderer>().sortingLayerID);
		}
	}

	[Fact]
	public void AFishTouchingAnObstacleIsPushedBackOut()
	{
		Join();
		Transform obstacle = GameObject.Find("World1(Clone)").transform.GetChild(0);
		Local.playerTransform.position = obstacle.position + new Vector3(0, 2, 0);
		Run("wait 0.04");
		// The fish starts 2 units from the obstacle centre and must be pushed out to 2.7 + 0.5 +
		// 0.175 = 3.375.
		Assert.Equal(2.7f + 0.5f + 0.175f, Vector3.Distance(obstacle.position, Local.playerTransform.position), 3);
	}

	[Fact]
	public void TheMenuButtonLeavesTheRoomAndClearsTheGame()
	{
		// Going back to the menu without being in a room must not fail.
		Run("UIManager.BackToMenu", "wait 0.04");
		Assert.False(PhotonNetwork.inRoom);
		Join();
		// The picked-up powerup starts the roulette, and Wave is then activated, so that leaving
		// must stop both sounds and reset the lowpass snapshot.
		Powerups.GetChild(0).position = Local.playerTransform.position;
		Run("wait 0.04");
		Game.gameManager.SetPlayerPowerup((byte)Powerup.Wave);
		// BackToMenu is sent twice to check that a repeated press is harmless.
		Run("action1", "wait 0.04", "release", "UIManager.BackToMenu", "UIManager.BackToMenu", "wait 0.04");
		Assert.False(PhotonNetwork.inRoom);
		Assert.Equal("Normal", Game.audioManager.audioMixer.currentSnapshot.name);
		Assert.False(Game.audioManager.soundfxPowerupActivatedWave.isPlaying || Game.audioManager.soundfxPowerupRoulette.isPlaying);
		Assert.Equal(GameState.Ended, Game.gameManager.gameState);
		Assert.Null(Game.gameManager.players);
		Assert.Null(GameObject.Find("Player(Clone)"));
		Assert.Null(GameObject.Find("World1(Clone)"));
		Assert.Equal(0, Swimmers.childCount);
		Assert.Equal(0, Powerups.childCount);
		Assert.True(GameObject.Find("Canvas/Main Menu") != null);
		Run("wait 2.5");
		Assert.True(Game.audioManager.musicMainMenu.isPlaying);
		Assert.Equal(0, Game.gameManager.GetPlayerPowerup());
		// Joining again after the cleanup must give one player and a full 600 swimmers.
		Join();
		Assert.Single(Game.gameManager.players);
		Assert.Equal(600, Swimmers.childCount);
	}
}
