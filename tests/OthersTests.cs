using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using Heyzap;
using Kernys.Bson;
using UnityEngine;
using Xunit;

/// <summary>
/// Another player in the room, played through the game server's side.
/// </summary>
public class OthersTests : GameTest
{
	private PhotonPlayer actor;
	private GameObject remoteObject;

	/// <summary>
	/// The local player's PlayerDataScript.
	/// </summary>
	private static PlayerDataScript Data { get { return Local.playerDataScript; } }
	/// <summary>
	/// Looked up by actor.ID on each read, so it follows whichever actor the field holds at the
	/// time.
	/// </summary>
	private Player Remote { get { return Game.gameManager.FindPlayerById(actor.ID); } }

	private Transform RemotePart(string _path)
	{
		return remoteObject.transform.Find(_path);
	}

	/// <summary>
	/// Joins with the local fish in the middle of the world, and a remote player at _offset from it.
	/// </summary>
	private void JoinWithRemote(Vector3 _offset, int _remoteScore = 0)
	{
		// The local fish is put at the origin so that _offset is also the remote's distance from
		// it.
		Join();
		Local.playerTransform.position = Vector3.zero;
		Vector3 position = _offset;
		actor = PhotonServer.AddActor();
		remoteObject = PhotonServer.Instantiate(actor, "Player", position, Quaternion.identity, new object[] { (byte)6, "Bob", position });
		// One wait so the instantiation is handled before the first state is sent.
		Run("wait 0.04");
		SendState(position, _score: _remoteScore);
	}

	/// <summary>
	/// The remote player's state, sent to the group of its grid part, as its PlayerDataScript sends it.
	/// </summary>
	private void SendState(Vector2 _position, int _state = 1, int _score = 0, Powerup _powerup = Powerup.None, int _time = 0, string _name = "Bob", Vector2 _dir = default(Vector2))
	{
		BSONObject state = new BSONObject();
		state["n"] = _name;
		// The level is taken from the score, so the two sent values never disagree.
		state["l"] = Game.gameManager.GetLevelForScore(_score).level;
		state["s"] = _score;
		state["st"] = _state;
		state["p"] = (int)_powerup;
		state["t"] = _time;
		state["r"] = 0;
		state["dx"] = _dir.x;
		state["dy"] = _dir.y;
		state["px"] = _position.x;
		state["py"] = _position.y;
		state["sc"] = 1;
		state["ti"] = PhotonNetwork.ServerTimestamp;
		// Sent to the group of the grid part holding _position: a state from outside the local
		// player's block of groups is not received.
		PhotonServer.Deliver(actor, 2, SimpleBSON.Dump(state), Game.gameManager.GetGridPartForPosition(_position).id);
		// Each call waits so the assertions after it see the state applied.
		Run("wait 0.04");
	}

	/// <summary>
	/// A hit (0), death (1) or laser hit (4) from the remote player: _attacker on _target.
	/// </summary>
	private void SendEvent(byte _code, int _attacker, int _target, int _score = 0, Powerup _powerup = Powerup.None)
	{
		// Delivered with no interest group, unlike SendState; px and py are the remote object's
		// current position.
		BSONObject content = new BSONObject();
		content["a"] = _attacker;
		content["b"] = _target;
		content["s"] = _score;
		content["px"] = remoteObject.transform.position.x;
		content["py"] = remoteObject.transform.position.y;
		content["st"] = 4;
		if(_powerup != Powerup.None) {
			content["p"] = (int)_powerup;
		}
		PhotonServer.Deliver(actor, _code, SimpleBSON.Dump(content));
	}

	/// <summary>
	/// The local player, with 40 points from a swimmer, is eaten by a far bigger remote player.
	/// </summary>
	private void DieByABiggerRemote()
	{
		JoinWithRemote(new Vector3(10, 0, 0), 100000);
		// The local score becomes 40, the value the game-over test expects.
		FeedSwimmer(40);
		SendEvent(0, actor.ID, PhotonNetwork.player.ID, 100000);
	}

	private static BSONObject LastSent(byte _code)
	{
		// Last with a predicate throws when nothing with that code was sent, so the test fails
		// here.
		return SimpleBSON.Load((byte[])PhotonServer.sent.Last(sent => sent.code == _code).content);
	}

	private static string Text(Transform _label)
	{
		return _label.GetComponent<TMPro.TextMeshProUGUI>().text;
	}

