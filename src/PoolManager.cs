using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of objects made from its prefabs. Each Get hands out an inactive object, one given back earlier when
/// there is one; Return takes one back, inactive, under the pool's object.
/// </summary>
public class PoolManager : MonoBehaviour {

	[Header("Prefabs")]
	public GameObject prefabSwimmer;
	public GameObject prefabBlood;
	public GameObject prefabUIPlayerName;
	public GameObject prefabUIEnemyMapDot;
	public GameObject prefabUICrosshair;

	[Header("Prefabs, one per fish skin and one per player sound")]
	public GameObject[] prefabFishes;
	public GameObject[] prefabSounds;

	private Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
	private Dictionary<GameObject, GameObject> pooledPrefabs = new Dictionary<GameObject, GameObject>();

	private GameObject Get(GameObject _prefab) {

		if(!pools.ContainsKey(_prefab)) {

			pools[_prefab] = new Stack<GameObject>();
		}

		if(pools[_prefab].Count > 0) {

			return pools[_prefab].Pop();
		}

		// Made active under this object, so it wakes as Unity's Instantiate does, then put aside.
		GameObject pooled = Instantiate(_prefab, transform);
		pooled.SetActive(false);
		pooledPrefabs[pooled] = _prefab;

		return pooled;
	}

	public void Return(GameObject _object) {

		_object.SetActive(false);
		_object.transform.SetParent(transform);
		pools[pooledPrefabs[_object]].Push(_object);
	}

	public GameObject GetBlood() {

		return Get(prefabBlood);
	}

	public GameObject GetSwimmer() {

		return Get(prefabSwimmer);
	}

	public void ReturnSwimmer(GameObject _swimmer) {

		Return(_swimmer);
	}

	public GameObject GetUIPlayerName() {

		return Get(prefabUIPlayerName);
	}

	public void ReturnUIPlayerName(GameObject _nametag) {

		Return(_nametag);
	}

	public GameObject GetUIEnemyMapDot() {

		return Get(prefabUIEnemyMapDot);
	}

	public void ReturnUIEnemyMapDot(GameObject _mapDot) {

		Return(_mapDot);
	}

	public GameObject GetUICrosshair() {

		return Get(prefabUICrosshair);
	}

	/// <summary>
	/// The fish is handed out active, since its look is set up right away.
	/// </summary>
	public GameObject GetFishBySkin(FishSkin _skin) {

		foreach(GameObject prefab in prefabFishes) {

			if(prefab.GetComponent<FishScript>().skin == _skin) {

				GameObject fish = Get(prefab);
				fish.SetActive(true);
				return fish;
			}
		}

		return null;
	}

	public GameObject GetSound(SoundFX _sound) {

		foreach(GameObject prefab in prefabSounds) {

			if(prefab.GetComponent<AudioObject>().sound == _sound) {

				return Get(prefab);
			}
		}

		return null;
	}
}
