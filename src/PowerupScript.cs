using UnityEngine;

/// <summary>
/// The power-up lying in the field.
/// </summary>
public class PowerupScript : Photon.MonoBehaviour {

	/// <summary>
	/// Picked up: it is hidden for every player, and the master destroys it and fills the field again.
	/// </summary>
	[PunRPC]
	private void Remove() {

		gameObject.SetActive(false);

		if(PhotonNetwork.isMasterClient) {

			PhotonNetwork.Destroy(gameObject);
			Manager.instance.gameManager.CheckPowerups();
		}
	}
}