	[Fact]
	public void ARemotePlayerShowsWhenItsStateArrivesFollowsItAndHidesWhenDead()
	{
		Join();
		Vector3 position = Local.playerTransform.position + new Vector3(10, 0, 0);
		actor = PhotonServer.AddActor();
		remoteObject = PhotonServer.Instantiate(actor, "Player", position, Quaternion.identity, new object[] { (byte)6, "Bob", position });
		Run("wait 0.04");
		Assert.Contains(Remote, Game.gameManager.players);
		// Instantiated, but hidden until its first state arrives.
		Assert.False(RemotePart("Group").gameObject.activeSelf || Remote.nametag.gameObject.activeSelf || Remote.mapmarker.gameObject.activeSelf);
		SendState(position);
		Assert.True(RemotePart("Group").gameObject.activeSelf && Remote.nametag.gameObject.activeSelf && Remote.mapmarker.gameObject.activeSelf);
		Assert.Equal(FishSkin.Shark_Blue, RemotePart("Group/Body").GetChild(0).GetComponent<FishScript>().skin);
		Assert.Equal("Bob", Text(Remote.nametag.Find("Ingame Name Label")));
		// With dir (0, -1), the expected estimate is 6 * 0.1 = 0.6 above the sent target on y.
		Vector2 target = position + new Vector3(2, 2, 0);
		SendState(target, _dir: new Vector2(0, -1));
		Assert.Equal(new Vector3(target.x, target.y + 6 * 0.1f, 0), Remote.playerDataScript.playerLatestState.posEstimated);
		Run("wait 1");
		// After a second, the shown object is within 0.01 of the estimate.
		Assert.True(Vector2.Distance(remoteObject.transform.position, Remote.playerDataScript.playerLatestState.posEstimated) < 0.01f);
		Vector3 bobAt = remoteObject.transform.position;
		PhotonPlayer bob = actor;
		// actor is switched so SendState sends as Ann, and Bob's object must stay put through her
		// state; it is set back to Bob below.
		actor = PhotonServer.AddActor();
		Vector3 annAt = Local.playerTransform.position + new Vector3(-5, 0, 0);
		PhotonServer.Instantiate(actor, "Player", annAt, Quaternion.identity, new object[] { (byte)1, "Ann", annAt });
		Run("wait 0.04");
		SendState(annAt, _name: "Ann");
		Run("wait 1");
		Assert.Equal(bobAt, remoteObject.transform.position);
		actor = bob;
		SendState(target, _score: 30, _name: "Robert");
		Assert.Equal("Robert", Text(Remote.nametag.Find("Ingame Name Label")));
		// A score of 30 shows level 2 on the label.
		Assert.Equal("2", Text(Remote.nametag.Find("Ingame Name Label/Level/Level Label")));
		// State 4 hides the remote again.
		SendState(target, _state: 4);
		Assert.False(RemotePart("Group").gameObject.activeSelf || Remote.nametag.gameObject.activeSelf || Remote.mapmarker.gameObject.activeSelf);
	}

	[Fact]
	public void TheLocalStateGoesToItsGridGroupAndReadsBackTheSame()
	{
		JoinWithRemote(new Vector3(10, 0, 0));
		Run("stick 1 1", "wait 0.5", "stick 0 0", "wait 0.2");
		// The last state the local client sent is delivered back as if the remote had sent it;
		// every field must read back equal.
		PhotonServer.SentEvent sent = PhotonServer.sent.Last(each => each.code == 2);
		Assert.Equal(Local.photonView.group, sent.options.InterestGroup);
		PhotonServer.Deliver(actor, 2, sent.content, sent.options.InterestGroup);
		PlayerDataScript remote = Remote.playerDataScript;
		Assert.Equal(new object[] { Data.nickname, Data.level, Data.score, Data.state, Data.rot, Data.scale, Data.pos }, new object[] { remote.nickname, remote.level, remote.score, remote.state, remote.rot, remote.scale, remote.pos });
	}

	[Fact]
	public void TheGroupsReceivedAreTheBlockAroundTheLocalPlayer()
	{
		JoinWithRemote(new Vector3(10, 0, 0));
		Local.playerTransform.position = new Vector3(-79, -79, 0);
		Run("wait 0.04");
		// At (-79, -79) the block received is groups 1, 2, 8 and 9; (-60, -60) lies inside it and
		// the origin does not, so "Far" is dropped.
		Assert.Equal(new[] { 1, 2, 8, 9 }, Data.enabledGridGroups);
		SendState(new Vector2(-60, -60), _name: "Near");
		Assert.Equal("Near", Remote.playerDataScript.nickname);
		SendState(Vector2.zero, _name: "Far");
		Assert.Equal("Near", Remote.playerDataScript.nickname);
		Local.playerTransform.position = new Vector3(79, 1, 0);
		Run("wait 0.04");
		// Moving to (79, 1) replaces the block, so a state from (-60, -60) is no longer received.
		Assert.Equal(new[] { 27, 28, 34, 35 }, Data.enabledGridGroups);
		SendState(new Vector2(-60, -60), _name: "Gone");
		Assert.Equal("Near", Remote.playerDataScript.nickname);
	}

