/*
 * Holds one room player's components and on-screen objects, filled in step by step: the
 * constructor sets the components, SetNametag sets the nametag and its two labels, and the
 * crosshair and map marker are set separately. SetName, SetLevel and SetLevelAndName write to the
 * labels that SetNametag stores, so SetNametag has to be called first.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// A player in the room, local or remote: its objects, and its nametag, map marker and crosshair on screen.
/// </summary>
public class Player {

	public int id;
	public Transform playerTransform;
	public PlayerScript playerScript;
	public PlayerDataScript playerDataScript;
	public PhotonView photonView;
	public PhotonPlayer photonPlayer;

	public RectTransform nametag;
	public RectTransform mapmarker;
	public RectTransform crosshair;

	private TextMeshProUGUI nametagLevelLabel;
	private TextMeshProUGUI nametagNameLabel;

	public Player(int _id, Transform _playerTransform, PlayerScript _playerScript, PlayerDataScript _playerDataScript, PhotonView _photonView, PhotonPlayer _photonPlayer) {

		id = _id;
		playerTransform = _playerTransform;
		playerScript = _playerScript;
		playerDataScript = _playerDataScript;
		photonView = _photonView;
		photonPlayer = _photonPlayer;
	}

	public void SetNametag(RectTransform _nametag, TextMeshProUGUI _levelLabel, int _level, TextMeshProUGUI _nameLabel, string _name) {

		nametag = _nametag;
		nametagLevelLabel = _levelLabel;
		nametagNameLabel = _nameLabel;

		SetLevelAndName(_level, _name);
	}

	public void SetName(string _name) {

		nametagNameLabel.text = _name;
	}

	public void SetLevel(int _level) {

		nametagLevelLabel.text = _level.ToString();
	}

	public void SetLevelAndName(int _level, string _name) {

		SetLevel(_level);
		SetName(_name);
	}

	public void SetCrosshair(RectTransform _crosshair) {

		crosshair = _crosshair;
	}

	/// <summary>
	/// Returns the crosshair to the pool and clears the field, so a second call, or a call with
	/// none set, does nothing.
	/// </summary>
	public void RemoveCrosshair() {

		if(crosshair != null) {

			Manager.instance.poolManager.Return(crosshair.gameObject);
			crosshair = null;
		}
	}

	public void SetMapMarker(RectTransform _mapmarker) {

		mapmarker = _mapmarker;
	}
}
