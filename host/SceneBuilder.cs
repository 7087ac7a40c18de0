// The start's scene: what the Unity editor's scene and prefabs would hold, built in code. The Manager object
// carries every manager with its inspector references; the prefabs are kept under an inactive holder, out of
// the scene, as assets are, and those the code loads by name are registered in Resources. Art is blank.
using System;
using SVGImporter;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// The holder every prefab hangs under; Build makes it inactive before the first Prefab call, so
/// nothing under it is active in the hierarchy and only copies made from it ever wake.
/// </summary>
public static class SceneBuilder
{
	private static Transform prefabs;

	/// <summary>
	/// The world's obstacles, as centre x, centre y and radius: the places GameManager keeps spawns out of.
	/// </summary>
	private static readonly float[] obstacles = {
		-13.4f, -59.2f, 2.7f, 54.7f, 19.6f, 2.7f, 38.7f, -70.48f, 2.7f, -65.24f, 58.9f, 2.7f, 57.5f, 66.9f, 2.55f, -11.6f, 80.5f, 2.55f,
		-46.4f, -23.3f, 2.55f, 29f, -13.8f, 2.55f, -58.9f, -71.5f, 2.05f, 68.93f, -38.1f, 2.05f, -37.2f, 24.6f, 2.05f
	};

	/// <summary>
	/// The Manager object stays inactive while its components are added and every reference and
	/// resource is put in place, and it is activated only at the end, so the managers wake into a
	/// complete scene; activating it earlier would have them wake with null references.
	/// </summary>
	public static void Build()
	{
		// Set at the very start, before any manager can wake and read it.
		using(AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION")) {
			version.SetStatic("SDK_INT", 21);
		}
		prefabs = new GameObject("Prefabs").transform;
		prefabs.gameObject.SetActive(false);

		GameObject camera = new GameObject("Main Camera", typeof(Camera));
		camera.tag = "MainCamera";
		// Placed 50 units back along z, so objects on the z = 0 plane, where the obstacles are
		// put, lie in front of it.
		camera.transform.position = new Vector3(0, 0, -50);
		Transform gameArea = new GameObject("Game Area").transform;
		new GameObject("Swimmers").transform.SetParent(gameArea);
		new GameObject("Powerups").transform.SetParent(gameArea);
		Transform canvas = new GameObject("Canvas", typeof(RectTransform)).transform;

		GameObject manager = new GameObject("Manager");
		// Inactive here so that AddComponent below doesn't wake each manager at once.
		manager.SetActive(false);
		foreach(Type type in new[] { typeof(Manager), typeof(StorageManager), typeof(HelperManager), typeof(AnalyticsManager), typeof(InAppPurchaseManager), typeof(InventoryManager),
			typeof(DataManager), typeof(AudioManager), typeof(GameManager), typeof(UIManager), typeof(AchievementsManager), typeof(AdManager), typeof(PoolManager),
			typeof(InputsManager), typeof(NetworkingManager), typeof(DebugManager) }) {
			manager.AddComponent(type);
		}
		BuildAudio(manager.GetComponent<AudioManager>());
		BuildUI(manager.GetComponent<UIManager>(), canvas);
		manager.GetComponent<DebugManager>().debugLabel = Add<TextMeshProUGUI>("Debug Label", canvas);
		BuildPools(manager.GetComponent<PoolManager>());
		Resources.Register("Player", BuildPlayer());
		Resources.Register("Powerup", BuildPowerup());
		Resources.Register("World1", BuildWorld());
		manager.SetActive(true);
	}

	private static GameObject Prefab(string _name, params Type[] _components)
	{
		return Child(_name, prefabs, _components);
	}

	/// <summary>
	/// The components are added once the object hangs under its parent, so that a prefab's never wake.
	/// </summary>
	private static GameObject Child(string _name, Transform _parent, params Type[] _components)
	{
		// A RectTransform, when asked for, is given at creation in place of the plain Transform
		// and skipped in the loop below, so it is never added twice; Add<RectTransform> passes it
		// twice and both are skipped, leaving the one made here for GetComponent.
		GameObject child = new GameObject(_name, Array.IndexOf(_components, typeof(RectTransform)) >= 0 ? new[] { typeof(RectTransform) } : new Type[0]);
		// False leaves the local position, rotation and scale at their defaults, so the child sits
		// at its parent's origin.
		child.transform.SetParent(_parent, false);
		foreach(Type type in _components) {
			if(type != typeof(RectTransform)) {
				child.AddComponent(type);
			}
		}
		return child;
	}

