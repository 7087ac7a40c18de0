/*
 * Forwards every trigger and collision, both when it begins and on each physics step it lasts, to
 * PlayerScript.OnPlayerHitObject, with the Collision2D for solid contacts and null for triggers,
 * so the handler sees the same object many times. Awake reads PlayerScript and PhotonView from the
 * parent and the circle collider from this object, so this script must sit on a direct child of
 * the player, beside that collider.
 */
using UnityEngine;

/// <summary>
/// Sits on the player's Group, beside its collider, and tells the PlayerScript of everything it touches.
/// </summary>
public class PlayerBodyScript : MonoBehaviour {

	private PlayerScript playerScript;
	private PhotonView playerPhotonView;
	private CircleCollider2D bodyCollider;

	private void Awake() {

		playerScript = transform.parent.GetComponent<PlayerScript>();
		playerPhotonView = transform.parent.GetComponent<PhotonView>();
		bodyCollider = GetComponent<CircleCollider2D>();
	}

	public PhotonView GetPlayerPhotonView() {

		return playerPhotonView;
	}

	public PlayerDataScript GetPlayerDataScript() {

		return playerScript.playerData;
	}

	public int GetPlayerScore() {

		return playerScript.playerData.score;
	}

	public void DisableCollider() {

		bodyCollider.enabled = false;
	}

	private void OnTriggerEnter2D(Collider2D _collider) {

		playerScript.OnPlayerHitObject(_collider.gameObject, null);
	}

	private void OnTriggerStay2D(Collider2D _collider) {

		playerScript.OnPlayerHitObject(_collider.gameObject, null);
	}

	private void OnCollisionEnter2D(Collision2D _collision) {

		playerScript.OnPlayerHitObject(_collision.gameObject, _collision);
	}

	private void OnCollisionStay2D(Collision2D _collision) {

		playerScript.OnPlayerHitObject(_collision.gameObject, _collision);
	}
}
