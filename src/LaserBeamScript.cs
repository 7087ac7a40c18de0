/*
 * Passes every trigger and collision on the laser beam to the owning PlayerScript, on the first
 * contact and on every frame that contact continues.
 */
using UnityEngine;

public class LaserBeamScript : MonoBehaviour {

	private PlayerScript playerScript;

	private void Awake () {

		// The beam must sit exactly three levels below the PlayerScript object.
		playerScript = transform.parent.parent.parent.GetComponent<PlayerScript>();
		this.GetComponent<MeshRenderer>().sortingLayerName = "FX";
	}
	
	private void OnTriggerEnter2D(Collider2D _collider) {

		// Triggers carry no collision data, so null is passed.
		playerScript.OnLaserHitObject(_collider.gameObject, null);
	}

	private void OnTriggerStay2D(Collider2D _collider) {

		playerScript.OnLaserHitObject(_collider.gameObject, null);
	}

	private void OnCollisionEnter2D(Collision2D _collision) {

		playerScript.OnLaserHitObject(_collision.gameObject, _collision);
	}

	private void OnCollisionStay2D(Collision2D _collision) {

		playerScript.OnLaserHitObject(_collision.gameObject, _collision);
	}
}