	[Fact]
	public void EatingASmallerRemoteSendsTheHitAndItsDeathGrowsTheLocalPlayerAndCountsTheKill()
	{
		// At 0.5 units apart the two overlap; with 500 points the local player sends the hit after
		// one frame.
		JoinWithRemote(new Vector3(0.5f, 0, 0));
		Data.score = 500;
		Data.level = 4;
		Run("wait 0.04");
		BSONObject hit = LastSent(0);
		Assert.Equal(new[] { actor.ID }, PhotonServer.sent.Last(sent => sent.code == 0).options.TargetActors);
		// a is the local player's ID (1 here), b the remote's ID, s the local score; the values
		// are read back as strings.
		Assert.Equal(new[] { "1", actor.ID.ToString(), "500" }, new[] { (string)hit["a"], (string)hit["b"], (string)hit["s"] });
		Assert.False(RemotePart("Group").GetComponent<CircleCollider2D>().enabled);
		SendEvent(1, actor.ID, PhotonNetwork.player.ID, 50);
		// A kill worth 50 adds 10: 500 becomes 510.
		Assert.Equal(510, Data.score);
		Assert.Equal(2, Remote.playerDataScript.state);
		Assert.True(RemotePart("Group/FX-Eaten").gameObject.activeSelf);
		SendEvent(1, actor.ID, PhotonNetwork.player.ID, 3);
		SendEvent(1, actor.ID, PhotonNetwork.player.ID, 0);
		// Kills worth 3 and 0 add 2 together: 510 becomes 512.
		Assert.Equal(512, Data.score);
		SendEvent(1, actor.ID, PhotonNetwork.player.ID);
		// Four kills in, no achievement has been reported.
		Assert.Empty(PlayGamesPlatform.Instance.reportedAchievements);
		SendEvent(1, actor.ID, PhotonNetwork.player.ID);
		foreach(Powerup powerup in new[] { Powerup.Invincible, Powerup.Laser }) {
			for(int i = 0; i < 5; i++) {
				SendEvent(1, actor.ID, PhotonNetwork.player.ID, 0, powerup);
			}
		}
		// By here fifteen kills are counted, five with Invincible and five with Laser.
		Assert.Equal(new[] { "YOUR_ACHIEVEMENT_ID_1", "YOUR_ACHIEVEMENT_ID_2", "YOUR_ACHIEVEMENT_ID_3" }, PlayGamesPlatform.Instance.reportedAchievements);
		Run("wait 3");
		// Three seconds after its death the remote is in state 4 and hidden.
		Assert.Equal(4, Remote.playerDataScript.state);
		Assert.False(RemotePart("Group").gameObject.activeSelf);
	}

	[Fact]
	public void ABiggerRemotesHitKillsTheLocalPlayerWhoSendsItsDeath()
	{
		DieByABiggerRemote();
		Assert.Equal(2, Data.state);
		Assert.Equal(GameState.Ending, Game.gameManager.gameState);
		BSONObject death = LastSent(1);
		// a is the local ID, b the killer's actor ID.
		Assert.Equal(new[] { "1", actor.ID.ToString(), "4" }, new[] { (string)death["a"], (string)death["b"], (string)death["st"] });
		Assert.True(Local.playerTransform.Find("Group/FX-Eaten").gameObject.activeSelf);
		Assert.False(Local.playerTransform.Find("Group/Body").gameObject.activeSelf);
	}

	[Fact]
	public void DeathByElectricityOrLaserShowsItsOwnEffect()
	{
		JoinWithRemote(new Vector3(10, 0, 0));
		SendEvent(0, actor.ID, PhotonNetwork.player.ID, 0, Powerup.Invincible);
		Assert.True(Local.playerTransform.Find("Group/FX-Electricity").gameObject.activeSelf);
		Assert.Equal("2", (string)LastSent(1)["p"]);
		// Boot starts over, so the second death happens in a fresh game.
		Boot();
		JoinWithRemote(new Vector3(10, 0, 0));
		SendEvent(4, actor.ID, PhotonNetwork.player.ID);
		Assert.True(Local.playerTransform.Find("Group/FX-Smoke").gameObject.activeSelf);
		Assert.Equal("4", (string)LastSent(1)["p"]);
	}

