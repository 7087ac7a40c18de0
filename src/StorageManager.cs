using UnityEngine;

/// <summary>
/// Keeps settings and progress in PlayerPrefs: bools as the ints 0 and 1, longs as their text. Every save is
/// written at once.
/// </summary>
public class StorageManager : MonoBehaviour {

	public bool HasInt(string _key) {

		return PlayerPrefs.HasKey(_key);
	}

	public int LoadInt(string _key) {

		return PlayerPrefs.GetInt(_key);
	}

	public void SaveInt(string _key, int _value) {

		PlayerPrefs.SetInt(_key, _value);
		PlayerPrefs.Save();
	}

	public bool HasBool(string _key) {

		return PlayerPrefs.HasKey(_key);
	}

	public bool LoadBool(string _key) {

		return PlayerPrefs.GetInt(_key) == 1;
	}

	public void SaveBool(string _key, bool _value) {

		SaveInt(_key, _value ? 1 : 0);
	}

	public bool HasLong(string _key) {

		return PlayerPrefs.HasKey(_key);
	}

	public void SaveLong(string _key, long _value) {

		PlayerPrefs.SetString(_key, _value.ToString());
		PlayerPrefs.Save();
	}
}
