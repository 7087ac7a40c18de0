// Stand-in for Photon PUN classic and its game server: a plain stand-in with one client in one process.
// Joining and leaving answer at once with PUN's callbacks, sent to every active MonoBehaviour that has them;
// the client that creates the room is its master. What the client raises is kept for the server side to
// read, and PhotonServer (the stand-in's own) plays the other clients: it adds an actor, instantiates a
// prefab owned by it, delivers its events (only those of interest groups this client receives) and removes it.
using System.Collections.Generic;
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
	}
}

public class PhotonPlayer
{
	public int ID { get; private set; }

	public PhotonPlayer(int _id)
	{
		ID = _id;
	}
}

public enum PhotonTargets { All }

public class PhotonMessageInfo
{
}

public class PhotonTransformView : MonoBehaviour
{
}

[System.AttributeUsage(System.AttributeTargets.Method)]
public class PunRPC : System.Attribute
{
}

public class PhotonView : Photon.MonoBehaviour
{
	public int group;
	public PhotonPlayer owner { get; internal set; }
	public object[] instantiationData { get; internal set; }

	/// <summary>
	/// An object owned by this client, or a scene object while this client is the master.
	/// </summary>
	public bool isMine { get { return owner == null ? PhotonNetwork.isMasterClient : owner == PhotonNetwork.player; } }

	/// <summary>
	/// Calls the [PunRPC] method of that name on this object's scripts; in one process every target is here.
	/// </summary>
	public void RPC(string _methodName, PhotonTargets _target, params object[] _parameters)
	{
		foreach(UnityEngine.MonoBehaviour behaviour in GetComponents<UnityEngine.MonoBehaviour>()) {
			System.Reflection.MethodInfo method = EngineLoop.FindMethod(behaviour.GetType(), _methodName, _parameters.Length);
			if(method != null && method.IsDefined(typeof(PunRPC), false)) {
				EngineLoop.Send(behaviour, _methodName, _parameters);
			}
		}
	}
}

public class RaiseEventOptions
{
	public byte InterestGroup;
	public int[] TargetActors;
}

public static class PhotonNetwork
{
	public delegate void EventCallback(byte eventCode, object content, int senderId);

	public static EventCallback OnEventCall;

	private static readonly List<GameObject> networkObjects = new List<GameObject>();
	internal static readonly HashSet<int> receivedGroups = new HashSet<int>();

	public static bool connected { get; private set; }
	public static bool inRoom { get; private set; }
	public static bool isMasterClient { get; private set; }
	public static PhotonPlayer player { get; private set; } = new PhotonPlayer(-1);
	public static int ServerTimestamp { get { return (int)(Time.timeExact * 1000); } }

	public static bool ConnectUsingSettings(string _gameVersion)
	{
		connected = true;
		EngineLoop.Broadcast("OnConnectedToMaster");
		return true;
	}

	/// <summary>
	/// Fails while no room is open: with one client in the process, there is none to join.
	/// Refused (false, no callback) while in a room, as the game server does; so is CreateRoom.
	/// </summary>
	public static bool JoinRandomRoom()
	{
		if(inRoom) {
			return false;
		}
		EngineLoop.Broadcast("OnPhotonRandomJoinFailed", (object)new object[] { (short)32760, "No match found" });
		return true;
	}

	public static bool CreateRoom(string _roomName)
	{
		if(inRoom) {
			return false;
		}
		inRoom = true;
		isMasterClient = true;
		player = new PhotonPlayer(1);
		EngineLoop.Broadcast("OnJoinedRoom");
		return true;
	}

	/// <summary>
	/// Destroys the room's networked objects here, as PUN does on leaving; refused while in no room.
	/// </summary>
	public static bool LeaveRoom()
	{
		if(!inRoom) {
			return false;
		}
		foreach(GameObject gameObject in networkObjects.ToArray()) {
			Object.Destroy(gameObject);
		}
		networkObjects.Clear();
		receivedGroups.Clear();
		inRoom = false;
		isMasterClient = false;
		EngineLoop.Broadcast("OnLeftRoom");
		return true;
	}

	public static GameObject Instantiate(string _prefabName, Vector3 _position, Quaternion _rotation, byte _group, object[] _data)
	{
		return Spawn(_prefabName, _position, _rotation, _group, _data, player);
	}

	public static GameObject InstantiateSceneObject(string _prefabName, Vector3 _position, Quaternion _rotation, byte _group, object[] _data)
	{
		return isMasterClient ? Spawn(_prefabName, _position, _rotation, _group, _data, null) : null;
	}

	internal static GameObject Spawn(string _prefabName, Vector3 _position, Quaternion _rotation, byte _group, object[] _data, PhotonPlayer _owner)
	{
		GameObject gameObject = UnityEngine.Object.Clone((GameObject)Resources.Load(_prefabName), _position, _rotation, null, copy => {
			PhotonView view = copy.GetComponent<PhotonView>();
			view.owner = _owner;
			view.group = _group;
			view.instantiationData = _data;
		});
		networkObjects.Add(gameObject);
		return gameObject;
	}

	public static void Destroy(GameObject _gameObject)
	{
		networkObjects.Remove(_gameObject);
		Object.Destroy(_gameObject);
	}

	internal static void DestroyPlayerObjects(PhotonPlayer _owner)
	{
		foreach(GameObject gameObject in networkObjects.ToArray()) {
			if(gameObject.GetComponent<PhotonView>().owner == _owner) {
				Destroy(gameObject);
			}
		}
	}

	/// <summary>
	/// Keeps what was sent for the server side (PhotonServer.sent).
	/// </summary>
	public static bool RaiseEvent(byte _eventCode, object _eventContent, bool _sendReliable, RaiseEventOptions _options)
	{
		PhotonServer.sent.Add(new PhotonServer.SentEvent { code = _eventCode, content = _eventContent, options = _options ?? new RaiseEventOptions() });
		return inRoom;
	}

	public static void SendOutgoingCommands()
	{
	}

	/// <summary>
	/// Starts receiving the events of the groups in _enableGroups and stops those in _disableGroups.
	/// Group 0 is always received.
	/// </summary>
	public static void SetReceivingEnabled(int[] _enableGroups, int[] _disableGroups)
	{
		foreach(int group in _disableGroups ?? new int[0]) {
			receivedGroups.Remove(group);
		}
		foreach(int group in _enableGroups ?? new int[0]) {
			receivedGroups.Add(group);
		}
	}

	internal static void Reset()
	{
		OnEventCall = null;
		networkObjects.Clear();
		receivedGroups.Clear();
		connected = inRoom = isMasterClient = false;
		player = new PhotonPlayer(-1);
		PhotonServer.sent.Clear();
		PhotonServer.nextActorId = 2;
	}
}
