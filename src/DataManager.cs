/*
 * Holds the player's settings, high score and selected fish, and keeps them in step with storage.
 * Awake sets defaults so the fields are valid before Start runs. Start then loads each stored
 * value, or writes the default when no value is stored, and passes the fish to the game manager.
 * The setters write storage first, then the field.
 */
using UnityEngine;

public class DataManager : MonoBehaviour {
	
	/// <summary>
	/// Set only in Awake and not saved by this class.
	/// </summary>
	public string settingsServer = "Automatic";
	public int settingsControlMethod;

	public int playerHighscore;
	public int playerFish;
	
	private void Awake() {

		settingsServer = "Automatic";
		settingsControlMethod = (int)GameControl.Classic;
	}
	
	private void Start() {

		if(!Manager.instance.storageManager.HasInt("settingsControlMethod")) {
			
			Manager.instance.storageManager.SaveInt("settingsControlMethod", (int)GameControl.Classic);
			settingsControlMethod = (int)GameControl.Classic;
			
		} else {
			
			settingsControlMethod = Manager.instance.storageManager.LoadInt("settingsControlMethod");
		}
		
		if(!Manager.instance.storageManager.HasInt("playerHighscore")) {
			
			Manager.instance.storageManager.SaveInt("playerHighscore", 0);
			playerHighscore = 0;
			
		} else {
			
			playerHighscore = Manager.instance.storageManager.LoadInt("playerHighscore");
		}
		
		if(!Manager.instance.storageManager.HasInt("playerFish")) {

			Manager.instance.storageManager.SaveInt("playerFish", (int)Fish.Default);
			playerFish = (int)Fish.Default;
			
		} else {
			
			playerFish = Manager.instance.storageManager.LoadInt("playerFish");
		}

		// The inventory is updated only after the fish value has been loaded or defaulted.
		Manager.instance.gameManager.SetPlayerInventoryFish(playerFish);
	}

	public void SetPlayerHighscore(int _value) {
		
		// Saves the value unconditionally; the caller must decide whether the value is actually
		// higher.
		Manager.instance.storageManager.SaveInt("playerHighscore", _value);
		playerHighscore = _value;
	}

	public void SetPlayerFish(int _value) {
		
		Manager.instance.storageManager.SaveInt("playerFish", _value);
		playerFish = _value;

		Manager.instance.gameManager.SetPlayerInventoryFish(playerFish);
	}

	/// <summary>
	/// 1 steers by touch, anything else with the joystick; it takes effect when the player next spawns.
	/// </summary>
	public void SetControlMethod(int _value) {
		
		Manager.instance.storageManager.SaveInt("settingsControlMethod", _value);
		settingsControlMethod = _value;
	}
}
