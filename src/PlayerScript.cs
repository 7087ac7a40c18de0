/*
 * Drives one fish in the match. Each instance is either controlled here, when its PhotonView is
 * mine or the game runs in local mode, or it mirrors a remote owner. Start builds the Player
 * record, attaches a pooled fish and the child effects, and subscribes to Photon events. Update
 * then steers and boosts the controlled fish, or moves a remote one toward the state received in
 * playerData. Fights are settled by messages: the fish that wins sends a hit (event 0, or 4 for
 * the laser), the target re-checks and broadcasts its own death (event 1), and every client then
 * runs Die on that fish. playerData.state ties these paths together: Start sets 6 and then 1 for
 * the controlled fish, boosting sets 3, Die sets 2, DieFinally 4 and Respawn 5.
 */
using System.Collections.Generic;
using Kernys.Bson;
using UnityEngine;

public class PlayerScript : Photon.MonoBehaviour
{
    /// <summary>
    /// Static events are shared by every PlayerScript instance. In the code shown they are raised
    /// only on guarded paths for the fish controlled on this client, so subscribers hear about the
    /// player's own fish.
    /// </summary>
    public delegate void PlayerDying(int _score);
    public static event PlayerDying OnPlayerDying;
    public delegate void PlayerDied(int _score, Powerup _powerupThatKilled);
    public static event PlayerDied OnPlayerDied;
    public delegate void PlayerScoreIncreased(int _score);
    public static event PlayerScoreIncreased OnPlayerScoreIncreased;
    public delegate void PlayerScoreDecreased(int _score);
    public static event PlayerScoreDecreased OnPlayerScoreDecreased;
    public delegate void PlayerLevelUpped(byte _newLevel);
    public static event PlayerLevelUpped OnPlayerLevelUpped;
    public delegate void PlayerPowerupActivated();
    public static event PlayerPowerupActivated OnPlayerPowerupActivated;
    public delegate void PlayerPowerupDeactivated();
    public static event PlayerPowerupDeactivated OnPlayerPowerupDeactivated;
    /// <summary>
    /// The result of a body or laser contact, seen from this fish's side: Win means it may eat the
    /// other fish, Lose means it is eaten, and Tie means neither dies.
    /// </summary>
    private enum EnemyCollision { Tie, Win, Lose };
    private enum HitDirection { Front = 1, Right, Back, Left };
    /// <summary>
    /// Chooses the scoring rule in Grow: Eatable adds the food's size times the current level, and
    /// Enemy adds a fifth of the victim's score.
    /// </summary>
    private enum Growth { Eatable, Enemy };
    /// <summary>
    /// The state this fish shares over the network, such as score, level, state, powerup, position
    /// and direction. Controlled code writes it, and remote instances read it back in Update.
    /// </summary>
    public PlayerDataScript playerData;
    private PhotonTransformView playerPhotonTransformView;
    private PhotonView playerPhotonView;
    private CircleCollider2D playerCollider;
    private Transform playerGroup;
    private Transform playerBody;
    private Transform playerSounds;
    private GameObject playerFish;
    private FishScript playerFishScript;
    private GameObject[] playerPartImages;
    private GameObject playerFXInvincible;
    private ParticleSystem playerFXInvincibleParticles;
    /// <summary>
    /// Particle start sizes, recomputed in UpdatePlayerValues as the base size times the fish
    /// scale. They are applied only when the matching powerup effect starts.
    /// </summary>
    private float FXInvincibleSize;
    private float initFXInvincibleSize = 0.35f;
    private GameObject playerFXLaser;
    public FXLaserScript playerFXLaserScript;
    private GameObject playerFXBoost;
    private ParticleSystem playerFXBoostParticles;
    private float FXBoostSize;
    private float initFXBoostSize = 1.5f;
    private GameObject playerFXSmoke;
    private GameObject playerFXEaten;
    private GameObject playerFXElectricity;
    private GameObject playerFXAquarium;
    private Rigidbody2D playerFXAquariumRigidbody;
    private CircleCollider2D playerFXAquariumCollider;
    /// <summary>
    /// Upper bound on the visual scale set in UpdatePlayerValues. The fight sizing in
    /// GetPlayerScale does not apply it.
    /// </summary>
    private float maxScale = 10.0f;
    private float levelProgression;
    /// <summary>
    /// Current movement speed. HandleBoosting, ActivatePowerup, DeactivatePowerup and the remote
    /// update path each overwrite it from normalSpeed or boostSpeed.
    /// </summary>
    private float speed = 0.3f;
    private float normalSpeed;
    private float boostSpeed;
    /// <summary>
    /// Floor for normalSpeed, so a large fish never drops below 2.5 units per second.
    /// </summary>
    private float minSpeed = 2.5f;
    /// <summary>
    /// Points opposite the direction of travel: Update moves the fish by -playerDir and turns the
    /// group's up axis along playerDir.
    /// </summary>
    private Vector2 playerDir = Vector2.zero;
    private List<GameObject> playerHits;
    /// <summary>
    /// Layer indices resolved by name in Start. The collision handlers compare the hit object's
    /// layer against them.
    /// </summary>
    private int layerPlayer;
    private int layerEatables;
    private int layerPowerups;
    private int layerEnvironment;
    private int layerPowerupEnvironment;
    public Player player;
    private Fish playerInventoryFish;
    /// <summary>
    /// Distance from the fish to the last touch. While it is within 1 unit, the fish keeps easing
    /// to a stop even after the finger is lifted.
    /// </summary>
    private float distanceToLastInput;
    private SpriteRenderer playerSprite;
    private InControl.InputDevice playerInputDevice;
    private TKTapRecognizer tapRecognizer;
    /// <summary>
    /// Kill counters for the current life, reset in Start and in Respawn. Each one completes its
    /// achievement when it steps exactly to 5.
    /// </summary>
    private int statEnemiesKilledByEating;
    private int statEnemiesKilledByInvincibility;
    private int statEnemiesKilledByLaser;

    /// <summary>
    /// Boost meter running from 0 to maxBoost. It drains while boost is held and refills when idle,
    /// and Start and Respawn reset it to initBoostAmount.
    /// </summary>
    public float boost = 100f;
    private float initBoostAmount = 100.0f;
    private float maxBoost = 100.0f;
    /// <summary>
    /// Per-frame rates scaled by Time.deltaTime * 30. At 60 fps the drain is 3 * 30 = 90 per
    /// second, so a full meter lasts about 1.1 s, and the refill is 0.5 * 30 = 15 per second, about
    /// 6.7 s from empty to full.
    /// </summary>
    private float boostDecreaseRatio = 3.0f;
    private float boostRestoreRatio = 0.5f;
    /// <summary>
    /// Seconds the LeanTween scale-up takes on the controlled fish.
    /// </summary>
    private float timeScaleAnimation = 0.1f;
    /// <summary>
    /// SmoothDamp velocity carried between frames while the fish eases to a stop. It is zeroed on
    /// start and on respawn.
    /// </summary>
    private Vector2 currentVelocity = Vector2.zero;
    /// <summary>
    /// World bounds fetched in Start. Every position update of both controlled and remote fish is
    /// clamped to them.
    /// </summary>
    private Vector2 borderBottomLeft = Vector2.zero;
    private Vector2 borderTopRight = Vector2.zero;

    /// <summary>
    /// Components are fetched in Awake so they already exist when Start and later callbacks use
    /// them.
    /// </summary>
    private void Awake()
    {
        playerPhotonView = GetComponent<PhotonView>();
        playerData = GetComponent<PlayerDataScript>();
    }

    /// <summary>
    /// The UI subscriptions follow the enabled state. The Photon event subscription is added in
    /// Start and removed in OnDisable.
    /// </summary>
    private void OnEnable()
    {
        UIManager.OnGameStarted += OnGameStarted;
        UIManager.OnPlayerNickNameChanged += OnPlayerNickNameChanged;
    }

    private void OnDisable()
    {
        UIManager.OnGameStarted -= OnGameStarted;
        UIManager.OnPlayerNickNameChanged -= OnPlayerNickNameChanged;
        PhotonNetwork.OnEventCall -= OnPhotonNetworkEvent;
        // Disabling also detaches and stops any sounds still parented under this fish.
        StopPlayerSounds();
    }