	[Fact]
	public void DeathEndsInTheGameOverMenuWithTheScoreTheScreenshotAndTheAd()
	{
		DieByABiggerRemote();
		// 0.7 s after the death the screenshot is saved and the shutter plays; at 3 s in all the
		// game has ended.
		Run("wait 0.7");
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "share.png")));
		Assert.True(Game.audioManager.soundfxCameraShutter.isPlaying);
		Run("wait 2.3");
		Assert.Equal(GameState.Ended, Game.gameManager.gameState);
		Assert.Equal(4, Data.state);
		Prime31.FlurryAnalytics.LoggedEvent died = Prime31.FlurryAnalytics.events.Last(each => each.name == "PlayerDied");
		Assert.Equal("40", died.parameters["Score"]);
		Assert.Equal("None", died.parameters["Powerup"]);
		Assert.NotNull(GameObject.Find("Canvas/Game Over Menu/New Highscore"));
		Assert.Equal("40", Label("Canvas/Game Over Menu/Game Over Score Label"));
		Assert.Equal("40", Label("Canvas/Game Over Menu/Game Over Highscore Label"));
		Assert.True(Game.audioManager.soundfxNewHighscore.isPlaying);
		Assert.Equal(40, PlayerPrefs.GetInt("playerHighscore"));
		Assert.Equal(1, HZInterstitialAd.shown);
	}

	[Fact]
	public void PlayAgainRespawnsTheFishBlinkingThenPlayingAndTellsEveryone()
	{
		DieByABiggerRemote();
		Run("wait 3");
		// Cleared so that only what the respawn sends is checked.
		PhotonServer.sent.Clear();
		Run("UIManager.PlayAgain");
		GameObject fish = Local.playerTransform.Find("Group/Body").GetChild(0).gameObject;
		Assert.Equal(0, Data.score);
		Assert.Equal(5, Data.state);
		Assert.Equal("0", Label("Canvas/Ingame Menu/Ingame Score Label"));
		Assert.Equal("Level 1", Label("Canvas/Ingame Menu/Ingame Level Label"));
		// The fish blinks: it is hidden 0.2 s after the respawn and shown again at 0.4 s; at 1.8 s
		// the state is back to 1.
		Run("wait 0.2");
		Assert.False(fish.activeSelf);
		Run("wait 0.2");
		Assert.True(fish.activeSelf);
		Run("wait 1.4");
		Assert.Equal(1, Data.state);
		Assert.Equal(GameState.Playing, Game.gameManager.gameState);
		// Group 0 is Photon's default interest group, which every client receives.
		Assert.Contains(PhotonServer.sent, sent => sent.code == 2 && sent.options.InterestGroup == 0);
	}

	[Fact]
	public void ARemotePowerupShowsItsEffectUntilItEnds()
	{
		JoinWithRemote(new Vector3(10, 0, 0));
		Vector2 position = remoteObject.transform.position;
		SendState(position, _powerup: Powerup.Laser, _time: PhotonNetwork.ServerTimestamp);
		Assert.True(RemotePart("Group/FX-Laser/Beam").gameObject.activeSelf);
		Assert.NotNull(Remote.crosshair);
		SendState(position);
		Assert.False(RemotePart("Group/FX-Laser/Beam").gameObject.activeSelf);
		// A powerup started 4000 ms before the server time still shows and is gone a second later;
		// one started 5000 ms before never shows.
		SendState(position, _powerup: Powerup.Aquarium, _time: PhotonNetwork.ServerTimestamp - 4000);
		Assert.True(RemotePart("Group/FX-Aquarium").gameObject.activeSelf);
		Run("wait 1");
		Assert.False(RemotePart("Group/FX-Aquarium").gameObject.activeSelf);
		SendState(position, _powerup: Powerup.Aquarium, _time: PhotonNetwork.ServerTimestamp - 5000);
		Assert.False(RemotePart("Group/FX-Aquarium").gameObject.activeSelf);
	}

	[Fact]
	public void RemoteSoundsPlayOnlyWithin45UnitsOfTheLocalPlayer()
	{
		JoinWithRemote(new Vector3(45, 0, 0));
		// A death aimed at ID 99, which is not the local player's. With the remote 45 units away
		// its sound is played; at 46 it is not.
		SendEvent(1, actor.ID, 99);
		Assert.Equal(1, RemotePart("Group/Sounds").childCount);
		Boot();
		JoinWithRemote(new Vector3(46, 0, 0));
		SendEvent(1, actor.ID, 99);
		Assert.Equal(0, RemotePart("Group/Sounds").childCount);
	}

	[Fact]
	public void ALeavingPlayerIsRemovedWithItsNametagMapDotAndCrosshair()
	{
		JoinWithRemote(new Vector3(10, 0, 0));
		SendState(remoteObject.transform.position, _powerup: Powerup.Laser, _time: PhotonNetwork.ServerTimestamp);
		Player remote = Remote;
		RectTransform crosshair = remote.crosshair;
		PhotonServer.RemoveActor(actor);
		Assert.DoesNotContain(remote, Game.gameManager.players);
		// On leaving, the remote object is detached, and its nametag and map marker go back under
		// the pool manager, hidden.
		Assert.Null(remoteObject.transform.parent);
		Assert.Equal(Game.poolManager.transform, remote.nametag.parent);
		Assert.Equal(Game.poolManager.transform, remote.mapmarker.parent);
		Assert.False(remote.nametag.gameObject.activeSelf || remote.mapmarker.gameObject.activeSelf || crosshair.gameObject.activeSelf);
	}

	[Fact]
	public void HitsAndDeathsForOtherPlayersOrFromAnotherSenderDoNothing()
	{
		JoinWithRemote(new Vector3(10, 0, 0), 100000);
		// 99 is neither the sender nor the local player. A hit, laser hit or death counts only
		// with the sender as attacker and the local player as target.
		SendEvent(0, actor.ID, 99, 100000);
		SendEvent(0, 99, PhotonNetwork.player.ID, 100000);
		SendEvent(4, actor.ID, 99);
		SendEvent(4, 99, PhotonNetwork.player.ID);
		SendEvent(1, 99, PhotonNetwork.player.ID, 50);
		Assert.Equal(1, Data.state);
		Assert.Equal(0, Data.score);
		Assert.Equal(2, Remote.playerDataScript.state);
		Assert.DoesNotContain(PhotonServer.sent, sent => sent.code == 1);
	}

	[Fact]
	public void CollisionsAreWonByScaleOrByPowerups()
	{
		JoinWithRemote(new Vector3(10, 0, 0));
		// Results are the local player's: its score and powerup against the enemy's. 900 against
		// 450 wins, but 470 against 450 is a tie.
		Assert.Equal("Win", Collide(900, Powerup.None, 450, Powerup.None));
		Assert.Equal("Lose", Collide(450, Powerup.Boost, 900, Powerup.Laser));
		Assert.Equal("Tie", Collide(470, Powerup.None, 450, Powerup.None));
		Assert.Equal("Win", Collide(0, Powerup.Invincible, 900, Powerup.Boost));
		Assert.Equal("Tie", Collide(0, Powerup.Invincible, 0, Powerup.Invincible));
		Assert.Equal("Tie", Collide(0, Powerup.Invincible, 0, Powerup.Wave));
		Assert.Equal("Lose", Collide(900, Powerup.Laser, 0, Powerup.Invincible));
		Assert.Equal("Tie", Collide(0, Powerup.Aquarium, 900, Powerup.Invincible));
		Assert.Equal("Tie", Collide(900, Powerup.Wave, 0, Powerup.None));
		Assert.Equal("Tie", Collide(900, Powerup.None, 0, Powerup.Aquarium));
		foreach(Powerup powerup in new[] { Powerup.Invincible, Powerup.Wave, Powerup.Aquarium }) {
			// GetLaserCollisionResult takes only the local powerup.
			Assert.Equal("Lose", Invoke("GetLaserCollisionResult", powerup));
		}
		foreach(Powerup powerup in new[] { Powerup.None, Powerup.Boost, Powerup.Laser }) {
			Assert.Equal("Win", Invoke("GetLaserCollisionResult", powerup));
		}
	}

	/// <summary>
	/// Sets the local score and powerup directly, then reads the private method's result as text.
	/// </summary>
	private static string Collide(int _score, Powerup _powerup, int _enemyScore, Powerup _enemyPowerup)
	{
		Data.score = _score;
		Data.powerup = (byte)_powerup;
		return Invoke("GetEnemyCollisionResult", _enemyScore, _enemyPowerup);
	}

	private static string Invoke(string _method, params object[] _arguments)
	{
		// The method is found by name through reflection, so renaming one of these private methods
		// gives null here and fails at run time, not at compile time.
		return typeof(PlayerScript).GetMethod(_method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Local.playerScript, _arguments).ToString();
	}
}
