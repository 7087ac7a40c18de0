/*
 * JoinGame connects first when not yet connected, passing the game's version; Photon then calls
 * OnConnectedToMaster, which joins a random room, and a failed join creates a new room. Joining a
 * room, leaving it and another player's disconnect are passed on through the static events, each
 * raised only when something has subscribed.
 */
using UnityEngine;

/// <summary>
/// Joins a room on the game server, creating one when none is free, and tells the game of the room's events.
/// </summary>
public class NetworkingManager : MonoBehaviour {

	public delegate void MultiplayerRoomJoined();
	public static event MultiplayerRoomJoined OnMultiplayerRoomJoined;

	public delegate void MultiplayerRoomLeft();
	public static event MultiplayerRoomLeft OnMultiplayerRoomLeft;

	public delegate void MultiplayerPlayerLeft(PhotonPlayer _player);
	public static event MultiplayerPlayerLeft OnMultiplayerPlayerLeft;

	public void JoinGame() {

		if(!PhotonNetwork.connected) {

			PhotonNetwork.ConnectUsingSettings(Manager.instance.gameManager.GetGameVersion());

		} else {

			PhotonNetwork.JoinRandomRoom();
		}
	}

	public void LeaveGame() {

		PhotonNetwork.LeaveRoom();
	}

	private void OnConnectedToMaster() {

		PhotonNetwork.JoinRandomRoom();
	}

	private void OnPhotonRandomJoinFailed(object[] _codeAndMessage) {

		// A null name has the server name the room.
		PhotonNetwork.CreateRoom(null);
	}

	private void OnJoinedRoom() {

		if(OnMultiplayerRoomJoined != null) {

			OnMultiplayerRoomJoined();
		}
	}

	private void OnLeftRoom() {

		if(OnMultiplayerRoomLeft != null) {

			OnMultiplayerRoomLeft();
		}
	}

	private void OnPhotonPlayerDisconnected(PhotonPlayer _player) {

		if(OnMultiplayerPlayerLeft != null) {

			OnMultiplayerPlayerLeft(_player);
		}
	}
}