    /// <summary>
    /// Detaches and stops every child of the Sounds node that is tagged "Sound" and carries an
    /// AudioObject. It does nothing before Start has found that node.
    /// </summary>
    public void StopPlayerSounds()
    {
        if (playerSounds != null)
        {
            if (playerSounds.childCount > 0)
            {
                // The children are copied first because unparenting them inside a foreach over the
                // transform would change the set being enumerated.
                List<Transform> soundList = new List<Transform>(playerSounds.childCount);
                foreach (Transform child in playerSounds)
                {
                    soundList.Add(child);
                }
                for (int i = 0; i < soundList.Count; i++)
                {
                    if (soundList[i].tag == "Sound")
                    {
                        AudioObject audioObject = soundList[i].GetComponent<AudioObject>();
                        if (audioObject != null)
                        {
                            // The sound is unparented before it is stopped, so the pooled object
                            // no longer belongs to this fish.
                            soundList[i].transform.parent = null;
                            audioObject.Stop(true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies a name changed in the UI only to the fish controlled here. Remote fish get their
    /// names through NetworkPlayerNicknameChanged.
    /// </summary>
    private void OnPlayerNickNameChanged(string _name)
    {
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            if (playerData != null && player != null)
            {
                playerData.nickname = _name;
                player.SetLevelAndName(playerData.level, _name);
            }
        }
    }

    /// <summary>
    /// Updates only the displayed name on the Player. playerData.nickname is left as it is.
    /// </summary>
    public void NetworkPlayerNicknameChanged(string _name)
    {
        if (player != null)
        {
            player.SetName(_name);
        }
    }

    /// <summary>
    /// Updates only the displayed level. playerData.level is recomputed from the score in
    /// UpdatePlayerValues.
    /// </summary>
    public void NetworkPlayerLevelChanged(int _level)
    {
        if (player != null)
        {
            player.SetLevel(_level);
        }
    }

    private void OnPhotonInstantiate(PhotonMessageInfo info)
    {
    }

    private void OnPhotonNetworkEvent(byte _eventCode, object _data, int _senderID)
    {
        // Every PlayerScript subscribes in Start, so each event reaches all of them. The
        // controlled instance handles the fight messages 0, 4 and 1, while each remote instance
        // accepts only event 2 from its own owner.
        if (playerPhotonView.isMine)
        {
            // Sent by a fish that judged the contact a Win (see SendPlayerHit). This client is the
            // target and makes the final decision.
            if (_eventCode == 0) // ATTACK PLAYER / LOSE
            {
                byte[] returnedData = (byte[])_data;
                BSONObject buffer = SimpleBSON.Load(returnedData);
                int bufferID = 0;
                // A value that fails to parse leaves 0. The check below accepts the message only
                // when it names the local player as target and its sender is the attacker it
                // names.
                int.TryParse((string)buffer["b"], out bufferID);
                int bufferAttacker = 0;
                int.TryParse((string)buffer["a"], out bufferAttacker);
                if (bufferID == PhotonNetwork.player.ID && _senderID == bufferAttacker)
                {
                    Player attacker = Manager.instance.gameManager.FindPlayerById(bufferAttacker);
                    if (attacker != null)
                    {
                        int bufferScore = 0;
                        int.TryParse((string)buffer["s"], out bufferScore);
                        byte bufferPowerup = 0;
                        // "p" is written only for some powerups, so when it is absent
                        // bufferPowerup stays 0.
                        if (buffer.ContainsKey("p"))
                        {
                            byte.TryParse((string)buffer["p"], out bufferPowerup);
                        }
                        float bufferX = 0.0f;
                        float bufferY = 0.0f;
                        float.TryParse((string)buffer["px"], out bufferX);
                        float.TryParse((string)buffer["py"], out bufferY);

                        // The target re-runs the fight from its own side, using the attacker's
                        // reported score and powerup. The attacker's Win alone never kills anyone.
                        EnemyCollision result = GetEnemyCollisionResult(bufferScore, (Powerup)bufferPowerup);
                        if (result == EnemyCollision.Lose)
                        {
                            // Only a living fish, in state 1 or state 3 (boosting), can die, so a
                            // repeated hit during the death animation is ignored.
                            if (playerData.state == 1 || playerData.state == 3)
                            {
                                // The attacker's copy is snapped to the position it sent, so the
                                // eating plays where the attacker saw it.
                                attacker.playerTransform.position = new Vector2(bufferX, bufferY);
                                // Broadcasts event 1 naming the attacker as killer, and starts
                                // this fish's own death.
                                SendPlayerDeath(bufferAttacker, attacker.photonPlayer, (Powerup)bufferPowerup);
                            }
                        }
                        else
                        {
                            // eating
                            if (bufferPowerup != (byte)Powerup.Wave && bufferPowerup != (byte)Powerup.Aquarium)
                            {
                                // On a Tie or a Win nothing dies here; only the mouth animation
                                // plays, and not even that when the attacker was in Wave or
                                // Aquarium.
                                playerFishScript.AnimateEating();
                            }
                        }
                    }
                }
            }
            else if (_eventCode == 4) // ATTACK PLAYER BY LASER / LOSE
            {
                // A laser hit carries no score and no powerup. It kills unless this fish has
                // Invincible, Wave or Aquarium, and the death is always reported as Laser.
                byte[] returnedData = (byte[])_data;
                BSONObject buffer = SimpleBSON.Load(returnedData);
                int bufferID = 0;
                int.TryParse((string)buffer["b"], out bufferID);
                int bufferAttacker = 0;
                int.TryParse((string)buffer["a"], out bufferAttacker);
                if (bufferID == PhotonNetwork.player.ID && _senderID == bufferAttacker)
                {
                    Player attacker = Manager.instance.gameManager.FindPlayerById(bufferAttacker);
                    if (attacker != null)
                    {
                        float bufferX = 0.0f;
                        float bufferY = 0.0f;
                        float.TryParse((string)buffer["px"], out bufferX);
                        float.TryParse((string)buffer["py"], out bufferY);

                        if (playerData.powerup != (byte)Powerup.Invincible && playerData.powerup != (byte)Powerup.Wave && playerData.powerup != (byte)Powerup.Aquarium)
                        {
                            if (playerData.state == 1 || playerData.state == 3)
                            {
                                attacker.playerTransform.position = new Vector2(bufferX, bufferY);
                                SendPlayerDeath(bufferAttacker, attacker.photonPlayer, Powerup.Laser);
                            }
                        }
                    }
                }
            }
            else if (_eventCode == 1) // OTHER PLAYER ATTACKED ME (DEATH) / WIN
            {
                // The death broadcast sent by the dying fish from SendPlayerDeath: "a" is the fish
                // that died, which is also the sender, and "b" is its killer.
                byte[] returnedData = (byte[])_data;
                BSONObject buffer = SimpleBSON.Load(returnedData);
                int bufferID = 0;
                int.TryParse((string)buffer["b"], out bufferID);
                int bufferAttacker = 0;
                int.TryParse((string)buffer["a"], out bufferAttacker);
                byte bufferState = 0;
                byte.TryParse((string)buffer["st"], out bufferState);
                byte bufferPowerup = 0;
                if (buffer.ContainsKey("p"))
                {
                    byte.TryParse((string)buffer["p"], out bufferPowerup);
                }

                // Only the killer's client scores the kill and counts it toward achievements.
                if (bufferID == PhotonNetwork.player.ID && bufferAttacker == _senderID)
                {
                    int bufferScore = 0;
                    int.TryParse((string)buffer["s"], out bufferScore);

                    // The killer gains a fifth of the victim's score, rounded up and never less
                    // than 1; see Grow.
                    Manager.instance.gameManager.localPlayer.playerScript.Grow(Growth.Enemy, bufferScore);

                    // trigger achievements
                    if (bufferPowerup == (byte)Powerup.Invincible)
                    {
                        Manager.instance.gameManager.localPlayer.playerScript.statEnemiesKilledByInvincibility++;
                        // The == 5 test completes each achievement once per life, on the fifth
                        // kill of that kind. Respawn resets the counters.
                        if (Manager.instance.gameManager.localPlayer.playerScript.statEnemiesKilledByInvincibility == 5)
                        {
                            Manager.instance.achievementManager.CompleteAchivement(2);
                        }
                    }
                    else if (bufferPowerup == (byte)Powerup.Laser)
                    {
                        Manager.instance.gameManager.localPlayer.playerScript.statEnemiesKilledByLaser++;
                        if (Manager.instance.gameManager.localPlayer.playerScript.statEnemiesKilledByLaser == 5)
                        {
                            Manager.instance.achievementManager.CompleteAchivement(3);
                        }
                    }
                    else if (bufferPowerup == (byte)Powerup.None)
                    {
                        Manager.instance.gameManager.localPlayer.playerScript.statEnemiesKilledByEating++;
                        if (Manager.instance.gameManager.localPlayer.playerScript.statEnemiesKilledByEating == 5)
                        {
                            Manager.instance.achievementManager.CompleteAchivement(1);
                        }
                    }
                }

                // This part runs on every client that accepts the broadcast, so each one plays the
                // death of the sender's fish.
                Player attacker = Manager.instance.gameManager.FindPlayerById(_senderID);

                if (attacker != null)
                {
                    // Die ignores a fish already in state 2, so a second call for the same death
                    // does nothing.
                    attacker.playerScript.Die((Powerup)bufferPowerup);
                    Manager.instance.uiManager.UpdateIngameStats();
                }
            }
        }
        else
        {
            // play received data on sender if is remote player
            if (_senderID == player.id && _eventCode == 2)
            {
                // Position updates (event 2, sent by SendPlayerPositionToGroup) are applied only
                // when they come from the fish's own owner.
                playerData.ParseReceivedData((byte[])_data);
            }
        }
    }

    /// <summary>
    /// In local mode the fish only becomes visible, and the game enters Playing, once the UI starts
    /// the game. Ingame music with a 2 s fade-in starts only for the controlled fish.
    /// </summary>
    private void OnGameStarted()
    {
        if (Manager.instance.gameManager.IsLocalMode())
        {
            playerGroup.gameObject.SetActive(true);
            Manager.instance.gameManager.gameState = GameState.Playing;
        }
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            Manager.instance.audioManager.PlayMusic(Music.Ingame);
            Manager.instance.audioManager.FadeInMusic(2.0f);
        }
    }

    /// <summary>
    /// Takes a nametag from the pool, places it under the UI name group with a reset transform, and
    /// binds its labels to the Player. When _state is false the tag is created hidden.
    /// </summary>
    private void CreatePlayerNametag(int _level, string _name, bool _state = true)
    {
        GameObject nametag = Manager.instance.poolManager.GetUIPlayerName();
        if (nametag != null)
        {
            nametag.SetActive(_state);
            nametag.transform.SetParent(Manager.instance.uiManager.GetIngamePlayerNameGroup());
            nametag.transform.localPosition = new Vector2(0.0f, 0.0f);
            nametag.transform.localScale = new Vector2(1.0f, 1.0f);
            nametag.transform.localRotation = Quaternion.identity;
            // The level and name labels are found by child path inside the pooled prefab, so
            // renaming those children would break this lookup.
            player.SetNametag(
                nametag.GetComponent<RectTransform>(),
                nametag.transform.Find("Ingame Name Label/Level/Level Label").GetComponent<TMPro.TextMeshProUGUI>(),
                _level,
                nametag.transform.Find("Ingame Name Label").GetComponent<TMPro.TextMeshProUGUI>(),
                _name);
            Manager.instance.uiManager.SetNametagToPlayerPosition(player);
        }
    }

    /// <summary>
    /// Called when the Laser powerup starts. DeactivatePowerupEffects removes the crosshair again
    /// through player.RemoveCrosshair.
    /// </summary>
    public void CreatePlayerCrosshair()
    {
        GameObject crosshair = Manager.instance.poolManager.GetUICrosshair();
        if (crosshair != null)
        {
            crosshair.transform.SetParent(Manager.instance.uiManager.GetIngameCrosshairGroup());
            crosshair.transform.localPosition = Vector2.zero;
            crosshair.transform.localScale = Vector2.one;
            crosshair.transform.localRotation = Quaternion.identity;
            player.SetCrosshair(crosshair.GetComponent<RectTransform>());
            crosshair.SetActive(true);
        }
    }

    /// <summary>
    /// The controlled fish uses the UI manager's own local-player marker, which is always shown. A
    /// remote fish gets a pooled enemy dot, placed in the map group and shown according to _state.
    /// </summary>
    private void CreatePlayerMapmarker(bool _state = true)
    {
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            player.SetMapMarker(Manager.instance.uiManager.GetLocalPlayerMapMarker());
            player.mapmarker.gameObject.SetActive(true);
        }
        else
        {
            GameObject mapmarker = Manager.instance.poolManager.GetUIEnemyMapDot();
            if (mapmarker != null)
            {
                mapmarker.SetActive(_state);
                mapmarker.transform.SetParent(Manager.instance.uiManager.GetIngameMapGroup());
                mapmarker.transform.localPosition = Vector2.zero;
                mapmarker.transform.localScale = Vector2.one;
                mapmarker.transform.localRotation = Quaternion.identity;
                player.SetMapMarker(mapmarker.GetComponent<RectTransform>());
                Manager.instance.uiManager.SetMapmarkerToPlayerPosition(player);
            }
        }
    }

    /// <summary>
    /// Shows a remote fish once its owner reports it alive. Position and size come from the latest
    /// playerData. The collider is a trigger, so the remote copy raises contacts without pushing
    /// the controlled fish physically.
    /// </summary>
    public void InitRemotePlayerObject()
    {
        transform.position = playerData.pos;
        UpdatePlayerValues(playerData.score);
        playerGroup.gameObject.SetActive(true);
        playerBody.gameObject.SetActive(true);
        // Effects are cleared only when no powerup is active, so a remote fish keeps any powerup
        // visuals already showing.
        if (playerData.powerup == (byte)Powerup.None)
        {
            DeactivatePowerupEffects();
        }
        playerFish.SetActive(true);
        playerCollider.enabled = true;
        playerCollider.isTrigger = true;
        playerFishScript.EnableAnimations();
        Manager.instance.uiManager.SetNametagToPlayerPosition(player);
        Manager.instance.uiManager.SetMapmarkerToPlayerPosition(player);
        player.nametag.gameObject.SetActive(true);
        player.mapmarker.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reverse of InitRemotePlayerObject, used when a remote fish reaches state 4. The body,
    /// effects, collider, animations, nametag and map dot are all turned off, while the position
    /// and values stay current.
    /// </summary>
    public void DisableRemotePlayerObject()
    {
        transform.position = playerData.pos;
        UpdatePlayerValues(playerData.score);
        playerGroup.gameObject.SetActive(false);
        playerBody.gameObject.SetActive(false);
        DeactivatePowerupEffects();
        playerFish.SetActive(false);
        playerCollider.enabled = false;
        playerFishScript.DisableAnimations();
        Manager.instance.uiManager.SetNametagToPlayerPosition(player);
        Manager.instance.uiManager.SetMapmarkerToPlayerPosition(player);
        player.nametag.gameObject.SetActive(false);
        player.mapmarker.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Only the controlled fish respawns itself. Remote copies reappear when their owner's state
    /// arrives.
    /// </summary>
    public void InitRespawn()
    {
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            Respawn();
        }
    }

    /// <summary>
    /// Resets the controlled fish for a new life. It hides the fish in state 5, clears direction,
    /// powerup, boost and score, and reapplies controls and UI. It then starts the blinking
    /// coroutine, which ends in state 1.
    /// </summary>
    public void Respawn()
    {
        playerData.state = 5;
        playerGroup.gameObject.SetActive(false);
        playerBody.gameObject.SetActive(false);
        playerCollider.enabled = false;
        playerFishScript.DisableAnimations();

        // The interest group is set from the current position right away, before
        // SetNetworkCullingGroups runs again in Update.
        playerPhotonView.group = Manager.instance.gameManager.GetGridPartForPosition(transform.position).id;
        DeactivatePowerupEffects();

        playerGroup.localEulerAngles = Vector3.zero;
        playerData.rot = playerGroup.localEulerAngles.z;
        playerData.dir = Vector2.zero;
        playerDir = Vector2.zero;
        playerData.powerup = (byte)Powerup.None;
        playerData.timePowerupActivated = 0;
        // Stopping by name works because ActivatePowerup always starts this timer by name.
        StopCoroutine("WaitAndDisablePowerup");
        boost = initBoostAmount;
        currentVelocity = Vector2.zero;
        transform.localEulerAngles = Vector3.zero;
        playerData.score = 0;
        // A score of 0 recomputes level, speed and scale for a fresh fish.
        UpdatePlayerValues(playerData.score);
        statEnemiesKilledByEating = statEnemiesKilledByInvincibility = statEnemiesKilledByLaser = 0;

        playerData.nickname = Manager.instance.uiManager.GetPlayerNickName();
        SetupControls();
        distanceToLastInput = 0;

        // A non-trigger collider makes the controlled fish collide physically. Remote copies use
        // triggers.
        playerCollider.isTrigger = false;

        if (player.nametag != null)
        {
            player.SetLevelAndName(playerData.level, playerData.nickname);
            Manager.instance.uiManager.SetNametagToPlayerPosition(player);
            player.nametag.gameObject.SetActive(true);
        }
        if (player.mapmarker != null)
        {
            Manager.instance.uiManager.SetMapmarkerToPlayerPosition(player);
            player.mapmarker.gameObject.SetActive(true);
        }
        playerGroup.gameObject.SetActive(true);
        playerBody.gameObject.SetActive(true);
        StartCoroutine("RespawnLocalPlayer");
    }

    /// <summary>
    /// Blinks the fish through eight 0.2 s waits, 1.6 s in all, while its collider is still off, so
    /// the new fish can neither be hit nor eat. It then enables collisions, sets state 1 and
    /// Playing, and sends the full state to everyone.
    /// </summary>
    private System.Collections.IEnumerator RespawnLocalPlayer()
    {
        playerFish.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        playerFish.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        playerFish.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        playerFish.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        playerFish.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        playerFish.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        playerFish.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        playerFish.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        playerFish.SetActive(true);
        playerCollider.enabled = true;
        playerFishScript.EnableAnimations();
        playerData.state = 1;
        Manager.instance.gameManager.gameState = GameState.Playing;
        playerData.UpdateToAll();
    }

    /// <summary>
    /// Order matters here: the Player must exist and the child objects must be found before the
    /// controlled or remote setup at the end uses them. Local mode uses a fixed id of 1 and no
    /// Photon owner.
    /// </summary>
    private void Start()
    {
        if (Manager.instance.gameManager.IsLocalMode())
        {
            player = new Player(1, transform, GetComponent<PlayerScript>(), playerData, playerPhotonView, null);
            Manager.instance.gameManager.AddPlayer(player);

            playerInventoryFish = Manager.instance.inventoryManager.GetFishById(1);
            transform.name = "1";
        }
        else
        {
            player = new Player(photonView.owner.ID, transform, GetComponent<PlayerScript>(), playerData, playerPhotonView, playerPhotonView.owner);
            Manager.instance.gameManager.AddPlayer(player);

            transform.name = photonView.owner.ID.ToString();
        }
        // Subscribed here rather than in OnEnable; OnDisable removes it.
        PhotonNetwork.OnEventCall += OnPhotonNetworkEvent;

        layerPlayer = LayerMask.NameToLayer("Player");
        layerEatables = LayerMask.NameToLayer("Eatables");
        layerPowerups = LayerMask.NameToLayer("Powerup");
        layerEnvironment = LayerMask.NameToLayer("Environment");
        layerPowerupEnvironment = LayerMask.NameToLayer("PowerupEnvironment");

        // Instantiation data, when present, holds the fish id, the nickname and the spawn
        // position, in that order. A null slot keeps the value set before.
        object[] instantiationData = photonView.instantiationData;
        if (instantiationData != null)
        {
            if (instantiationData[0] != null)
            {
                playerInventoryFish = Manager.instance.inventoryManager.GetFishById((byte)instantiationData[0]);
            }
            if (instantiationData[1] != null)
            {
                playerData.nickname = (string)instantiationData[1];
            }
            if (instantiationData[2] != null)
            {
                transform.position = (Vector3)instantiationData[2];
            }
        }

        statEnemiesKilledByEating = statEnemiesKilledByInvincibility = statEnemiesKilledByLaser = 0;

        // Everything in this block depends on the "Group" child. Without it the fish gets no body,
        // collider, fish visuals or effects.
        playerGroup = transform.Find("Group");
        if (playerGroup != null)
        {
            playerBody = playerGroup.Find("Body");
            playerSounds = playerGroup.Find("Sounds");
            playerCollider = playerGroup.GetComponent<CircleCollider2D>();
            if (playerInventoryFish != null)
            {
                // The fish visuals come from the pool by skin and are parented under Body with a
                // reset transform.
                playerFish = Manager.instance.poolManager.GetFishBySkin(playerInventoryFish.skin);
                if (playerFish != null)
                {
                    playerFish.transform.parent = playerBody;
                    playerFish.transform.localPosition = Vector3.zero;
                    playerFish.transform.localRotation = Quaternion.identity;
                    playerFish.transform.localScale = Vector3.one;
                    playerFishScript = playerFish.GetComponent<FishScript>();
                    playerFishScript.SetSkin(playerInventoryFish.skin);
                    playerFishScript.Activate();
                }
            }
            playerFXEaten = playerGroup.transform.Find("FX-Eaten").gameObject;
            playerFXElectricity = playerGroup.transform.Find("FX-Electricity").gameObject;
            playerFXInvincible = playerGroup.transform.Find("FX-Invincible").gameObject;
            if (playerFXInvincible != null)
            {
                playerFXInvincible.SetActive(false);
                playerFXInvincibleParticles = playerFXInvincible.GetComponent<ParticleSystem>();
            }
            playerFXLaser = playerGroup.transform.Find("FX-Laser").gameObject;
            if (playerFXLaser != null)
            {
                playerFXLaser.SetActive(true);
                playerFXLaserScript = playerFXLaser.GetComponent<FXLaserScript>();
            }
            playerFXBoost = playerGroup.transform.Find("FX-Boost").gameObject;
            playerFXBoost.SetActive(false);
            playerFXBoostParticles = playerFXBoost.GetComponent<ParticleSystem>();
            playerFXSmoke = playerGroup.transform.Find("FX-Smoke").gameObject;
            playerFXAquarium = playerGroup.transform.Find("FX-Aquarium").gameObject;
            playerFXAquariumRigidbody = playerFXAquarium.transform.GetComponent<Rigidbody2D>();
            playerFXAquariumCollider = playerFXAquarium.transform.GetComponent<CircleCollider2D>();
            // The fish starts with every powerup effect off.
            DeactivatePowerupEffects();
        }

        borderBottomLeft = Manager.instance.gameManager.GetWorldBorderBottomLeft();
        borderTopRight = Manager.instance.gameManager.GetWorldBorderTopRight();
        // The Photon interest group starts as the grid part under the spawn position.
        playerPhotonView.group = Manager.instance.gameManager.GetGridPartForPosition(transform.position).id;

        if (playerData != null)
        {
            gameObject.layer = layerPlayer;
            playerGroup.localEulerAngles = Vector3.zero;
            playerData.rot = playerGroup.localEulerAngles.z;
            playerData.dir = Vector2.zero;
            playerDir = Vector2.zero;
            // State 6 marks a fish that is set up but not yet playing. A remote fish stays in it,
            // hidden, until its owner reports another state.
            playerData.state = 6;
            playerData.powerup = (byte)Powerup.None;
            playerData.timePowerupActivated = 0;
            boost = initBoostAmount;
            currentVelocity = Vector2.zero;
            transform.localEulerAngles = Vector3.zero;
            if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
            {
                // The controlled fish becomes the game's local player, which the event handler and
                // the sound distance check use.
                Manager.instance.gameManager.localPlayer = player;
                playerData.nickname = Manager.instance.uiManager.GetPlayerNickName();
                playerData.score = 0;
                UpdatePlayerValues(playerData.score);
                CreatePlayerNametag(playerData.level, playerData.nickname);
                CreatePlayerMapmarker();
                SetupControls();
                distanceToLastInput = 0;
                playerGroup.gameObject.SetActive(true);
                playerBody.gameObject.SetActive(true);
                playerCollider.isTrigger = false;
                playerData.state = 1;
            }
            else
            {
                UpdatePlayerValues(playerData.score);
                // The remote nametag and map dot are created hidden; InitRemotePlayerObject shows
                // them.
                CreatePlayerNametag(playerData.level, playerData.nickname, false);
                CreatePlayerMapmarker(false);
                playerCollider.isTrigger = true;
                playerGroup.gameObject.SetActive(false);
                playerBody.gameObject.SetActive(false);
            }
            if (playerPhotonView.isMine)
            {
                Manager.instance.gameManager.gameState = GameState.Playing;
            }
        }
    }

    /// <summary>
    /// Uses the same size rule as UpdatePlayerValues, 1 + progression * level, but without the
    /// maxScale cap, so fights compare uncapped sizes for any score, including another fish's. For
    /// example, a progression of 0.5 at level 4 gives 3.
    /// </summary>
    private float GetPlayerScale(int _score)
    {
        byte level = Manager.instance.gameManager.GetLevelForScore(_score).level;
        float progression = Manager.instance.gameManager.GetLevelProgression(_score);
        return 1 + progression * level;
    }

    /// <summary>
    /// Uses the same speed rule as UpdatePlayerValues for any score and level: 6 minus progression
    /// * level * 0.45, floored at minSpeed. With progression 0.5 at level 4 that gives 6 - 0.9 =
    /// 5.1, and any result below 2.5 becomes 2.5.
    /// </summary>
    public float GetNormalSpeedForScore(int _score, int _level)
    {
        float initSpeed = 6.0f;
        float speed = initSpeed - Manager.instance.gameManager.GetLevelProgression(_score) * _level * 0.45f;
        if (speed < minSpeed)
        {
            speed = minSpeed;
        }
        return speed;
    }

    /// <summary>
    /// Derives level, speeds, scale and effect sizes from a score, and stores the score, level and
    /// scale in playerData. Boost speed is 1.75 times normal speed, so 5.1 becomes 8.925.
    /// </summary>
    private void UpdatePlayerValues(int _score)
    {
        playerData.score = _score;
        playerData.level = Manager.instance.gameManager.GetLevelForScore(_score).level;
        levelProgression = Manager.instance.gameManager.GetLevelProgression(_score);
        float initSpeed = 6.0f;
        normalSpeed = initSpeed - levelProgression * playerData.level * 0.45f;
        if (normalSpeed < minSpeed)
        {
            normalSpeed = minSpeed;
        }
        boostSpeed = normalSpeed * 1.75f;
        // The scale grows with both progression and level; for example, progression 0.5 at level 4
        // gives 3, and anything above maxScale is cut to 10.
        float scale = 1 + levelProgression * playerData.level;
        if (scale > maxScale)
        {
            scale = maxScale;
        }
        playerData.scale = scale;
        // The controlled fish tweens to its new size over timeScaleAnimation, cancelling any
        // running tween first so two tweens never compete. Update calls this every frame for
        // remote fish, so they are set directly.
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            if (LeanTween.isTweening(gameObject))
            {
                LeanTween.cancel(gameObject);
            }
            LeanTween.scale(transform.gameObject, new Vector3(scale, scale, 1.0f), timeScaleAnimation);
        }
        else
        {
            transform.localScale = new Vector2(scale, scale);
        }

        // The effect sizes follow the scale, but they only take effect the next time that effect
        // starts.
        FXInvincibleSize = initFXInvincibleSize * scale;
        FXBoostSize = initFXBoostSize * scale;
    }

    /// <summary>
    /// Control method 1 is touch: the on-screen joystick is turned off and a full-screen double tap
    /// fires the held powerup. Any other value turns the virtual joystick on. Both paths first
    /// clear every TouchKit recognizer, so calling this again never adds a second double-tap
    /// handler.
    /// </summary>
    private void SetupControls()
    {
        if (Manager.instance.dataManager.settingsControlMethod == 1) // touch setup
        {
            Manager.instance.inputsManager.SetVirtualTouchControls(false);

            TouchKit.removeAllGestureRecognizers();
            tapRecognizer = new TKTapRecognizer();
            tapRecognizer.boundaryFrame = new TKRect(0f, 0f, Screen.width, Screen.height);
            tapRecognizer.numberOfTapsRequired = 2;
            tapRecognizer.gestureRecognizedEvent += r =>
            {
                DoubleTapToPowerup();
            };
            TouchKit.addGestureRecognizer(tapRecognizer);
        }
        else // virutal joystick setup
        {
            TouchKit.removeAllGestureRecognizers();
            Manager.instance.inputsManager.SetVirtualTouchControls(true);
        }
    }

    /// <summary>
    /// Called for each contact of this fish's body and dispatched by the other object's layer. Only
    /// the controlled branch changes score, sends fight messages or picks up powerups; the remote
    /// branch only mirrors the visuals.
    /// </summary>
    public void OnPlayerHitObject(GameObject _object, Collision2D _collision)
    {
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            int layer = _object.layer;
            if (layer == layerPlayer)
            {
                // While this fish has Wave or Aquarium it ignores other fish completely.
                if (playerData.powerup != (byte)Powerup.Wave && playerData.powerup != (byte)Powerup.Aquarium)
                {
                    if (playerData.state == 1 || playerData.state == 3)
                    {
                        PlayerBodyScript hit = _object.transform.GetComponent<PlayerBodyScript>();
                        if (hit != null && hit.GetPlayerPhotonView() != null)
                        {
                            // Both fish must be alive, in state 1 or state 3.
                            if (hit.GetPlayerDataScript().state == 1 || hit.GetPlayerDataScript().state == 3)
                            {
                                int score = hit.GetPlayerScore();
                                Powerup powerup = (Powerup)hit.GetPlayerDataScript().powerup;
                                EnemyCollision result = GetEnemyCollisionResult(score, powerup);
                                if (result == EnemyCollision.Win)
                                {
                                    // A Win only notifies the other fish; its client re-checks in
                                    // event 0 and reports the death. Its collider is disabled here
                                    // so the contact does not repeat in the meantime.
                                    SendPlayerHit(hit.GetPlayerPhotonView().owner.ID);
                                    hit.DisableCollider();
                                    if (hit.GetPlayerDataScript().powerup != (byte)Powerup.Wave && hit.GetPlayerDataScript().powerup != (byte)Powerup.Aquarium)
                                    {
                                        playerFishScript.AnimateEating();
                                    }
                                }
                                else if (result == EnemyCollision.Lose)
                                {
                                    // A Laser enemy that eats by body contact is reported as None,
                                    // so the death plays the eaten effect rather than the laser
                                    // one.
                                    if (powerup == Powerup.Laser)
                                    {
                                        powerup = Powerup.None;
                                    }
                                    // This fish reports its own death and names the other fish as
                                    // killer.
                                    SendPlayerDeath(hit.GetPlayerPhotonView().owner.ID, hit.GetPlayerPhotonView().owner, powerup);
                                }
                                else
                                {
                                    // eating player or stopped by aquarium shield
                                    if (hit.GetPlayerDataScript().powerup != (byte)Powerup.Wave && hit.GetPlayerDataScript().powerup != (byte)Powerup.Aquarium)
                                    {
                                        playerFishScript.AnimateEating();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (layer == layerPowerups)
            {
                if (playerData.powerup != (byte)Powerup.Wave && playerData.powerup != (byte)Powerup.Aquarium)
                {
                    // The pickup is removed on all clients through an RPC that is flushed at once,
                    // and hidden here immediately.
                    _object.transform.GetComponent<PhotonView>().RPC("Remove", PhotonTargets.All);
                    PhotonNetwork.SendOutgoingCommands();
                    _object.SetActive(false);
                    if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
                    {
                        Manager.instance.audioManager.PlaySoundFx(SoundFX.PowerupPickup);
                    }
                    playerFishScript.AnimateEating();
                    // A new powerup is chosen only when none is active. A pickup taken during a
                    // powerup is simply consumed.
                    if (playerData.powerup == (byte)Powerup.None)
                    {
                        Manager.instance.uiManager.SelectRandomPowerup();
                    }
                }
            }
            else if (layer == layerEatables)
            {
                if (playerData.powerup != (byte)Powerup.Wave && playerData.powerup != (byte)Powerup.Aquarium)
                {
                    EatableScript hit = _object.transform.GetComponent<EatableScript>();
                    if (hit != null)
                    {
                        // Food growth is size times the current level; for example, size 2 at
                        // level 3 adds 6 points.
                        Grow(Growth.Eatable, hit.GetSize());
                        hit.Deactivate();
                        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
                        {
                            Manager.instance.audioManager.PlaySoundFxSwimmerEaten();
                        }
                        playerFishScript.AnimateEating();
                    }
                }
            }
            else if (layer == layerPowerupEnvironment)
            {
                CircleCollider2D circleColliderObject = _object.GetComponent<CircleCollider2D>();
                // Skips this fish's own body collider and its aquarium shield collider.
                if (circleColliderObject != null && circleColliderObject != playerCollider && circleColliderObject != playerFXAquariumCollider)
                {
                    // The circle's centre and scale are taken from the collider's grandparent
                    // transform.
                    Transform groupTransform = circleColliderObject.transform.parent.parent;

                    Vector2 dir = transform.position - groupTransform.transform.position;
                    dir.Normalize();
                    // Places the fish just outside the circle, along the line from its centre:
                    // centre + dir * (circle radius * circle scale + own radius * own scale). A
                    // radius-1 circle at scale 3 and a fish of radius 0.5 at scale 2 leave the
                    // fish 4 units from the centre. A fish exactly on the centre normalises dir to
                    // zero and stays there.
                    transform.position = new Vector2(groupTransform.transform.position.x, groupTransform.transform.position.y) + (dir * (circleColliderObject.radius * groupTransform.localScale.x + playerCollider.radius * transform.localScale.x));
                }
            }
            else if (layer == layerEnvironment)
            {
                CircleCollider2D circleColliderObject = _object.GetComponent<CircleCollider2D>();
                if (circleColliderObject != null)
                {
                    Vector2 dir = transform.position - _object.transform.position;
                    dir.Normalize();
                    // The same push-out against environment circles, with the collider's own scale
                    // and an extra 0.175 gap, so the same numbers give 4.175 units.
                    transform.position = new Vector2(_object.transform.position.x, _object.transform.position.y) + (dir * (circleColliderObject.radius * circleColliderObject.transform.localScale.x + playerCollider.radius * transform.localScale.x + 0.175f));
                }
            }
        }
        else
        {
            // This branch keeps no score and sends nothing. It hides food and pickups and plays
            // the mouth animation, so the copy matches what its owner reports.
            int layer = _object.layer;
            if (layer == layerPlayer)
            {
                PlayerBodyScript hit = _object.transform.GetComponent<PlayerBodyScript>();
                // The mouth plays only when neither fish is in Wave or Aquarium.
                if (playerData.powerup != (byte)Powerup.Wave && playerData.powerup != (byte)Powerup.Aquarium && hit.GetPlayerDataScript().powerup != (byte)Powerup.Wave && hit.GetPlayerDataScript().powerup != (byte)Powerup.Aquarium)
                {
                    playerFishScript.AnimateEating();
                }
            }
            else if (layer == layerEatables)
            {
                if (playerData.powerup != (byte)Powerup.Wave && playerData.powerup != (byte)Powerup.Aquarium)
                {
                    EatableScript hit = _object.transform.GetComponent<EatableScript>();
                    if (hit != null)
                    {
                        hit.Deactivate();
                    }
                    playerFishScript.AnimateEating();
                }
            }
            else if (layer == layerPowerups)
            {
                if (playerData.powerup != (byte)Powerup.Wave && playerData.powerup != (byte)Powerup.Aquarium)
                {
                    _object.SetActive(false);
                    playerFishScript.AnimateEating();
                }
            }
            else if (layer == layerPowerupEnvironment)
            {
                CircleCollider2D circleColliderObject = _object.GetComponent<CircleCollider2D>();
                if (circleColliderObject != null && circleColliderObject != playerCollider && circleColliderObject != playerFXAquariumCollider)
                {
                    Transform groupTransform = circleColliderObject.transform.parent.parent;

                    Vector2 dir = transform.position - groupTransform.transform.position;
                    dir.Normalize();
                    transform.position = new Vector2(groupTransform.transform.position.x, groupTransform.transform.position.y) + (dir * (circleColliderObject.radius * groupTransform.localScale.x + playerCollider.radius * transform.localScale.x));
                }
            }
            else if (layer == layerEnvironment)
            {
                CircleCollider2D circleColliderObject = _object.GetComponent<CircleCollider2D>();
                if (circleColliderObject != null)
                {
                    Vector2 dir = transform.position - _object.transform.position;
                    dir.Normalize();
                    transform.position = new Vector2(_object.transform.position.x, _object.transform.position.y) + (dir * (circleColliderObject.radius * circleColliderObject.transform.localScale.x + playerCollider.radius * transform.localScale.x + 0.175f));
                }
            }
        }
    }

    /// <summary>
    /// Handles contacts of the laser beam. Only the controlled fish may kill or grow through it;
    /// remote copies just hide the food the beam touched.
    /// </summary>
    public void OnLaserHitObject(GameObject _object, Collision2D _collision)
    {
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            int layer = _object.layer;
            if (layer == layerPlayer)
            {
                PlayerBodyScript hit = _object.transform.GetComponent<PlayerBodyScript>();
                if (hit != null && hit.GetPlayerPhotonView() != null)
                {
                    if (hit.GetPlayerDataScript().state == 1 || hit.GetPlayerDataScript().state == 3)
                    {
                        // The shooter must also be alive, in state 1 or state 3.
                        if (playerData.state == 1 || playerData.state == 3)
                        {
                            Powerup powerup = (Powerup)hit.GetPlayerDataScript().powerup;
                            EnemyCollision result = GetLaserCollisionResult(powerup);
                            if (result == EnemyCollision.Win)
                            {
                                // The target's client checks only its own shields in event 4
                                // before it dies.
                                SendPlayerHitByLaser(hit.GetPlayerPhotonView().owner.ID);
                                hit.DisableCollider();
                            }
                        }
                    }
                }
            }
            else
            if (layer == layerEatables)
            {
                EatableScript hit = _object.transform.GetComponent<EatableScript>();
                if (hit != null)
                {
                    if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
                    {
                        Manager.instance.audioManager.PlaySoundFxSwimmerEaten();
                    }
                    // Food eaten by the laser counts the same as food eaten by mouth: size times
                    // level.
                    Grow(Growth.Eatable, hit.GetSize());
                    hit.Deactivate();
                }
            }
        }
        else
        {
            // Remote copies take no part in laser fights; their owners decide them.
            int layer = _object.layer;
            if (layer == layerPlayer)
            {

            }
            else if (layer == layerEatables)
            {
                EatableScript hit = _object.transform.GetComponent<EatableScript>();
                if (hit != null)
                {
                    hit.Deactivate();
                }
            }
        }
    }

    /// <summary>
    /// Sends event 0 reliably, only to the target, and flushes it at once. "p" is left out for None
    /// and Laser, so the target reads 0 for those.
    /// </summary>
    private void SendPlayerHit(int _targetPlayerID)
    {
        if (playerPhotonView.isMine)
        {
            RaiseEventOptions options = new RaiseEventOptions();
            options.TargetActors = new int[] { _targetPlayerID };

            BSONObject objectBuffer = new BSONObject();
            objectBuffer["a"] = PhotonNetwork.player.ID;
            objectBuffer["b"] = _targetPlayerID;
            objectBuffer["s"] = playerData.score;
            objectBuffer["px"] = (double)transform.position.x;
            objectBuffer["py"] = (double)transform.position.y;
            if (playerData.powerup != (byte)Powerup.None && playerData.powerup != (byte)Powerup.Laser)
            {
                objectBuffer["p"] = (int)playerData.powerup;
            }
            objectBuffer["ti"] = PhotonNetwork.ServerTimestamp;
            byte[] bufferToSend = SimpleBSON.Dump(objectBuffer);
            PhotonNetwork.RaiseEvent(0, bufferToSend, true, options);
            PhotonNetwork.SendOutgoingCommands();
        }
    }

    /// <summary>
    /// Sends event 4 reliably to the target only, carrying just the ids and the shooter's position,
    /// then flushes it at once.
    /// </summary>
    private void SendPlayerHitByLaser(int _targetPlayerID)
    {
        if (playerPhotonView.isMine)
        {
            RaiseEventOptions options = new RaiseEventOptions();
            options.TargetActors = new int[] { _targetPlayerID };

            BSONObject objectBuffer = new BSONObject();
            objectBuffer["a"] = PhotonNetwork.player.ID;
            objectBuffer["b"] = _targetPlayerID;
            objectBuffer["px"] = (double)transform.position.x;
            objectBuffer["py"] = (double)transform.position.y;
            objectBuffer["ti"] = PhotonNetwork.ServerTimestamp;
            byte[] bufferToSend = SimpleBSON.Dump(objectBuffer);
            PhotonNetwork.RaiseEvent(4, bufferToSend, true, options);
            PhotonNetwork.SendOutgoingCommands();
        }
    }

    /// <summary>
    /// Broadcasts event 1 to interest group 0, with this fish as "a" and the killer as "b", then
    /// dies locally with the killer's powerup. Nothing is sent unless this is the PhotonView owner.
    /// </summary>
    private void SendPlayerDeath(int _targetPlayerID, PhotonPlayer _killer, Powerup _killerPowerup)
    {
        if (playerPhotonView.isMine)
        {
            RaiseEventOptions options = new RaiseEventOptions();
            options.InterestGroup = 0;

            BSONObject objectBuffer = new BSONObject();
            objectBuffer["a"] = PhotonNetwork.player.ID;
            objectBuffer["b"] = _targetPlayerID;
            objectBuffer["s"] = playerData.score;
            if (_killerPowerup != Powerup.None)
            {
                objectBuffer["p"] = (int)_killerPowerup;
            }
            objectBuffer["st"] = 4;
            byte[] bufferToSend = SimpleBSON.Dump(objectBuffer);
            PhotonNetwork.RaiseEvent(1, bufferToSend, true, options);
            PhotonNetwork.SendOutgoingCommands();
            
            Die(_killerPowerup);
        }
    }

    /// <summary>
    /// Starts a death that lasts 3 s in total. It disables the collider, hides the nametag and map
    /// dot, clears the powerup effects and timer, and plays the effect that matches the killing
    /// powerup.
    /// </summary>
    public void Die(Powerup _powerUpThatKilled)
    {
        // State 2 keeps a second message about the same death from starting it again.
        if (playerData.state != 2)
        {
            playerData.state = 2;
            playerCollider.enabled = false;
            if (playerPhotonView.isMine)
            {
                Manager.instance.audioManager.StopSoundFx(SoundFX.Boost);
                // Only the owner stops the boost sound, moves the game to Ending and raises
                // OnPlayerDying.
                Manager.instance.gameManager.gameState = GameState.Ending;
                if (OnPlayerDying != null)
                {
                    OnPlayerDying(playerData.score);
                }
            }
            player.mapmarker.gameObject.SetActive(false);
            player.nametag.gameObject.SetActive(false);
            DeactivatePowerupEffects();
            // Cancels the powerup timer, so it cannot fire DeactivatePowerup during the death.
            StopCoroutine("WaitAndDisablePowerup");
            ActivateDeathEffect(_powerUpThatKilled);
            StartCoroutine(WaitBeforeCompleteDeath(_powerUpThatKilled));
        }
    }

    /// <summary>
    /// After 0.7 s the owner takes the share screenshot while the death effect is showing; after
    /// 2.3 s more, DieFinally runs.
    /// </summary>
    private System.Collections.IEnumerator WaitBeforeCompleteDeath(Powerup _powerUpThatKilled)
    {
        yield return new WaitForSeconds(0.7f);
        if (playerPhotonView.isMine)
        {
            Manager.instance.uiManager.TakeShareScreenshot();
        }
        yield return new WaitForSeconds(2.3f);
        DieFinally(_powerUpThatKilled);
    }

    /// <summary>
    /// Ends the death in state 4 and hides the group; Update hides remote copies in state 4 through
    /// DisableRemotePlayerObject. The owner logs gameManager.playerScore and the killing powerup,
    /// then raises OnPlayerDied with playerData.score.
    /// </summary>
    private void DieFinally(Powerup _powerUpThatKilled)
    {
        playerData.state = 4;
        DeactivateDeathEffects();
        playerGroup.gameObject.SetActive(false);

        if (playerPhotonView.isMine)
        {
            Dictionary<string, string> customAnalyticsData = new Dictionary<string, string>();
            customAnalyticsData["Score"] = Manager.instance.gameManager.playerScore.ToString();
            customAnalyticsData["Powerup"] = _powerUpThatKilled.ToString();
            Manager.instance.analyticsManager.LogEvent("PlayerDied", customAnalyticsData);

            if (OnPlayerDied != null)
            {
                OnPlayerDied(playerData.score, _powerUpThatKilled);
            }
        }
    }

    /// <summary>
    /// The outcome is judged from this fish's side. Size decides only when both fish have None,
    /// Boost or Laser; otherwise Invincible, Wave and Aquarium decide.
    /// </summary>
    private EnemyCollision GetEnemyCollisionResult(int _enemyScore, Powerup _enemyPowerup)
    {
        EnemyCollision result = EnemyCollision.Tie;
        Powerup powerup = (Powerup)playerData.powerup;

        if ((powerup == Powerup.None || powerup == Powerup.Boost || powerup == Powerup.Laser) && (_enemyPowerup == Powerup.None || _enemyPowerup == Powerup.Boost || _enemyPowerup == Powerup.Laser))
        {
            // A tie unless one fish is at least a quarter bigger than the other
            float scale = GetPlayerScale(playerData.score);
            float enemyScale = GetPlayerScale(_enemyScore);
            // The threshold is 25% of the smaller fish: a scale of 2.5 against 2.0 wins, because
            // 2.0 + 0.5 = 2.5, while 2.4 against 2.0 is a tie.
            if (scale >= enemyScale + enemyScale * 0.25f)
            {
                result = EnemyCollision.Win;
            }
            else if (enemyScale >= scale + scale * 0.25f)
            {
                result = EnemyCollision.Lose;
            }
            else
            {
                result = EnemyCollision.Tie;
            }
        }
        else if (powerup == Powerup.Invincible && _enemyPowerup != Powerup.Invincible && _enemyPowerup != Powerup.Wave && _enemyPowerup != Powerup.Aquarium)
        {
            // Invincible beats any fish that is not Invincible, Wave or Aquarium.
            result = EnemyCollision.Win;
        }
        else if (_enemyPowerup == Powerup.Invincible && powerup != Powerup.Invincible && powerup != Powerup.Wave && powerup != Powerup.Aquarium)
        {
            // The mirror case: an Invincible enemy beats this fish unless it has one of those
            // powerups.
            result = EnemyCollision.Lose;
        }
        else
        {
            // When both fish are Invincible, or either is in Wave or Aquarium, nobody dies.
            result = EnemyCollision.Tie;
        }
        return result;
    }

    /// <summary>
    /// Never returns Tie. A target shielded by Invincible, Wave or Aquarium gives Lose, on which
    /// the caller does nothing; any other target gives Win.
    /// </summary>
    private EnemyCollision GetLaserCollisionResult(Powerup _enemyPowerup)
    {
        EnemyCollision result = EnemyCollision.Tie;
        if (_enemyPowerup == Powerup.Invincible || _enemyPowerup == Powerup.Wave || _enemyPowerup == Powerup.Aquarium) // laser non lethal
        {
            result = EnemyCollision.Lose;
        }
        else
        {
            result = EnemyCollision.Win;
        }
        return result;
    }

    /// <summary>
    /// The controlled fish moves only during Playing. A remote fish follows received state in every
    /// game state except 6, 4 and 2.
    /// </summary>
    private void Update()
    {
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            if (Manager.instance.gameManager.gameState == GameState.Playing)
            {

                if (Manager.instance.dataManager.settingsControlMethod == 1) // touch controll
                {
                    if (Input.touchCount > 0)
                    {
                        Vector3 touchPosition = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                        touchPosition = new Vector3(touchPosition.x, touchPosition.y, 0.0f);
                        distanceToLastInput = Vector2.Distance(touchPosition, transform.position);
                        // Within 1 unit of the finger the fish eases to a stop over about 0.25 s
                        // instead of circling the touch point.
                        if (distanceToLastInput <= 1.0f)
                        {
                            playerDir = Vector2.SmoothDamp(playerData.dir, Vector2.zero, ref currentVelocity, 0.25f);
                        }
                        else
                        {
                            // playerDir points from the touch to the fish, so moving by -playerDir
                            // heads toward the touch.
                            playerDir = transform.position - touchPosition;
                            playerDir.Normalize();
                            playerGroup.rotation = Quaternion.LookRotation(Vector3.forward, -(touchPosition - transform.position));
                            playerData.rot = playerGroup.localEulerAngles.z;
                        }
                    }
                    else
                    {
                        // With no finger down, the fish keeps easing only if the last touch was
                        // close; otherwise it keeps its last direction.
                        if (distanceToLastInput <= 1.0f)
                        {
                            playerDir = Vector2.SmoothDamp(playerData.dir, Vector2.zero, ref currentVelocity, 0.25f);
                        }
                    }
                }
                else
                {
                    // Stored for HandleBoosting, which reads the device's action buttons.
                    playerInputDevice = InControl.InputManager.ActiveDevice;
                    if (playerInputDevice.LeftStick.IsPressed)
                    {
                        // Negated so that moving by -playerDir follows the stick.
                        playerDir = -playerInputDevice.LeftStick.Value;
                        playerGroup.rotation = Quaternion.LookRotation(Vector3.forward, playerDir);
                    }
                    else
                    {
                        playerDir = Vector2.SmoothDamp(playerData.dir, Vector2.zero, ref currentVelocity, 0.25f);
                    }
                    playerData.rot = playerGroup.localEulerAngles.z;
                }

                // Runs before the move, so this frame uses the speed it selects.
                HandleBoosting();

                // The heading lives on playerGroup while the root keeps zero rotation, so
                // Translate in the root's space is not turned by the heading.
                transform.Translate(-playerDir * speed * Time.deltaTime);
                playerData.dir = playerDir;

                // Check border.
                transform.position = new Vector3(
                    Mathf.Clamp(transform.position.x, borderBottomLeft.x, borderTopRight.x),
                    Mathf.Clamp(transform.position.y, borderBottomLeft.y, borderTopRight.y),
                    0.0f
                );

                SetNetworkCullingGroups();
            }
        }
        else
        {
            // Remote player update logic

            if (playerData.state != 6 && playerData.state != 4 && playerData.state != 2)
            {
                // Size and speed follow the owner's latest score every frame.
                UpdatePlayerValues(playerData.score);

                if (playerData.state == 1 || playerData.state == 3)
                {
                    if (!playerGroup.gameObject.activeSelf || !playerBody.gameObject.activeSelf)
                    {
                        // The fish becomes visible in the first frame its owner reports it alive.
                        InitRemotePlayerObject();
                    }
                }

                // Speed mirrors the owner's rules, with state 3 standing for held boost.
                if (playerData.powerup == (byte)Powerup.Boost || playerData.powerup == (byte)Powerup.Invincible || playerData.state == 3)
                {
                    speed = boostSpeed;
                }
                else if (playerData.powerup == (byte)Powerup.Aquarium)
                {
                    speed = normalSpeed * 0.5f;
                }
                else
                {
                    speed = normalSpeed;
                }

                // In state 5 (respawning) the fish sits at the reported position without
                // interpolation.
                if (playerData.state != 5)
                {
                    playerGroup.rotation = playerData.playerLatestState.rotQuaternion;

                    // When the fish is more than 4 units behind, it restarts from the latest
                    // reported position; otherwise it keeps going from where it is. Either way it
                    // steps toward the estimated position by at most speed * deltaTime.
                    if (Vector2.Distance(transform.position, playerData.playerLatestState.pos) > 4.0f)
                    {
                        transform.position = Vector2.MoveTowards(playerData.playerLatestState.pos, playerData.playerLatestState.posEstimated, speed * Time.deltaTime);
                    }
                    else
                    {
                        transform.position = Vector2.MoveTowards(transform.position, playerData.playerLatestState.posEstimated, speed * Time.deltaTime);
                    }

                    // Check border.
                    transform.position = new Vector3(
                        Mathf.Clamp(transform.position.x, borderBottomLeft.x, borderTopRight.x),
                        Mathf.Clamp(transform.position.y, borderBottomLeft.y, borderTopRight.y),
                        0.0f
                    );
                }
                else
                {
                    transform.position = playerData.pos;
                }
            }

            if (playerData.state == 4)
            {
                // The active check means the hiding runs once per death rather than every frame.
                if (playerGroup.gameObject.activeSelf || playerBody.gameObject.activeSelf)
                {
                    DisableRemotePlayerObject();
                }
            }
        }
    }

    /// <summary>
    /// Bound to the double-tap recognizer in touch mode. It fires the held powerup only when one is
    /// held and none is active.
    /// </summary>
    private void DoubleTapToPowerup()
    {
        byte powerup = Manager.instance.gameManager.GetPlayerPowerup();
        if (powerup > 0 && playerData.powerup == (byte)Powerup.None)
        {
            ActivatePowerup(powerup);
            if (OnPlayerPowerupActivated != null)
            {
                OnPlayerPowerupActivated();
            }
        }
    }

    /// <summary>
    /// Chooses the speed for this frame and keeps the boost meter and the boost sound in step. It
    /// runs only for the controlled fish.
    /// </summary>
    private void HandleBoosting()
    {
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            // Boost and Invincible force boost speed without draining the meter.
            if (playerData.powerup == (byte)Powerup.Boost || playerData.powerup == (byte)Powerup.Invincible)
            {
                speed = boostSpeed;
            }
            else if (playerData.powerup == (byte)Powerup.Aquarium)
            {
                speed = normalSpeed * 0.5f;
                Quaternion rotation = new Quaternion();
                // The aquarium effect gets the negated heading, so it stays unrotated while the
                // group turns.
                rotation.eulerAngles = new Vector3(0, 0, -playerData.rot);
                playerFXAquarium.transform.localRotation = rotation;
            }
            else
            {
                bool pressedBoost = false;
                bool pressedPowerup = false;
                if (Manager.instance.dataManager.settingsControlMethod == 1) // touch controll
                {
                    // In touch mode, two or more fingers mean boost.
                    pressedBoost = Input.touchCount >= 2;
                }
                else
                {
                    pressedBoost = playerInputDevice.Action2.IsPressed;
                    pressedPowerup = playerInputDevice.Action1.IsPressed;
                    playerInputDevice.Action1.ClearInputState();
                    playerInputDevice.Action2.ClearInputState();
                }
                // A powerup press takes priority: in that frame the fish neither boosts nor
                // refills, and state and speed stay as they were.
                if (pressedPowerup)
                {
                    byte powerup = Manager.instance.gameManager.GetPlayerPowerup();
                    if (powerup > 0 && playerData.powerup == (byte)Powerup.None)
                    {
                        ActivatePowerup(powerup);
                        if (OnPlayerPowerupActivated != null)
                        {
                            OnPlayerPowerupActivated();
                        }
                    }
                }
                else if (pressedBoost)
                {
                    // With an empty meter, holding boost gives normal speed and state 1, but no
                    // refill.
                    if (boost > 0)
                    {
                        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
                        {
                            if (!Manager.instance.audioManager.IsSoundFXPlaying(SoundFX.Boost))
                            {
                                Manager.instance.audioManager.PlaySoundFx(SoundFX.Boost);
                            }
                        }
                        playerData.state = 3;
                        speed = boostSpeed;
                        DecreaseBoost();
                    }
                    else
                    {
                        playerData.state = 1;
                        speed = normalSpeed;
                        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
                        {
                            if (Manager.instance.audioManager.IsSoundFXPlaying(SoundFX.Boost))
                            {
                                Manager.instance.audioManager.StopSoundFx(SoundFX.Boost);
                            }
                        }
                    }
                }
                // When idle, the fish returns to state 1 and normal speed, and the meter refills.
                if (!pressedPowerup && !pressedBoost)
                {
                    if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
                    {
                        if (Manager.instance.audioManager.IsSoundFXPlaying(SoundFX.Boost))
                        {
                            Manager.instance.audioManager.StopSoundFx(SoundFX.Boost);
                        }
                    }
                    playerData.state = 1;
                    speed = normalSpeed;
                    InreaseBoost();
                }
            }
        }
    }

    /// <summary>
    /// Only the controlled fish grows; remote fish take their score from playerData. Level and size
    /// are recomputed from the new total.
    /// </summary>
    private void Grow(Growth growthType, int _value = 1)
    {
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            int score = 0;
            if (growthType == Growth.Enemy)
            {
                // For example, a victim score of 37 gives ceil(7.4) = 8 points; scores of 2 or 0
                // give 1 point, through ceiling and the minimum.
                int percentage = Mathf.CeilToInt(_value * 0.2f);
                if (percentage < 1)
                {
                    percentage = 1;
                }
                score = playerData.score + percentage;
            }
            else if (growthType == Growth.Eatable)
            {
                score = playerData.score + (_value * playerData.level);
            }
            Level level = Manager.instance.gameManager.GetLevelForScore(score);
            // The level-up is announced before UpdatePlayerValues stores the new score, so
            // playerData.level still holds the old level while the event runs.
            if (level.level > playerData.level)
            {
                player.SetLevel(level.level);
                if (OnPlayerLevelUpped != null)
                {
                    OnPlayerLevelUpped(level.level);
                }
            }
            UpdatePlayerValues(score);

            // Raised with the new total score, not the points gained.
            if (OnPlayerScoreIncreased != null)
            {
                OnPlayerScoreIncreased(score);
            }
        }
    }

    /// <summary>
    /// Called once per frame while boost is held; the meter never goes below 0.
    /// </summary>
    private void DecreaseBoost()
    {
        boost -= (boostDecreaseRatio * Time.deltaTime * 30.0f);
        if (boost < 0)
        {
            boost = 0;
        }
    }

    /// <summary>
    /// Called once per frame while idle; the meter never goes above maxBoost.
    /// </summary>
    private void InreaseBoost()
    {
        boost += (boostRestoreRatio * Time.deltaTime * 30.0f);
        if (boost > maxBoost)
        {
            boost = maxBoost;
        }
    }

    private void SetBoostToMax()
    {
        boost = maxBoost;
    }

    /// <summary>
    /// Only the controlled fish writes the powerup and its server start time to playerData; on
    /// other instances only speed, visuals and the timer are set. _timeOffset is time already
    /// elapsed, which shortens the timer and offsets the laser effect.
    /// </summary>
    public void ActivatePowerup(byte _powerup, float _timeOffset = 0)
    {
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            playerData.powerup = _powerup;
            playerData.timePowerupActivated = PhotonNetwork.ServerTimestamp;
        }
        
        if (_powerup == (byte)Powerup.Laser)
        {
            if (_timeOffset > 0)
            {
                playerFXLaserScript.SetOffset(_timeOffset);
            }
            // Laser keeps normal speed and shows the crosshair.
            CreatePlayerCrosshair();
            speed = normalSpeed;
        }
        else if (_powerup == (byte)Powerup.Boost)
        {
            speed = boostSpeed;
            // The Boost powerup also refills the boost meter.
            SetBoostToMax();
        }
        else if (_powerup == (byte)Powerup.Invincible)
        {
            speed = boostSpeed;
        }
        else if (_powerup == (byte)Powerup.Aquarium)
        {
            speed = normalSpeed * 0.5f;
        }
        else
        {
            speed = normalSpeed;
        }

        ActivatePowerupEffect(_powerup);
        // Restarting the timer by name replaces any running one, so a new powerup gets its full
        // duration, or the offset one.
        StopCoroutine("WaitAndDisablePowerup");
        StartCoroutine("WaitAndDisablePowerup", _timeOffset);
    }

    /// <summary>
    /// For example, a duration of 10 with an offset of 3 runs DeactivatePowerup after 7 s.
    /// </summary>
    private System.Collections.IEnumerator WaitAndDisablePowerup(float _timeOffset)
    {
        float duration = Manager.instance.gameManager.GetPowerupDuration();
        if (_timeOffset > 0)
        {
            duration -= _timeOffset;
        }
        yield return new WaitForSeconds(duration);
        DeactivatePowerup();
    }

    /// <summary>
    /// The effects are cleared while playerData.powerup still holds the old value, which
    /// DeactivatePowerupEffects reads to stop the Wave or Aquarium sound; reversing the order would
    /// leave that sound playing.
    /// </summary>
    public void DeactivatePowerup()
    {
        DeactivatePowerupEffects();
        playerData.powerup = (byte)Powerup.None;
        speed = normalSpeed;
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            if (OnPlayerPowerupDeactivated != null)
            {
                OnPlayerPowerupDeactivated();
            }
        }
    }

    /// <summary>
    /// Invincible kills show electricity, Laser kills show smoke, and any other powerup shows the
    /// eaten effect with the body hidden. Each effect is sized by playerData.scale, and smoke and
    /// eaten are turned by -rot to cancel the group's heading.
    /// </summary>
    private void ActivateDeathEffect(Powerup _powerup)
    {
        if (_powerup == Powerup.Invincible)
        {
            PlaySound(SoundFX.DeathElectricity);
            playerFishScript.Burn();
            playerFXElectricity.transform.localScale = new Vector3(playerData.scale, playerData.scale, playerData.scale);
            playerFXElectricity.SetActive(true);
        }
        else if (_powerup == Powerup.Laser)
        {
            PlaySound(SoundFX.DeathLaser);
            playerFishScript.Burn();
            Quaternion rotation = new Quaternion();
            rotation.eulerAngles = new Vector3(0, 0, -playerData.rot);
            playerFXSmoke.transform.localRotation = rotation;
            playerFXSmoke.transform.localScale = new Vector3(playerData.scale, playerData.scale, playerData.scale);
            playerFXSmoke.SetActive(true);
        }
        else
        {
            PlaySoundDeathEaten();
            playerBody.gameObject.SetActive(false);
            Quaternion rotation = new Quaternion();
            rotation.eulerAngles = new Vector3(0, 0, -playerData.rot);
            playerFXEaten.transform.localRotation = rotation;
            playerFXEaten.transform.localScale = new Vector3(playerData.scale, playerData.scale, playerData.scale);
            playerFXEaten.SetActive(true);
        }
    }

    /// <summary>
    /// Turns off every death effect; DieFinally calls it before hiding the group.
    /// </summary>
    private void DeactivateDeathEffects()
    {
        playerFXEaten.SetActive(false);
        playerFXElectricity.SetActive(false);
        playerFXSmoke.SetActive(false);
    }

    /// <summary>
    /// Plays only the sound and visuals of a powerup; ActivatePowerup sets the speed and timer.
    /// Wave and Aquarium sounds go straight through the audio manager and only for the controlled
    /// fish, while the others go through PlaySound, which also plays for remote fish near the local
    /// player.
    /// </summary>
    public void ActivatePowerupEffect(byte _powerup)
    {
        if (_powerup == (byte)Powerup.Invincible)
        {
            PlaySound(SoundFX.PowerupActivatedInvincibility);
            playerFXInvincibleParticles.startSize = FXInvincibleSize;
            playerFXInvincible.SetActive(true);
        }
        else if (_powerup == (byte)Powerup.Boost)
        {
            PlaySound(SoundFX.PowerupActivatedBoost);
            playerFXBoostParticles.startSize = FXBoostSize;
            playerFXBoost.SetActive(true);
        }
        else if (_powerup == (byte)Powerup.Wave)
        {
            if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
            {
                Manager.instance.audioManager.PlaySoundFx(SoundFX.PowerupActivatedWave);
            }
            playerFishScript.Dive();
        }
        else if (_powerup == (byte)Powerup.Laser)
        {
            PlaySound(SoundFX.PowerupActivatedLaser);
            playerFXLaserScript.Activate();
        }
        else if (_powerup == (byte)Powerup.Aquarium)
        {
            if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
            {
                Manager.instance.audioManager.PlaySoundFx(SoundFX.PowerupActivatedAquarium);
            }
            // The shield body becomes non-kinematic with its position frozen, so it takes part in
            // collisions without being moved by them.
            playerFXAquariumRigidbody.constraints = RigidbodyConstraints2D.FreezePosition;
            playerFXAquariumRigidbody.isKinematic = false;
            playerFXAquarium.SetActive(true);
        }
    }

    /// <summary>
    /// Turns off every powerup effect, whichever one is active. Start, Respawn, Die and
    /// DeactivatePowerup all call it, and it also stops this fish's pooled sounds.
    /// </summary>
    private void DeactivatePowerupEffects()
    {
        StopPlayerSounds();
        if (playerPhotonView.isMine || Manager.instance.gameManager.IsLocalMode())
        {
            if (playerData.powerup == (byte)Powerup.Wave)
            {
                Manager.instance.audioManager.StopSoundFx(SoundFX.PowerupActivatedWave);
            }
            else if (playerData.powerup == (byte)Powerup.Aquarium)
            {
                Manager.instance.audioManager.StopSoundFx(SoundFX.PowerupActivatedAquarium);
            }
        }
        playerFXInvincible.SetActive(false);
        playerFXBoost.SetActive(false);
        playerFXLaserScript.Deactivate();
        playerFishScript.Normalize();
        playerFXAquariumRigidbody.constraints = RigidbodyConstraints2D.None;
        playerFXAquariumRigidbody.isKinematic = true;
        playerFXAquarium.SetActive(false);
        player.RemoveCrosshair();
    }

    /// <summary>
    /// Keeps the Photon interest group and the culling groups in step with the grid cell under the
    /// controlled fish.
    /// </summary>
    private void SetNetworkCullingGroups()
    {
        GridPart partForPosition = Manager.instance.gameManager.GetGridPartForPosition(transform.position);
        if (partForPosition != null)
        {
            GridSection sectionForPosition = Manager.instance.gameManager.GetGridSectionForPosition(partForPosition, transform.position);
            // The groups are recomputed only when the grid part or section changes, not every
            // frame.
            if (playerData.playerGridPart == null || playerData.playerGridPart.id != partForPosition.id || playerData.playerGridSection != sectionForPosition)
            {
                // Player's grid has changed. Update culling groups if changed.
                playerData.playerGridPart = partForPosition;
                playerPhotonView.group = partForPosition.id;
                playerData.playerGridSection = sectionForPosition;

                int[] neighbours = Manager.instance.gameManager.GetClosestNetworkCullingGroupsForPosition(partForPosition, sectionForPosition);

                // The culling groups are pushed only when one of the four nearest groups differs
                // from the ones enabled.
                if (neighbours[0] != playerData.enabledGridGroups[0] ||
                    neighbours[1] != playerData.enabledGridGroups[1] ||
                    neighbours[2] != playerData.enabledGridGroups[2] ||
                    neighbours[3] != playerData.enabledGridGroups[3])
                {
                    playerData.SetCullingGroups(neighbours);
                }
            }
        }
    }

    /// <summary>
    /// Sends event 2 unreliably to a single interest group and flushes it at once; remote instances
    /// apply it in OnPhotonNetworkEvent.
    /// </summary>
    public void SendPlayerPositionToGroup(int group, byte[] _buffer)
    {
        RaiseEventOptions options = new RaiseEventOptions();
        options.InterestGroup = (byte)group;
        PhotonNetwork.RaiseEvent(2, _buffer, false, options);
        PhotonNetwork.SendOutgoingCommands();
    }

    public void PlaySoundDeathEaten()
    {
        // Random.Range with ints excludes its upper bound, so one of the five eaten sounds is
        // picked, each with equal chance.
        int randomInt = Random.Range(1, 6);
        switch (randomInt)
        {
            case 1:
                PlaySound(SoundFX.DeathEaten1);
                break;
            case 2:
                PlaySound(SoundFX.DeathEaten2);
                break;
            case 3:
                PlaySound(SoundFX.DeathEaten3);
                break;
            case 4:
                PlaySound(SoundFX.DeathEaten4);
                break;
            case 5:
                PlaySound(SoundFX.DeathEaten5);
                break;
        }
    }

    /// <summary>
    /// Plays nothing when sounds are off. For a remote fish, a sound plays only when
    /// IsOkToPlaySound allows it.
    /// </summary>
    public void PlaySound(SoundFX _sound)
    {
        if (Manager.instance.audioManager.GetSounds())
        {
            bool canPlay = true;
            if (!playerPhotonView.isMine && !Manager.instance.gameManager.IsLocalMode())
            {
                canPlay = IsOkToPlaySound();
            }
            if (canPlay)
            {
                GameObject soundObject = Manager.instance.poolManager.GetSound(_sound);
                if (soundObject != null)
                {
                    // Parenting the sound under Sounds makes it follow the fish and lets
                    // StopPlayerSounds find it, provided the pooled object carries the "Sound"
                    // tag.
                    soundObject.transform.parent = playerSounds;
                    soundObject.transform.localPosition = new Vector3(0, 0, 0);
                    soundObject.gameObject.SetActive(true);
                    AudioObject audioObject = soundObject.GetComponent<AudioObject>();
                    audioObject.Play();
                }
            }
        }
    }

    /// <summary>
    /// Remote fish are heard only within 45 units of the local fish, and not at all while no local
    /// player is set.
    /// </summary>
    private bool IsOkToPlaySound()
    {
        if (Manager.instance.gameManager.localPlayer != null)
        {
            if (Vector3.Distance(transform.position, Manager.instance.gameManager.localPlayer.playerTransform.position) <= 45.0f)
            {
                return true;
            }
        }
        return false;
    }

    public void DebugFunction()
    {
    }
}
