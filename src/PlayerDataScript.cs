using System.Globalization;
using Kernys.Bson;
using UnityEngine;

/// <summary>
/// A player's state. The local player sends it to the others, to the interest group of its grid part, at a
/// steady rate while in the room; a remote player's copy is read from what that player sent.
/// </summary>
public class PlayerDataScript : Photon.MonoBehaviour {

	public class PlayerState {

		public Quaternion rotQuaternion = Quaternion.identity;
		public Vector3 pos;
		public Vector3 posEstimated;
	}

	public string nickname;
	public byte level;
	public int score;
	/// <summary>
	/// 1 swimming, 2 dying, 3 boosting, 4 dead, 5 respawning, 6 not started.
	/// </summary>
	public byte state;
	public byte powerup;
	public int timePowerupActivated;
	public float scale;
	public float rot;
	public Vector2 dir;
	public Vector3 pos;

	public GridPart playerGridPart;
	public GridSection playerGridSection;
	public int[] enabledGridGroups = new int[4];

	public PlayerState playerLatestState = new PlayerState();

	private float sendInterval = 0.1f;
	private float timeToSend;
	private PlayerScript playerScript;

	private void Awake() {

		playerScript = GetComponent<PlayerScript>();
	}

	private void Update() {

		if(photonView.isMine && PhotonNetwork.inRoom) {

			timeToSend -= Time.deltaTime;
			if(timeToSend <= 0) {

				timeToSend = sendInterval;
				Send(photonView.group);
			}
		}
	}

	/// <summary>
	/// Sends the state at once to every player, whatever part of the grid they are in.
	/// </summary>
	public void UpdateToAll() {

		Send(0);
	}

	private void Send(int _group) {

		pos = transform.position;

		BSONObject buffer = new BSONObject();
		buffer["n"] = nickname;
		buffer["l"] = level;
		buffer["s"] = score;
		buffer["st"] = state;
		buffer["p"] = powerup;
		buffer["t"] = timePowerupActivated;
		buffer["r"] = rot;
		buffer["dx"] = dir.x;
		buffer["dy"] = dir.y;
		buffer["px"] = pos.x;
		buffer["py"] = pos.y;
		buffer["sc"] = scale;
		buffer["ti"] = PhotonNetwork.ServerTimestamp;

		playerScript.SendPlayerPositionToGroup(_group, SimpleBSON.Dump(buffer));
	}

	/// <summary>
	/// Reads a remote player's state. Its estimated position is where it swims to until its next state comes,
	/// ahead along its direction; its power-up starts, with the time it has already run, or ends.
	/// </summary>
	public void ParseReceivedData(byte[] _data) {

		BSONObject buffer = SimpleBSON.Load(_data);

		string receivedNickname = (string)buffer["n"];
		if(receivedNickname != nickname) {

			nickname = receivedNickname;
			playerScript.NetworkPlayerNicknameChanged(nickname);
		}

		byte receivedLevel = (byte)Number(buffer, "l");
		if(receivedLevel != level) {

			level = receivedLevel;
			playerScript.NetworkPlayerLevelChanged(level);
		}

		score = (int)Number(buffer, "s");
		state = (byte)Number(buffer, "st");
		rot = (float)Number(buffer, "r");
		dir = new Vector2((float)Number(buffer, "dx"), (float)Number(buffer, "dy"));
		pos = new Vector3((float)Number(buffer, "px"), (float)Number(buffer, "py"), 0);
		scale = (float)Number(buffer, "sc");

		float delay = (PhotonNetwork.ServerTimestamp - (int)Number(buffer, "ti")) / 1000f;
		Vector2 ahead = dir * (playerScript.GetNormalSpeedForScore(score, level) * (delay + sendInterval));

		playerLatestState.rotQuaternion = Quaternion.Euler(0, 0, rot);
		playerLatestState.pos = pos;
		playerLatestState.posEstimated = new Vector3(pos.x - ahead.x, pos.y - ahead.y, 0);

		byte receivedPowerup = (byte)Number(buffer, "p");
		int receivedTimePowerupActivated = (int)Number(buffer, "t");
		if(receivedPowerup == (byte)Powerup.None) {

			if(powerup != (byte)Powerup.None) {

				playerScript.DeactivatePowerup();
			}

		} else if(receivedTimePowerupActivated != timePowerupActivated) {

			powerup = receivedPowerup;
			timePowerupActivated = receivedTimePowerupActivated;
			playerScript.ActivatePowerup(powerup, (PhotonNetwork.ServerTimestamp - timePowerupActivated) / 1000f);
		}
	}

	private static double Number(BSONObject _buffer, string _key) {

		return double.Parse((string)_buffer[_key], CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Receives the events of these interest groups instead of the ones enabled before.
	/// </summary>
	public void SetCullingGroups(int[] _groups) {

		PhotonNetwork.SetReceivingEnabled(_groups, enabledGridGroups);
		enabledGridGroups = _groups;
	}
}
