using System;
using System.Collections.Generic;
using UnityEngine;

public class InventoryManager : MonoBehaviour {

	private List<Fish> fishes;

	/// <summary>
	/// The fish the player can choose: one per skin, with ids from 1 in the skins' order.
	/// </summary>
	private void Awake() {

		fishes = new List<Fish>();
		foreach(FishSkin skin in Enum.GetValues(typeof(FishSkin))) {

			fishes.Add(new Fish((byte)(fishes.Count + 1), skin));
		}
	}

	/// <summary>
	/// Null for an id no fish has.
	/// </summary>
	public Fish GetFishById(int _id) {

		return fishes.Find(fish => fish.id == _id);
	}
}