	private static T Add<T>(string _name, Transform _parent) where T : Component
	{
		return Child(_name, _parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
	}

	private static CircleCollider2D Collider(GameObject _gameObject, string _layer, float _radius, bool _trigger)
	{
		_gameObject.layer = LayerMask.NameToLayer(_layer);
		CircleCollider2D collider = _gameObject.AddComponent<CircleCollider2D>();
		collider.radius = _radius;
		collider.isTrigger = _trigger;
		return collider;
	}

	private static AudioSource Source(GameObject _gameObject, float _length, bool _loop)
	{
		AudioSource source = _gameObject.AddComponent<AudioSource>();
		source.clip = new AudioClip(_gameObject.name, _length);
		source.loop = _loop;
		return source;
	}

	/// <summary>
	/// One child source for each of AudioManager's source fields; music loops, effects last a second.
	/// </summary>
	private static void BuildAudio(AudioManager _audioManager)
	{
		_audioManager.audioMixer = new AudioMixer("Normal", "Lowpassed", "Lowpassed Low");
		// Music is told apart only by the field's name beginning with music, and its clip lasts
		// 120 seconds; any public AudioSource field added to AudioManager gets a source here with
		// no other change.
		foreach(System.Reflection.FieldInfo field in typeof(AudioManager).GetFields()) {
			if(field.FieldType == typeof(AudioSource)) {
				bool music = field.Name.StartsWith("music");
				field.SetValue(_audioManager, Source(Child(field.Name, _audioManager.transform), music ? 120 : 1, music));
			}
		}
		Resources.Register("Main Menu Music", new AudioClip("Main Menu Music", 120));
		Resources.Register("Ingame Ocean", new AudioClip("Ingame Ocean", 120));
	}

	private static void BuildUI(UIManager _ui, Transform _canvas)
	{
		_ui.menuMain = Child("Main Menu", _canvas, typeof(RectTransform));
		_ui.inputNickName = Add<InputField>("Nickname", _ui.menuMain.transform);
		_ui.inputNickName.text = "Player";
		_ui.labelMusic = Add<TextMeshProUGUI>("Music Button Label", _ui.menuMain.transform);
		_ui.labelSounds = Add<TextMeshProUGUI>("Sounds Button Label", _ui.menuMain.transform);
		_ui.labelLogIn = Add<TextMeshProUGUI>("Sign-in Button Label", _ui.menuMain.transform);

		Transform ingame = (_ui.menuIngame = Child("Ingame Menu", _canvas, typeof(RectTransform))).transform;
		_ui.labelScore = Add<TextMeshProUGUI>("Ingame Score Label", ingame);
		_ui.labelLevel = Add<TextMeshProUGUI>("Ingame Level Label", ingame);
		_ui.labelPowerup = Add<TextMeshProUGUI>("Ingame Powerup Label", ingame);
		_ui.labelStats = Add<TextMeshProUGUI>("Ingame Stats Label", ingame);
		_ui.ingamePlayerNameGroup = Add<RectTransform>("Names", ingame);
		_ui.ingameCrosshairGroup = Add<RectTransform>("Crosshairs", ingame);
		_ui.ingameMapGroup = Add<RectTransform>("Map", ingame);
		_ui.localPlayerMapMarker = Add<RectTransform>("Local Player Marker", _ui.ingameMapGroup);
		_ui.localPlayerMapMarker.gameObject.SetActive(false);

		Transform gameOver = (_ui.menuGameOver = Child("Game Over Menu", _canvas, typeof(RectTransform))).transform;
		_ui.labelGameOverScore = Add<TextMeshProUGUI>("Game Over Score Label", gameOver);
		_ui.labelGameOverHighscore = Add<TextMeshProUGUI>("Game Over Highscore Label", gameOver);
		_ui.newHighscoreBadge = Child("New Highscore", gameOver, typeof(RectTransform));
	}

	private static void BuildPools(PoolManager _pool)
	{
		GameObject swimmer = Prefab("Swimmer", typeof(EatableScript), typeof(SVGRenderer));
		swimmer.tag = "Swimmer";
		// A trigger of radius 0.3 on the Eatables layer, so touching it raises trigger events,
		// which PlayerBodyScript forwards, rather than blocking a fish.
		Collider(swimmer, "Eatables", 0.3f, true);
		_pool.prefabSwimmer = swimmer;

		_pool.prefabBlood = Prefab("Blood", typeof(BloodScript), typeof(ParticleSystem));

		// Nesting: Nametag, then Ingame Name Label, then Level, then Level Label.
		GameObject nametag = Prefab("Nametag", typeof(RectTransform));
		Transform name = Add<TextMeshProUGUI>("Ingame Name Label", nametag.transform).transform;
		Add<TextMeshProUGUI>("Level Label", Add<RectTransform>("Level", name));
		_pool.prefabUIPlayerName = nametag;
		_pool.prefabUIEnemyMapDot = Prefab("Map Dot", typeof(RectTransform));
		_pool.prefabUICrosshair = Prefab("Crosshair", typeof(RectTransform));

		// Enum.GetValues lists the skins by value, 0 up to 16 with no gaps, so each fish is stored
		// at its skin's value and every slot of the array is filled.
		Array skins = Enum.GetValues(typeof(FishSkin));
		_pool.prefabFishes = new GameObject[skins.Length];
		foreach(FishSkin skin in skins) {
			GameObject fish = Prefab("Fish " + skin, typeof(FishScript));
			fish.GetComponent<FishScript>().skin = skin;
			foreach(string part in new[] { "Face1", "Face2", "Face3", "Hair", "Body", "Tail", "FinLeft", "FinRight" }) {
				Child(part, fish.transform, typeof(SVGRenderer));
			}
			_pool.prefabFishes[(int)skin] = fish;
		}

		// The sounds a player makes, from PowerupActivatedInvincibility on.
		_pool.prefabSounds = new GameObject[SoundFX.DeathEaten5 - SoundFX.PowerupActivatedInvincibility + 1];
		// The loop walks the enum by increment, so the sounds from PowerupActivatedInvincibility
		// (13) to DeathEaten5 (22) must stay contiguous; that makes ten prefabs, each in the slot
		// at its value less 13, so DeathLaser (17) lands in slot 4, and for sounds outside this
		// range PoolManager.GetSound returns null.
		for(SoundFX sound = SoundFX.PowerupActivatedInvincibility; sound <= SoundFX.DeathEaten5; sound++) {
			GameObject soundObject = Prefab("Sound " + sound);
			soundObject.tag = "Sound";
			Source(soundObject, 1, false);
			// AudioObject reads the AudioSource in Awake, which runs only on a copy, and by then
			// both components are present.
			soundObject.AddComponent<AudioObject>().sound = sound;
			_pool.prefabSounds[sound - SoundFX.PowerupActivatedInvincibility] = soundObject;
		}
	}

	private static GameObject BuildPlayer()
	{
		GameObject player = Prefab("Player", typeof(PhotonView), typeof(PlayerDataScript), typeof(PlayerScript), typeof(Rigidbody2D));
		player.layer = LayerMask.NameToLayer("Player");
		player.GetComponent<Rigidbody2D>().isKinematic = true;
		// PlayerBodyScript reads PlayerScript and PhotonView from its parent when it wakes, so
		// Group has to stay a direct child of the Player object.
		GameObject group = Child("Group", player.transform, typeof(PlayerBodyScript));
		// The solid body circle sits on Group, beside PlayerBodyScript, which looks it up on its
		// own object.
		Collider(group, "Player", 0.5f, false);
		Child("Body", group.transform);
		Child("Sounds", group.transform);
		foreach(string effect in new[] { "FX-Eaten", "FX-Electricity", "FX-Smoke" }) {
			Child(effect, group.transform).SetActive(false);
		}
		Child("FX-Invincible", group.transform, typeof(ParticleSystem));
		Child("FX-Boost", group.transform, typeof(ParticleSystem));

		// The fish faces down its group's y axis, so the beam reaches out that way.
		GameObject laser = Child("FX-Laser", group.transform, typeof(FXLaserScript));
		// The beam starts hidden; FXLaserScript.Activate shows it with its y scale at offset /
		// growTime and grows it to full size, so with offset 0.2 and growTime 0.5 it starts at 0.4
		// and reaches 1 in 0.3 seconds.
		GameObject beam = Child("Beam", laser.transform, typeof(LaserBeamScript), typeof(MeshRenderer));
		beam.transform.localPosition = new Vector3(0, -2.5f, 0);
		Collider(beam, "Default", 1.5f, true);
		beam.SetActive(false);
		laser.GetComponent<FXLaserScript>().beam = beam;

		GameObject aquarium = Child("FX-Aquarium", group.transform, typeof(Rigidbody2D));
		Collider(aquarium, "PowerupEnvironment", 1.5f, false);
		aquarium.SetActive(false);
		return player;
	}

	private static GameObject BuildPowerup()
	{
		GameObject powerup = Prefab("Powerup", typeof(PhotonView), typeof(PowerupScript));
		// A trigger of radius 0.5 on the Powerup layer, so touching it raises trigger events
		// rather than stopping a fish.
		Collider(powerup, "Powerup", 0.5f, true);
		return powerup;
	}

	private static GameObject BuildWorld()
	{
		GameObject world = Prefab("World1", typeof(PhotonView));
		// The array is read in threes, so its length must stay a multiple of three; the first
		// triple makes Obstacle 1 at (-13.4, -59.2) with radius 2.7, and the 33 numbers make 11
		// solid circles on the Environment layer.
		for(int i = 0; i < obstacles.Length; i += 3) {
			GameObject obstacle = Child("Obstacle " + (i / 3 + 1), world.transform);
			obstacle.transform.localPosition = new Vector3(obstacles[i], obstacles[i + 1], 0);
			Collider(obstacle, "Environment", obstacles[i + 2], false);
		}
		return world;
	}
}
