using UnityEngine;

/// <summary>
/// A swimmer the fish eat.
/// </summary>
public class EatableScript : MonoBehaviour {

	public int size = 1;

	public void Activate(Vector3 _position) {

		transform.position = _position;
	}

	public int GetSize() {

		return size;
	}

	/// <summary>
	/// Eaten: blood is left where it was, and it comes back at a new spawn position.
	/// </summary>
	public void Deactivate() {

		Manager.instance.gameManager.CreateBlood(transform.position);
		Activate(Manager.instance.gameManager.GetSpawnPosition());
	}
}
