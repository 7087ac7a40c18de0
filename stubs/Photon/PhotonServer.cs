// Stand-in for the Photon game server and the other clients in the room (the stand-in's own API): the host
// or a test plays the other players through it.
using System.Collections.Generic;
using UnityEngine;

public static class PhotonServer
{
	public class SentEvent
	{
		public byte code;
		public object content;
		public RaiseEventOptions options;
	}

	/// <summary>
	/// Every event this client raised, in order.
	/// </summary>
	public static readonly List<SentEvent> sent = new List<SentEvent>();
	internal static int nextActorId = 2;

	/// <summary>
	/// Another client joins the room.
	/// </summary>
	public static PhotonPlayer AddActor()
	{
		PhotonPlayer actor = new PhotonPlayer(nextActorId++);
		EngineLoop.Broadcast("OnPhotonPlayerConnected", actor);
		return actor;
	}

	/// <summary>
	/// The actor's PhotonNetwork.Instantiate, as it reaches this client.
	/// </summary>
	public static GameObject Instantiate(PhotonPlayer _actor, string _prefabName, Vector3 _position, Quaternion _rotation, object[] _data)
	{
		return PhotonNetwork.Spawn(_prefabName, _position, _rotation, 0, _data, _actor);
	}

	/// <summary>
	/// An event the actor raised to an interest group; this client gets it only if it receives that group.
	/// </summary>
	public static void Deliver(PhotonPlayer _actor, byte _eventCode, object _content, int _group = 0)
	{
		if((_group == 0 || PhotonNetwork.receivedGroups.Contains(_group)) && PhotonNetwork.OnEventCall != null) {
			PhotonNetwork.OnEventCall(_eventCode, _content, _actor.ID);
		}
	}

	/// <summary>
	/// The actor disconnects: its objects are destroyed, then the clients are told.
	/// </summary>
	public static void RemoveActor(PhotonPlayer _actor)
	{
		PhotonNetwork.DestroyPlayerObjects(_actor);
		EngineLoop.Broadcast("OnPhotonPlayerDisconnected", _actor);
	}
}
