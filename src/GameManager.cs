/*
 * Runs one game session: Awake sets rendering quality and frame rate, fills the spawn-exclusion
 * circles and the score-to-level table, finds the scene objects and splits the world square into a
 * 7 by 7 culling grid. Static events from UIManager, PlayerScript and NetworkingManager then drive
 * the session: joining a room spawns the local player through Photon and fills the world,
 * level-ups animate the camera, and dying, leaving or losing a player tears state down. The
 * players list, localPlayer, playerPowerup and the camera size are shared by these handlers. Awake
 * must run before a room is joined, and SetPlayerInventoryFish must be called before CreatePlayer
 * reads the chosen fish.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameManager : MonoBehaviour
{
    /* --- Gameplay Variables --- */
    #region GameplayVariables

    /* --- Game data --- */
    #region GameData

    /* --- Main variables --- */
    #region MainVariables

    [Header("Main variables")]
    private string gameVersion = "1.0.1";

    /// <summary>
    /// Awake overwrites this with 2, so GetGamePlatform returns that value once Awake has run.
    /// </summary>
    private int gamePlatform = 4;
    /// <summary>
    /// The world is the square from -80 to 80 on both axes, 160 units a side. The culling grid,
    /// spawn positions and the world-border getters all use these two corners.
    /// </summary>
    private Vector2 borderBottomLeft = new Vector2(-80, -80);
    private Vector2 borderTopRight = new Vector2(80, 80);

    /// <summary>
    /// The orthographic size the camera returns to after spawning, respawning and level-ups.
    /// LateUpdate adds the player's growth on top of it.
    /// </summary>
    private float initCameraSize = 7;
    /// <summary>
    /// Kept in ascending minScore order with level n at index n-1. GetLevelForScore depends on the
    /// ordering and GetLevel on the indexing.
    /// </summary>
    public List<Level> levels;

    // Main variables
    [Header("Main variables")]
    public bool localMode = false;
    /// <summary>
    /// Only Playing makes LateUpdate move the camera. Death and leaving a room set it to Ended.
    /// </summary>
    public GameState gameState;

    #endregion MainVariables

    /* --- Main objects --- */
    #region MainObjects

    [Header("Main objects")]
    private Transform gameAreaSwimmers;
    private Transform gameAreaPowerups;
    private Transform mainCamera;
    private Camera mainCameraComponent;
    /// <summary>
    /// True while the level-up zoom tween runs, so LateUpdate does not fight the tween over
    /// orthographicSize.
    /// </summary>
    private bool cameraZooming;

    #endregion MainObjects

    /* --- Players --- */
    #region Players

    // Players
    [Header("Players")]
    public List<Player> players;

    // Local player
    [Header("Local player")]
    public Player localPlayer;
    /// <summary>
    /// Set by SetPlayerInventoryFish. CreatePlayer reads its id, so it must be set before a room is
    /// joined.
    /// </summary>
    private Fish playerInventoryFish;

    /// <summary>
    /// Holds a Powerup value as a byte. It is reset to None on dying, respawning, deactivation and
    /// leaving a room.
    /// </summary>
    private byte playerPowerup;

    /// <summary>
    /// Written by OnPlayerDying and zeroed by RespawnPlayer.
    /// </summary>
    public int playerScore;
    public bool newHighscore;

    #endregion Players

    /* --- Game --- */
    #region Game

    // Game
    [Header("Game")]
    private float powerUpDuration = 5f;

    #endregion Game

    #endregion GameData

    /* --- Environment --- */
    #region Environment

    // Environment
    [Header("Environment")]
    private int maxSwimmers = 600;
    /// <summary>
    /// Cap on the number of children under gameAreaPowerups. Both CheckPowerups and CreatePowerUp
    /// stop at it.
    /// </summary>
    private int maxPowerups = 20;

    /// <summary>
    /// Circles in which GetSpawnPosition refuses to place anything.
    /// </summary>
    private MapItem[] mapItems;

    #endregion Environment

    /* --- Network culling --- */
    #region NetworkCulling

    // Network culling grid
    [Header("Network culling grid")]
    public GridPart[,] networkCullingGrid;
    /// <summary>
    /// After CreateNetworkCullingGrid runs, index i holds id i + 1, so the array is 1 to 49 in row
    /// order.
    /// </summary>
    public int[] networkCullingGridPartIds;
    /// <summary>
    /// Cell size is 160 / 7, about 22.857 units, in both directions.
    /// </summary>
    private float networkCullingGridPartWidth;
    private float networkCullingGridPartHeight;
    private int networkCullingGridWidth = 7;
    private int networkCullingGridHeight = 7;

    #endregion NetworkCulling

    #endregion GameplayVariables

    #region Subscriptions
    /// <summary>
    /// Every subscription here has a matching removal in OnDisable. A static event keeps a
    /// reference to its handler's target, so a missed removal would keep calling into a disabled or
    /// destroyed manager.
    /// </summary>
    void OnEnable()
    {
        UIManager.OnGameStarted += OnGameStarted;
        UIManager.OnPowerupSelected += OnPowerupSelected;

        PlayerScript.OnPlayerDying += OnPlayerDying;
        PlayerScript.OnPlayerDied += OnPlayerDied;
        PlayerScript.OnPlayerPowerupDeactivated += OnPlayerPowerupDeactivated;
        PlayerScript.OnPlayerLevelUpped += OnPlayerLevelUpped;
        
        NetworkingManager.OnMultiplayerRoomJoined += OnMultiplayerRoomJoined;
        NetworkingManager.OnMultiplayerRoomLeft += OnMultiplayerRoomLeft;
        NetworkingManager.OnMultiplayerPlayerLeft += OnMultiplayerPlayerLeft;
    }

    void OnDisable()
    {
        UIManager.OnGameStarted -= OnGameStarted;
        UIManager.OnPowerupSelected -= OnPowerupSelected;

        PlayerScript.OnPlayerDying -= OnPlayerDying;
        PlayerScript.OnPlayerDied -= OnPlayerDied;
        PlayerScript.OnPlayerPowerupDeactivated -= OnPlayerPowerupDeactivated;
        PlayerScript.OnPlayerLevelUpped -= OnPlayerLevelUpped;
        
        NetworkingManager.OnMultiplayerRoomJoined -= OnMultiplayerRoomJoined;
        NetworkingManager.OnMultiplayerRoomLeft -= OnMultiplayerRoomLeft;
        NetworkingManager.OnMultiplayerPlayerLeft -= OnMultiplayerPlayerLeft;
    }

    /// <summary>
    /// Reads Build.VERSION.SDK_INT through JNI, and only works on an Android device. Awake calls it
    /// only there, because the platform check short-circuits first. The using block disposes the
    /// Java class handle.
    /// </summary>
    public int GetAndroidSDKVersion()
    {
        using (AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            return version.GetStatic<int>("SDK_INT");
        }
    }
    #endregion Subscriptions

    #region MonoBehaviour Methods
    void Awake()
    {
        // Turns off Unity's default logger for the whole application, not just for this class.
        Debug.logger.logEnabled = false;
        // Anti-aliasing need android 4.1 or higher; the SDK version is only read on Android.
        if (Application.platform != RuntimePlatform.Android || GetAndroidSDKVersion() >= 16)
        {
            QualitySettings.antiAliasing = 2;
        }
        else
        {
            QualitySettings.antiAliasing = 0;
        }
        gamePlatform = 2;
        Application.targetFrameRate = 30;
        // Keeps the screen awake while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Each entry is a circle centre and radius. GetSpawnPosition rejects any point within a
        // radius of a centre.
        mapItems = new MapItem[]
        {
            new MapItem(new Vector3(-13.4f, -59.2f, 0), 2.7f), // Ukraine
            new MapItem(new Vector3(54.7f, 19.6f, 0), 2.7f), // India
            new MapItem(new Vector3(38.7f, -70.48f, 0), 2.7f), // New Zealand
            new MapItem(new Vector3(-65.24f, 58.9f, 0), 2.7f), // Canada
            new MapItem(new Vector3(57.5f, 66.9f, 0), 2.55f), // Russia
            new MapItem(new Vector3(-11.6f, 80.5f, 0), 2.55f), // Norway
            new MapItem(new Vector3(-46.4f, -23.3f, 0), 2.55f), // Brazil
            new MapItem(new Vector3(29f, -13.8f, 0), 2.55f), // Congo
            new MapItem(new Vector3(-58.9f, -71.5f, 0), 2.05f), // Antarctica
            new MapItem(new Vector3(68.93f, -38.1f, 0), 2.05f), // Australia
            new MapItem(new Vector3(-37.2f, 24.6f, 0), 2.05f) // USA
        };

        // Each entry pairs a level with the minimum score for it. For example, score 30 is level
        // 2, because it reaches 25 but not 100.
        levels = new List<Level>
        {
            new Level(1, 0),
            new Level(2, 25),
            new Level(3, 100),
            new Level(4, 450),
            new Level(5, 1000),
            new Level(6, 2500),
            new Level(7, 7500),
            new Level(8, 26250),
            new Level(9, 40000),
            new Level(10, 112500),
            new Level(11, 250000),
            new Level(12, 440000),
            new Level(13, 780000),
            new Level(14, 1235000),
            new Level(15, 1925000),
            new Level(16, 2812500),
            new Level(17, 4000000),
            new Level(18, 5525000),
            new Level(19, 7200000),
            new Level(20, 9500000),
            new Level(21, 12000000),
            new Level(22, 15750000),
            new Level(23, 22000000),
            new Level(24, 42000000),
            new Level(25, 62500000)
        };

        // GameObject.Find needs these exact hierarchy paths. If an object is missing, reading
        // .transform throws a NullReferenceException.
        gameAreaSwimmers = GameObject.Find("Game Area/Swimmers").transform;
        gameAreaPowerups = GameObject.Find("Game Area/Powerups").transform;
        mainCamera = GameObject.Find("Main Camera").transform;
        mainCameraComponent = mainCamera.GetComponent<Camera>();
        mainCameraComponent.orthographicSize = initCameraSize;

        // LateUpdate and RespawnPlayer skip their work while this is null.
        localPlayer = null;
               
        // Runs last in Awake and only uses the border fields, which are set in their initializers.
        CreateNetworkCullingGrid();
    }

    public void SetPlayerInventoryFish(int _id)
    {
        playerInventoryFish = Manager.instance.inventoryManager.GetFishById(_id);
    }

    public Transform GetGameAreaPowerups()
    {
        return gameAreaPowerups;
    }

    /// <summary>
    /// Cells are built row by row from the bottom-left corner. With 22.857-unit cells, cell (0,0)
    /// spans (-80,-80) to (-57.14,-57.14) and is centred at (-68.57,-68.57). The centre vector gets
    /// z 9 while the corners stay at z 0, and no GameObject or renderer is created.
    /// </summary>
    private void CreateNetworkCullingGrid()
    {
        networkCullingGrid = new GridPart[networkCullingGridWidth, networkCullingGridHeight];

        networkCullingGridPartIds = new int[networkCullingGridWidth * networkCullingGridHeight];

        networkCullingGridPartWidth = (borderTopRight.x - borderBottomLeft.x) / networkCullingGridWidth;
        networkCullingGridPartHeight = (borderTopRight.y - borderBottomLeft.y) / networkCullingGridHeight;

        float partCenterX = networkCullingGridPartWidth / 2f;
        float partCenterY = networkCullingGridPartHeight / 2f;

        // Ids advance with x fastest, so id = y * 7 + x + 1. Cell (0,0) is 1, (6,0) is 7, (0,1) is
        // 8 and (6,6) is 49.
        int gridId = 1;
        for (int y = 0; y < networkCullingGridHeight; y++)
        {
            for (int x = 0; x < networkCullingGridWidth; x++)
            {
                GameObject gridComponent = null;
                MeshRenderer gridMeshRenderer = null;

                float positionX = borderBottomLeft.x + (x * networkCullingGridPartWidth + partCenterX);
                float positionY = borderBottomLeft.y + (y * networkCullingGridPartHeight + partCenterY);

                GridPart gridPart = new GridPart(gridId, x, y, networkCullingGridPartWidth, networkCullingGridPartHeight, new Vector3(positionX, positionY, 9), 
                    new Vector3(positionX - partCenterX, positionY - partCenterY, 0), new Vector3(positionX + partCenterX, positionY + partCenterY, 0),
                    gridComponent, gridMeshRenderer);

                networkCullingGrid[x, y] = gridPart;
                networkCullingGridPartIds[gridId - 1] = gridId;

                gridId++;
            }
        }
    }

    /// <summary>
    /// Returns the ids of a 2 by 2 block of cells: the given cell plus the three neighbours on the
    /// side of the quadrant the position falls in. The order is lower row left to right, then upper
    /// row. At the border the block is pushed inward instead of leaving the grid. For example, cell
    /// (3,3) with TopRight gives cells (3,3), (4,3), (3,4) and (4,4), which are ids 25, 26, 32 and
    /// 33. gridPart must not be null, or reading its y throws.
    /// </summary>
    public int[] GetClosestNetworkCullingGroupsForPosition(GridPart gridPart, GridSection gridSection)
    {
        int[] result = null;

        // On the bottom row the block always uses rows 0 and 1, whichever vertical half the
        // position is in. Only the column choice depends on the section.
        if (gridPart.y == 0)
        {
            if (gridPart.x == 0)
            {
                // Bottom-left corner: ids 1, 2, 8 and 9, whatever the section.
                result = new int[] { networkCullingGrid[0, 0].id, networkCullingGrid[1, 0].id, networkCullingGrid[0, 1].id, networkCullingGrid[1, 1].id };
            }
            else if (gridPart.x == networkCullingGridWidth - 1)
            {
                result = new int[] { networkCullingGrid[networkCullingGridWidth - 2, 0].id, networkCullingGrid[networkCullingGridWidth - 1, 0].id,
                networkCullingGrid[networkCullingGridWidth - 2, 1].id, networkCullingGrid[networkCullingGridWidth - 1, 1].id };
            }
            else
            {
                // A left-hand section takes the column to the left of the cell, and a right-hand
                // section takes the column to the right.
                if (gridSection == GridSection.TopLeft || gridSection == GridSection.BottomLeft)
                {
                    result = new int[] { networkCullingGrid[gridPart.x - 1, 0].id, networkCullingGrid[gridPart.x, 0].id, networkCullingGrid[gridPart.x - 1, 1].id, networkCullingGrid[gridPart.x, 1].id };
                }
                else
                {
                    result = new int[] { networkCullingGrid[gridPart.x, 0].id, networkCullingGrid[gridPart.x + 1, 0].id, networkCullingGrid[gridPart.x, 1].id, networkCullingGrid[gridPart.x + 1, 1].id };
                }
            }
        }
        else if (gridPart.y == networkCullingGridHeight - 1)
        {
            if (gridPart.x == 0)
            {
                result = new int[] { networkCullingGrid[0, networkCullingGridHeight - 2].id, networkCullingGrid[1, networkCullingGridHeight - 2].id, 
                networkCullingGrid[0, networkCullingGridHeight - 1].id, networkCullingGrid[1, networkCullingGridHeight - 1].id };
            }
            else if (gridPart.x == networkCullingGridWidth - 1)
            {
                result = new int[] { networkCullingGrid[networkCullingGridWidth - 2, networkCullingGridHeight - 2].id, networkCullingGrid[networkCullingGridWidth - 1, networkCullingGridHeight - 2].id,
                networkCullingGrid[networkCullingGridWidth - 2, networkCullingGridHeight - 1].id, networkCullingGrid[networkCullingGridWidth - 1, networkCullingGridHeight - 1].id };
            }
            else
            {
                if (gridSection == GridSection.TopLeft || gridSection == GridSection.BottomLeft)
                {
                    result = new int[] { networkCullingGrid[gridPart.x - 1, networkCullingGridHeight - 2].id, networkCullingGrid[gridPart.x, networkCullingGridHeight - 2].id, networkCullingGrid[gridPart.x - 1, networkCullingGridHeight - 1].id, networkCullingGrid[gridPart.x, networkCullingGridHeight - 1].id };
                }
                else
                {
                    result = new int[] { networkCullingGrid[gridPart.x, networkCullingGridHeight - 2].id, networkCullingGrid[gridPart.x + 1, networkCullingGridHeight - 2].id, 
                    networkCullingGrid[gridPart.x, networkCullingGridHeight - 1].id, networkCullingGrid[gridPart.x + 1, networkCullingGridHeight - 1].id };
                }
            }
        }
        else
        {
            // In the left and right columns the horizontal pair is fixed. The vertical half
            // chooses whether the row above or the row below joins the block.
            if (gridPart.x == 0)
            {
                if (gridSection == GridSection.TopLeft || gridSection == GridSection.TopRight)
                {
                    result = new int[] { networkCullingGrid[gridPart.x, gridPart.y].id, networkCullingGrid[gridPart.x + 1, gridPart.y].id, networkCullingGrid[gridPart.x, gridPart.y + 1].id, networkCullingGrid[gridPart.x + 1, gridPart.y + 1].id };
                }
                else
                {
                    result = new int[] { networkCullingGrid[gridPart.x, gridPart.y - 1].id, networkCullingGrid[gridPart.x + 1, gridPart.y - 1].id, networkCullingGrid[gridPart.x, gridPart.y].id, networkCullingGrid[gridPart.x + 1, gridPart.y].id};
                }
            }
            else if (gridPart.x == networkCullingGridWidth - 1)
            {
                if (gridSection == GridSection.TopLeft || gridSection == GridSection.TopRight)
                {
                    result = new int[] { networkCullingGrid[gridPart.x - 1, gridPart.y].id, networkCullingGrid[gridPart.x, gridPart.y].id, networkCullingGrid[gridPart.x - 1, gridPart.y + 1].id, networkCullingGrid[gridPart.x, gridPart.y + 1].id};
                }
                else
                {
                    result = new int[] { networkCullingGrid[gridPart.x - 1, gridPart.y - 1].id, networkCullingGrid[gridPart.x, gridPart.y - 1].id, networkCullingGrid[gridPart.x - 1, gridPart.y].id, networkCullingGrid[gridPart.x, gridPart.y].id};
                }
            }
            else
            {
                // Interior cells choose both neighbours from the quadrant. The final else covers
                // TopLeft.
                if (gridSection == GridSection.TopRight)
                {
                    result = new int[] { networkCullingGrid[gridPart.x, gridPart.y].id, networkCullingGrid[gridPart.x + 1, gridPart.y].id, networkCullingGrid[gridPart.x, gridPart.y + 1].id, networkCullingGrid[gridPart.x + 1, gridPart.y + 1].id };
                }
                else if (gridSection == GridSection.BottomRight)
                {
                    result = new int[] { networkCullingGrid[gridPart.x, gridPart.y - 1].id, networkCullingGrid[gridPart.x + 1, gridPart.y - 1].id, networkCullingGrid[gridPart.x, gridPart.y].id, networkCullingGrid[gridPart.x + 1, gridPart.y].id };
                }
                else if (gridSection == GridSection.BottomLeft)
                {
                    result = new int[] { networkCullingGrid[gridPart.x - 1, gridPart.y - 1].id, networkCullingGrid[gridPart.x, gridPart.y - 1].id, networkCullingGrid[gridPart.x - 1, gridPart.y].id, networkCullingGrid[gridPart.x, gridPart.y].id };
                }
                else
                {
                    result = new int[] { networkCullingGrid[gridPart.x - 1, gridPart.y].id, networkCullingGrid[gridPart.x, gridPart.y].id, networkCullingGrid[gridPart.x - 1, gridPart.y + 1].id, networkCullingGrid[gridPart.x, gridPart.y + 1].id };
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Scans all 49 cells. The lower and left edges count as inside a cell. The upper and right
    /// edges count only in the last column. Break leaves just the inner loop, so later rows are
    /// still checked and a later match replaces an earlier one. For example, (0,0) lands in column
    /// 3, which starts at -11.43, and row 3, giving id 25. Positions outside the border return
    /// null.
    /// </summary>
    public GridPart GetGridPartForPosition(Vector3 _position)
    {
        GridPart gridPart = null;

        for (int y = 0; y < networkCullingGridHeight; y++)
        {
            for (int x = 0; x < networkCullingGridWidth; x++)
            {
                if (_position.x >= networkCullingGrid[x, y].positionBottomLeft.x && _position.y >= networkCullingGrid[x, y].positionBottomLeft.y &&
                   ((x != networkCullingGridWidth - 1 && _position.x < networkCullingGrid[x, y].positionTopRight.x && _position.y < networkCullingGrid[x, y].positionTopRight.y) ||
                   (x == networkCullingGridWidth - 1 && _position.x <= networkCullingGrid[x, y].positionTopRight.x && _position.y <= networkCullingGrid[x, y].positionTopRight.y)))
                {
                    gridPart = networkCullingGrid[x, y];
                    break;
                }
            }
        }

        return gridPart;
    }

    /// <summary>
    /// Compares the position with the cell centre. A point exactly on a centre line counts as right
    /// or top. For cell (3,3), centred at (0,0), the position (-1, 2) gives TopLeft.
    /// </summary>
    public GridSection GetGridSectionForPosition(GridPart _gridPart, Vector3 _position)
    {
        GridSection result = GridSection.TopRight;
        if (_position.x < _gridPart.position.x && _position.y < _gridPart.position.y)
        {
            result = GridSection.BottomLeft;
        }
        else if (_position.x >= _gridPart.position.x && _position.y < _gridPart.position.y)
        {
            result = GridSection.BottomRight;
        }
        else if (_position.x < _gridPart.position.x && _position.y >= _gridPart.position.y)
        {
            result = GridSection.TopLeft;
        }
        else
        {
            result = GridSection.TopRight;
        }

        return result;
    }


    
    /// <summary>
    /// Walks the whole table and keeps the last level whose minScore the score reaches. For
    /// example, 999 gives level 4 and 1000 gives level 5. A negative score matches nothing and
    /// returns null.
    /// </summary>
    public Level GetLevelForScore(int _score)
    {
        Level result = null;

        for (int i = 0, count = levels.Count; i < count; i++)
        {
            if (_score >= levels[i].minScore)
            {
                result = levels[i];
            }
        }

        return result;
    }

    /// <summary>
    /// Levels are 1-based here. A value outside 1 to 25 makes the list indexer throw.
    /// </summary>
    public Level GetLevel(int _level)
    {
        return levels[_level - 1];
    }

    public Level GetMaxLevel()
    {
        return levels[levels.Count - 1];
    }

    /// <summary>
    /// Returns how far the score has moved from the current level's minimum toward the next level's
    /// minimum. For example, score 62 is level 2 (25), and the next level starts at 100, so the
    /// result is (62 - 25) / 75, about 0.493. At the top level it returns 1. It expects a
    /// non-negative score, because GetLevelForScore gives no level below 0.
    /// </summary>
    public float GetLevelProgression(int _score)
    {
        float result;

        Level levelCurrent = GetLevelForScore(_score);
        Level maxLevel = GetMaxLevel();

        if (levelCurrent.level < maxLevel.level)
        {
            Level levelNext = levelCurrent.level < maxLevel.level ? GetLevel(levelCurrent.level + 1) : maxLevel;
            result = ((float)_score - (float)levelCurrent.minScore) / ((float)levelNext.minScore - (float)levelCurrent.minScore);
        }
        else
        {
            result = 1.0f;
        }

        return result;
    }

    /// <summary>
    /// A value of 0 is ignored, so selecting nothing leaves any powerup already held in place.
    /// </summary>
    private void OnPowerupSelected(byte _powerup)
    {
        if (_powerup > 0)
        {
            playerPowerup = _powerup;
        }
    }

    public byte GetPlayerPowerup()
    {
        return playerPowerup;
    }

    public void SetPlayerPowerup(byte _value)
    {
        playerPowerup = _value;
    }

    private void OnPlayerPowerupDeactivated()
    {
        playerPowerup = (byte)Powerup.None;
    }

    /// <summary>
    /// Below the top level, this tweens the camera from its current size back to initCameraSize
    /// over 1.5 seconds. LateUpdate holds off while cameraZooming is set. Reaching level 25 gets no
    /// zoom.
    /// </summary>
    private void OnPlayerLevelUpped(byte _newLevel)
    {
        if (_newLevel < GetMaxLevel().level)
        {
            cameraZooming = true;
            LeanTween.value(gameObject, mainCameraComponent.orthographicSize, initCameraSize, 1.5f).setEase(LeanTweenType.easeInOutQuad).setOnUpdate(OnAnimationCameraZoomToDefaultUpdate).setOnComplete(AnimationCameraZoomToDefaultDone);
        }
        if (_newLevel == 5)
        {
            // Evolution is never boring
            Manager.instance.achievementManager.CompleteAchivement(4);
        }
        else if (_newLevel == 10)
        {
            //Absolute Predator
            Manager.instance.achievementManager.CompleteAchivement(5);
        }
    }

    private void OnAnimationCameraZoomToDefaultUpdate(float _value)
    {
        mainCameraComponent.orthographicSize = _value;
    }

    /// <summary>
    /// Snaps to the exact target, in case the tween's last step differs, then clears the flag so
    /// LateUpdate resumes scaling.
    /// </summary>
    private void AnimationCameraZoomToDefaultDone()
    {
        mainCameraComponent.orthographicSize = initCameraSize;
        cameraZooming = false;
    }

    public float GetPowerupDuration()
    {
        return powerUpDuration;
    }

    /// <summary>
    /// Resets localMode and reports false, whatever value the field held before.
    /// </summary>
    public bool IsLocalMode()
    {
        localMode = false;
        return false;
    }

    public int GetMaxSwimmers()
    {
        return maxSwimmers;
    }

    public string GetGameVersion()
    {
        return gameVersion;
    }
    
    public int GetGamePlatform()
    {
        return gamePlatform;
    }

    /// <summary>
    /// Uses the same z of -50 as LateUpdate, so the camera keeps its depth as it moves.
    /// </summary>
    public void FocusCameraOnTransform(Transform _transform)
    {
        mainCamera.position = new Vector3(_transform.position.x, _transform.position.y, -50f);
    }

    /// <summary>
    /// Runs after every Update, so the camera follows the player's final position for the frame. A
    /// lerp factor of deltaTime * 10 moves about a third of the remaining distance per frame at 30
    /// fps. The size becomes initCameraSize + scale - 1, for example 7.6 at scale 1.6. It is
    /// applied only when the size is at least initCameraSize.
    /// </summary>
    void LateUpdate()
    {
        switch (gameState)
        {
            case GameState.Playing:
            {
                if (localPlayer != null)
                {
                    mainCamera.position = new Vector3(Mathf.Lerp(mainCamera.position.x, localPlayer.playerTransform.position.x, Time.deltaTime * 10f), Mathf.Lerp(mainCamera.position.y, localPlayer.playerTransform.position.y, Time.deltaTime * 10f), -50f);
                    if (!cameraZooming && mainCameraComponent != null && localPlayer.playerDataScript != null)
                    {
                        if (mainCameraComponent.orthographicSize >= initCameraSize)
                        {
                            mainCameraComponent.orthographicSize = initCameraSize + (localPlayer.playerDataScript.scale - 1);
                        }
                    }
                }
                break;
            }
        }
    }
    #endregion MonoBehaviour Methods

    #region Photon Methods
    /// <summary>
    /// Builds the environment only when IsLocalMode reports true.
    /// </summary>
    void OnMultiplayerServerConnected()
    {
        if (IsLocalMode())
        {
            CreateEnvironment();
        }
    }
    #endregion Photon Methods

    public Vector2 GetWorldBorderBottomLeft()
    {
        return borderBottomLeft;
    }

    public Vector2 GetWorldBorderTopRight()
    {
        return borderTopRight;
    }

    void OnGameStarted()
    {
       
    }

    /// <summary>
    /// Order matters. The players list must exist before spawned players add themselves, and
    /// CreatePlayer uses the fish chosen beforehand. A fresh list also replaces the null left by
    /// RemoveAllPlayers.
    /// </summary>
    void OnMultiplayerRoomJoined()
    {
        mainCameraComponent.orthographicSize = initCameraSize;
        players = new List<Player>();
        CreatePlayer();
        CreateEnvironment();
    }
    
    // Handles player creation
    private void CreatePlayer()
    {
        string nickname = Manager.instance.uiManager.GetPlayerNickName();
        Vector3 position = GetSpawnPosition();
        object[] data = new object[] { playerInventoryFish.id, nickname, position };

        PhotonNetwork.Instantiate("Player", position, Quaternion.identity, 0, data);
    }

    /// <summary>
    /// Clears the score, powerup and zoom, then moves the player to a new free spot. The camera
    /// snaps there instead of lerping across the map, and then the player script runs its respawn
    /// setup.
    /// </summary>
    public void RespawnPlayer()
    {
        if (localPlayer != null)
        {
            playerScore = 0;
            playerPowerup = (byte)Powerup.None;
            mainCameraComponent.orthographicSize = initCameraSize;
            localPlayer.playerTransform.position = GetSpawnPosition();
            FocusCameraOnTransform(localPlayer.playerTransform);

            localPlayer.playerScript.InitRespawn();
        }
    }

    /// <summary>
    /// Uses rejection sampling: it picks a random point in the world square and retries while the
    /// point lies within any map item's radius, with the boundary counted as blocked. There is no
    /// attempt limit, so the loop ends only when some point clears every circle.
    /// </summary>
    public Vector3 GetSpawnPosition()
    {
  
        Vector3 finalPosition = new Vector3(0, 0, 0);

        bool positionFound = false;

        int mapItemsCount = mapItems.Length;

        while (!positionFound)
        {
            finalPosition = new Vector3(UnityEngine.Random.Range(borderBottomLeft.x, borderTopRight.x), UnityEngine.Random.Range(borderBottomLeft.y, borderTopRight.y), 0);
            positionFound = true;
            for (int i = 0; i < mapItemsCount; i++)
            {
                if (Vector3.Distance(finalPosition, mapItems[i].centerPosition) <= mapItems[i].radius)
                {
                    positionFound = false;
                    break;
                }
            }
        } 

        return finalPosition;
    }
    
    /// <summary>
    /// The pool may return null. In that case no blood is shown.
    /// </summary>
    public void CreateBlood(Vector3 _position)
    {
        GameObject blood = Manager.instance.poolManager.GetBlood();

        if (blood != null)
        {
            // Setup
            blood.transform.position = _position;
            blood.transform.rotation = Quaternion.identity;
            blood.GetComponent<BloodScript>().Activate();
        }
    }
    
    /// <summary>
    /// Each swimmer is placed under gameAreaSwimmers. It is activated only if it has an
    /// EatableScript, which also gives it a spawn position.
    /// </summary>
    public void CreateSwimmer()
    {
        GameObject swimmer = Manager.instance.poolManager.GetSwimmer();
        if (swimmer != null)
        {
            swimmer.transform.parent = gameAreaSwimmers;

            EatableScript swimmerEatableScript = swimmer.GetComponent<EatableScript>();
            if (swimmerEatableScript != null)
            {
                swimmerEatableScript.Activate(GetSpawnPosition());
                swimmer.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Only the master client tops up powerups. For example, with 14 present it makes 6 calls. Each
    /// new powerup is parented straight away, so the child count keeps step with the loop.
    /// </summary>
    public void CheckPowerups()
    {
        if (PhotonNetwork.isMasterClient)
        {
            int powerupCount = gameAreaPowerups.childCount;
            if (powerupCount < maxPowerups)
            {
                int powerupsToSpawn = maxPowerups - powerupCount;
                if (powerupsToSpawn > 0)
                {
                    for (int i = 0; i < powerupsToSpawn; i++)
                    {
                        CreatePowerUp();
                    }
                }
            }
        }
    }

    /// <summary>
    /// InstantiateSceneObject is allowed only on the master client. It creates a room-owned object,
    /// and that object is parented here so childCount tracks the live powerups.
    /// </summary>
    public void CreatePowerUp()
    {
        if (PhotonNetwork.isMasterClient)
        {
            if (gameAreaPowerups.childCount < maxPowerups)
            {
                GameObject powerup = PhotonNetwork.InstantiateSceneObject("Powerup", GetSpawnPosition(), Quaternion.identity, 0, null);
                powerup.transform.parent = gameAreaPowerups;
            }
        }
    }

    /// <summary>
    /// The master creates the shared world object and the first powerups. Every client, master
    /// included, then fills its own swimmers from the local pool.
    /// </summary>
    void CreateEnvironment()
    {
        if (PhotonNetwork.isMasterClient)
        {
            object[] data = new object[0];
            PhotonNetwork.InstantiateSceneObject("World1", Vector3.zero, Quaternion.identity, 0, data);

            for (int i = 0; i < maxPowerups; i++)
            {
                CreatePowerUp();
            }
        }

        for (int i = 0; i < maxSwimmers; i++)
        {
            CreateSwimmer();
        }
    }

    /// <summary>
    /// Children are copied into a list first, so returning swimmers cannot change the child
    /// collection during enumeration. Only objects tagged Swimmer go back to the pool.
    /// </summary>
    public void ClearEnvironment()
    {
        if (gameAreaSwimmers.childCount > 0)
        {
            List<Transform> swimmers = new List<Transform>(gameAreaSwimmers.childCount);
            foreach (Transform swimmer in gameAreaSwimmers)
            {
                swimmers.Add(swimmer);
            }

            for (int i = 0; i < swimmers.Count; i++)
            {
                if (swimmers[i].tag == "Swimmer")
                {
                    Manager.instance.poolManager.ReturnSwimmer(swimmers[i].gameObject);
                }
            }
        }
    }

    /// <summary>
    /// A score equal to the stored highscore is not recorded as a new one.
    /// </summary>
    void OnPlayerDying(int _score)
    {
        // Check if it's the new highscore
        if (_score > Manager.instance.dataManager.playerHighscore)
        {
            Manager.instance.dataManager.SetPlayerHighscore(_score);
            newHighscore = true;
        }

        playerScore = _score;
        playerPowerup = (byte)Powerup.None;
    }

    /// <summary>
    /// Goes through the Manager's gameManager reference rather than this instance.
    /// </summary>
    void OnPlayerDied(int _score, Powerup _powerupThatKilled)
    {
        Manager.instance.gameManager.gameState = GameState.Ended;
        Manager.instance.uiManager.ShowGameOverMenu();
    }
    
    /// <summary>
    /// Ending the state first stops LateUpdate from following a player that RemoveAllPlayers is
    /// about to clear.
    /// </summary>
    void OnMultiplayerRoomLeft()
    {
        Manager.instance.gameManager.gameState = GameState.Ended;
        RemoveAllPlayers();
        ClearEnvironment();
        playerPowerup = (byte)Powerup.None;
    }

    /// <summary>
    /// Matches the Photon player ID against Player.id.
    /// </summary>
    void OnMultiplayerPlayerLeft(PhotonPlayer _player)
    {
        Player player = FindPlayerById(_player.ID);
        if (player != null)
        {
            RemovePlayer(player);
        }
    }

    public void AddPlayer(Player _player)
    {
        players.Add(_player);
    }

    /// <summary>
    /// Returns the nametag to the pool and removes the crosshair. The local player's map marker is
    /// hidden, while an enemy's dot goes back to the pool. localPlayer must be set, because its id
    /// decides the branch.
    /// </summary>
    public void RemovePlayer(Player _player)
    {
        int playerIndex = FindPlayerIndexById(_player.id);
        if (playerIndex > -1)
        {
            Manager.instance.poolManager.ReturnUIPlayerName(_player.nametag.gameObject);
            _player.RemoveCrosshair();
            if (_player.id == localPlayer.id)
            {
                Manager.instance.uiManager.GetLocalPlayerMapMarker().gameObject.SetActive(false);
            }
            else
            {
                Manager.instance.poolManager.ReturnUIEnemyMapDot(_player.mapmarker.gameObject);
            }

            players.RemoveAt(playerIndex);
        }
    }

    /// <summary>
    /// Releases each player's pooled UI and then drops the list and localPlayer. Until the next
    /// room join recreates the list, the lookup methods would throw on the null list.
    /// </summary>
    public void RemoveAllPlayers()
    {
        int countPlayers = players.Count;
        for (int i = 0; i < countPlayers; i++)
        {
            if (players[i] != null)
            {
                if (players[i].nametag != null)
                {
                    Manager.instance.poolManager.ReturnUIPlayerName(players[i].nametag.gameObject);
                }
                players[i].RemoveCrosshair();
                if (players[i].id == localPlayer.id)
                {
                    Manager.instance.uiManager.GetLocalPlayerMapMarker().gameObject.SetActive(false);
                }
                else
                {
                    if (players[i].mapmarker != null)
                    {
                        Manager.instance.poolManager.ReturnUIEnemyMapDot(players[i].mapmarker.gameObject);
                    }
                }
            }
        }

        players = null;
        localPlayer = null;
    }

    /// <summary>
    /// Linear search that returns the first player with the id, or null.
    /// </summary>
    public Player FindPlayerById(int _playerId)
    {
        int countPlayers = players.Count;
        for (int i = 0; i < countPlayers; i++)
        {
            if (players[i].id == _playerId)
            {
                return players[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Same search as FindPlayerById, but returns the index, or -1 when no player has the id.
    /// </summary>
    public int FindPlayerIndexById(int _playerId)
    {
        int countPlayers = players.Count;
        for (int i = 0; i < countPlayers; i++)
        {
            if (players[i].id == _playerId)
            {
                return i;
            }
        }

        return -1;
    }
}

/// <summary>
/// Values start at 1, so an unassigned field holds 0, which matches no named state and leaves
/// LateUpdate idle.
/// </summary>
public enum GameState
{
    InMenu = 1,
    Playing = 2,
    Ended = 3,
    Ending = 4
}

/// <summary>
/// A circular no-spawn zone that GetSpawnPosition tests against.
/// </summary>
public class MapItem
{
   public Vector3 centerPosition;
   public float radius;

    public MapItem(Vector3 _centerPosition, float _radius)
    {
        centerPosition = _centerPosition;
        radius = _radius;
    }
}
