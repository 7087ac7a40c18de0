// Stand-in for the Unity engine's player loop: a plain stand-in. EngineLoop itself is the stand-in's own:
// the host or a test runs one frame with Step and clears the scene and the stand-ins' statics with Reset.
// A frame runs Start, the contacts, Update, the coroutines and LateUpdate, in Unity's order. Contacts need
// no physics: two enabled circle colliders on active objects, one of them under a Rigidbody2D, touch when
// their centres are closer than the sum of their scaled radii, unless both hang under the same body.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float _seconds)
		{
			seconds = _seconds;
		}
	}

	/// <summary>
	/// The stand-ins' own behaviour that runs a plug-in's work each frame, as the plug-ins' own objects do.
	/// </summary>
	internal class Ticker : MonoBehaviour
	{
		private Action tick;

		internal static Ticker Create(string _name, Action _tick)
		{
			Ticker ticker = new GameObject(_name).AddComponent<Ticker>();
			ticker.tick = _tick;
			return ticker;
		}

		internal bool IsGone { get { return gameObject.destroyed; } }

		private void Update()
		{
			tick();
		}
	}

	public static class EngineLoop
	{
		private class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator routine;
			public string name;
			public int frame;
			public double time;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		private static readonly List<Routine> routines = new List<Routine>();
		private static HashSet<Tuple<Collider2D, Collider2D>> contacts = new HashSet<Tuple<Collider2D, Collider2D>>();
		private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		/// <summary>
		/// Runs one frame of _deltaTime seconds.
		/// </summary>
		public static void Step(float _deltaTime)
		{
			objects.RemoveAll(gameObject => gameObject.destroyed);
			Time.deltaTime = _deltaTime;
			Time.timeExact += _deltaTime;
			Time.frameCount++;
			foreach(MonoBehaviour behaviour in Behaviours()) {
				if(!behaviour.started && IsLive(behaviour)) {
					behaviour.started = true;
					Send(behaviour, "Start");
				}
			}
			Contacts();
			Call("Update");
			foreach(Routine routine in routines.ToArray()) {
				if(routines.Contains(routine) && Time.frameCount >= routine.frame && Time.timeExact + 1E-06 >= routine.time) {
					Advance(routine);
				}
			}
			Call("LateUpdate");
			Input.EndFrame();
		}

		/// <summary>
		/// Disables and destroys every object and clears the engine's and the stand-ins' statics.
		/// </summary>
		public static void Reset()
		{
			foreach(GameObject gameObject in objects.ToArray()) {
				if(gameObject.transform.parent == null) {
					Object.Destroy(gameObject);
				}
			}
			objects.Clear();
			routines.Clear();
			contacts.Clear();
			Time.timeExact = 0;
			Time.deltaTime = 0;
			Time.frameCount = 0;
			Random.InitState(0);
			Input.Reset();
			Application.platform = RuntimePlatform.Android;
			PlayerPrefs.Reset();
			Resources.assets.Clear();
			Social.Active = null;
			PhotonNetwork.Reset();
			LeanTween.Reset();
			TouchKit.removeAllGestureRecognizers();
			InControl.InputManager.Reset();
			Heyzap.HZInterstitialAd.Reset();
			Prime31.FlurryAnalytics.Reset();
			GooglePlayGames.PlayGamesPlatform.Reset();
			Billing.BillingService.Reset();
		}

		private static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> result = new List<MonoBehaviour>();
			foreach(GameObject gameObject in objects.ToArray()) {
				if(!gameObject.destroyed && gameObject.activeInHierarchy) {
					foreach(Component component in gameObject.components) {
						if(component is MonoBehaviour && ((MonoBehaviour)component).enabled) {
							result.Add((MonoBehaviour)component);
						}
					}
				}
			}
			return result;
		}

		private static bool IsLive(MonoBehaviour _behaviour)
		{
			return _behaviour.enabled && !_behaviour.gameObject.destroyed && _behaviour.gameObject.activeInHierarchy;
		}

		private static void Call(string _method)
		{
			foreach(MonoBehaviour behaviour in Behaviours()) {
				if(behaviour.started && IsLive(behaviour)) {
					Send(behaviour, _method);
				}
			}
		}

		/// <summary>
		/// Calls the method of that name on every active behaviour that has it, as PUN's callbacks are sent.
		/// </summary>
		internal static void Broadcast(string _method, params object[] _arguments)
		{
			foreach(MonoBehaviour behaviour in Behaviours()) {
				if(IsLive(behaviour)) {
					Send(behaviour, _method, _arguments);
				}
			}
		}

		internal static MethodInfo FindMethod(Type _type, string _name, int _parameters)
		{
			string key = _type.FullName + ":" + _name + ":" + _parameters;
			MethodInfo result;
			if(!methods.TryGetValue(key, out result)) {
				for(Type type = _type; type != null && result == null; type = type.BaseType) {
					foreach(MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if(method.Name == _name && method.GetParameters().Length == _parameters) {
							result = method;
						}
					}
				}
				methods[key] = result;
			}
			return result;
		}

		/// <summary>
		/// Calls a method of the component by name, whatever its visibility, as Unity calls its messages.
		/// </summary>
		internal static object Send(Component _component, string _method, params object[] _arguments)
		{
			MethodInfo method = FindMethod(_component.GetType(), _method, _arguments.Length);
			if(method == null) {
				return null;
			}
			try {
				return method.Invoke(_component, _arguments);
			} catch(TargetInvocationException exception) {
				ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
				throw;
			}
		}

		internal static void Wake(Component _component)
		{
			if(!_component.awoken) {
				_component.awoken = true;
				Send(_component, "Awake");
			}
			if(!(_component is Behaviour) || ((Behaviour)_component).enabled) {
				Send(_component, "OnEnable");
			}
		}

		/// <summary>
		/// Wakes or enables, or disables, the components of an object whose activeInHierarchy changed, and
		/// of its children that are active themselves. A deactivated object's coroutines stop.
		/// </summary>
		internal static void ActivationChanged(GameObject _gameObject, bool _active)
		{
			if(_gameObject.destroyed) {
				return;
			}
			foreach(Component component in _gameObject.components.ToArray()) {
				if(_active) {
					Wake(component);
				} else if(component.awoken && (!(component is Behaviour) || ((Behaviour)component).enabled)) {
					Send(component, "OnDisable");
				}
			}
			if(!_active) {
				routines.RemoveAll(routine => routine.owner.gameObject == _gameObject);
			}
			List<Transform> children = new List<Transform>();
			foreach(Transform child in _gameObject.transform) {
				children.Add(child);
			}
			foreach(Transform child in children) {
				if(child.gameObject.activeSelf) {
					ActivationChanged(child.gameObject, _active);
				}
			}
		}

		internal static void StartCoroutine(MonoBehaviour _owner, IEnumerator _routine, string _name)
		{
			if(!_owner.gameObject.activeInHierarchy) {
				Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + _owner.name + "' is inactive!");
				return;
			}
			Routine routine = new Routine { owner = _owner, routine = _routine, name = _name };
			routines.Add(routine);
			Advance(routine);
		}

		internal static void StopCoroutines(MonoBehaviour _owner, string _name)
		{
			routines.RemoveAll(routine => routine.owner == _owner && routine.name == _name);
		}

		private static void Advance(Routine _routine)
		{
			if(!_routine.routine.MoveNext()) {
				routines.Remove(_routine);
				return;
			}
			WaitForSeconds wait = _routine.routine.Current as WaitForSeconds;
			_routine.frame = Time.frameCount + 1;
			_routine.time = wait == null ? 0 : Time.timeExact + wait.seconds;
		}

		private static Rigidbody2D BodyOf(Transform _transform)
		{
			for(; _transform != null; _transform = _transform.parent) {
				Rigidbody2D body = _transform.GetComponent<Rigidbody2D>();
				if(body != null) {
					return body;
				}
			}
			return null;
		}

		private static void Contacts()
		{
			List<CircleCollider2D> colliders = new List<CircleCollider2D>();
			foreach(GameObject gameObject in objects) {
				CircleCollider2D collider = gameObject.GetComponent<CircleCollider2D>();
				if(collider != null && collider.enabled && !gameObject.destroyed && gameObject.activeInHierarchy) {
					colliders.Add(collider);
				}
			}
			int count = colliders.Count;
			Rigidbody2D[] bodies = new Rigidbody2D[count];
			Vector2[] centres = new Vector2[count];
			float[] radii = new float[count];
			for(int i = 0; i < count; i++) {
				bodies[i] = BodyOf(colliders[i].transform);
				centres[i] = colliders[i].transform.position;
				radii[i] = colliders[i].radius * Math.Abs(colliders[i].transform.lossyScale.x);
			}
			HashSet<Tuple<Collider2D, Collider2D>> touching = new HashSet<Tuple<Collider2D, Collider2D>>();
			for(int i = 0; i < count; i++) {
				for(int j = 0; j < count && bodies[i] != null; j++) {
					if(j != i && bodies[j] != bodies[i] && (bodies[j] == null || j > i) && Vector2.Distance(centres[i], centres[j]) < radii[i] + radii[j]) {
						touching.Add(Tuple.Create<Collider2D, Collider2D>(colliders[i], colliders[j]));
					}
				}
			}
			HashSet<Tuple<Collider2D, Collider2D>> previous = contacts;
			contacts = touching;
			foreach(Tuple<Collider2D, Collider2D> pair in touching) {
				bool entered = !previous.Contains(pair);
				if(pair.Item1.isTrigger || pair.Item2.isTrigger) {
					SendContact(pair.Item1, entered ? "OnTriggerEnter2D" : "OnTriggerStay2D", pair.Item2);
					SendContact(pair.Item2, entered ? "OnTriggerEnter2D" : "OnTriggerStay2D", pair.Item1);
				} else {
					SendContact(pair.Item1, entered ? "OnCollisionEnter2D" : "OnCollisionStay2D", new Collision2D(pair.Item2));
					SendContact(pair.Item2, entered ? "OnCollisionEnter2D" : "OnCollisionStay2D", new Collision2D(pair.Item1));
				}
			}
		}

		private static void SendContact(Collider2D _receiver, string _method, object _other)
		{
			if(_receiver.gameObject.activeInHierarchy) {
				foreach(Component component in _receiver.gameObject.components.ToArray()) {
					if(component is MonoBehaviour) {
						Send(component, _method, _other);
					}
				}
			}
		}
	}
}
