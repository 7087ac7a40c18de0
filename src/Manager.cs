/*
 * Collects the managers on its own object into public fields when it wakes and stores itself in a
 * static field, so any script reaches a manager through Manager.instance. The fields stay null
 * until this Awake runs, and any manager missing from the object stays null; the scene builder
 * adds every one of them before it activates the object.
 */
using UnityEngine;

/// <summary>
/// The singleton through which every script reaches the managers, which sit on the same object.
/// </summary>
public class Manager : MonoBehaviour {

	public static Manager instance;

	public StorageManager storageManager;
	public HelperManager helperManager;
	public AnalyticsManager analyticsManager;
	public AudioManager audioManager;
	public InAppPurchaseManager inAppPurchaseManager;
	public UIManager uiManager;
	public GameManager gameManager;
	public AchievementsManager achievementManager;
	public DataManager dataManager;
	public InventoryManager inventoryManager;
	public PoolManager poolManager;
	public InputsManager inputsManager;
	public NetworkingManager networkingManager;
	public AdManager adManager;

	private void Awake() {

		// Each Manager that wakes overwrites this, so the latest one is the one reached.
		instance = this;

		storageManager = GetComponent<StorageManager>();
		helperManager = GetComponent<HelperManager>();
		analyticsManager = GetComponent<AnalyticsManager>();
		audioManager = GetComponent<AudioManager>();
		inAppPurchaseManager = GetComponent<InAppPurchaseManager>();
		uiManager = GetComponent<UIManager>();
		gameManager = GetComponent<GameManager>();
		achievementManager = GetComponent<AchievementsManager>();
		dataManager = GetComponent<DataManager>();
		inventoryManager = GetComponent<InventoryManager>();
		poolManager = GetComponent<PoolManager>();
		inputsManager = GetComponent<InputsManager>();
		networkingManager = GetComponent<NetworkingManager>();
		adManager = GetComponent<AdManager>();
	}
}
