// Stand-in for Unity's built-in components and assets (camera, renderers, particles, 2D physics bodies and
// colliders, audio, mixer): a plain stand-in keeping their state. Audio plays by the clock: a source plays
// until Stop, Pause or its clip's length has passed. Colliders are brought into contact by EngineLoop.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		/// <summary>
		/// The active camera tagged MainCamera.
		/// </summary>
		public static Camera main {
			get {
				foreach(GameObject gameObject in EngineLoop.objects) {
					if(!gameObject.destroyed && gameObject.tag == "MainCamera" && gameObject.activeInHierarchy) {
						return gameObject.GetComponent<Camera>();
					}
				}
				return null;
			}
		}

		private float UnitsPerPixel { get { return orthographicSize * 2 / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 _position)
		{
			Vector3 center = transform.position;
			return new Vector3(center.x + (_position.x - Screen.width / 2f) * UnitsPerPixel, center.y + (_position.y - Screen.height / 2f) * UnitsPerPixel, center.z + _position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 _position)
		{
			Vector3 center = transform.position;
			return new Vector3((_position.x - center.x) / UnitsPerPixel + Screen.width / 2f, (_position.y - center.y) / UnitsPerPixel + Screen.height / 2f, _position.z - center.z);
		}
	}

	public class Material : Object
	{
	}

	public class Renderer : Component
	{
		public string sortingLayerName = "Default";
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
	}

	public class ParticleSystem : Component
	{
		public float startSize = 1f;
	}

	public enum RigidbodyConstraints2D
	{
		None = 0,
		FreezePosition = 3
	}

	public class Rigidbody2D : Component
	{
		public RigidbodyConstraints2D constraints;
		public bool isKinematic;
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
	}

	public class Collision2D
	{
		public GameObject gameObject { get; private set; }

		internal Collision2D(Collider2D _other)
		{
			gameObject = _other.gameObject;
		}
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		/// <summary>
		/// The stand-in's own: a silent clip of the given length in seconds.
		/// </summary>
		public AudioClip(string _name, float _length)
		{
			name = _name;
			length = _length;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;

		private bool playing;
		private double startTime;
		private double pauseTime = -1;

		public bool isPlaying {
			get { return playing && pauseTime < 0 && clip != null && (loop || Time.timeExact - startTime < clip.length); }
		}

		public void Play()
		{
			playing = true;
			startTime = Time.timeExact;
			pauseTime = -1;
		}

		public void Pause()
		{
			if(playing && pauseTime < 0) {
				pauseTime = Time.timeExact;
			}
		}

		public void UnPause()
		{
			if(pauseTime >= 0) {
				startTime += Time.timeExact - pauseTime;
				pauseTime = -1;
			}
		}

		public void Stop()
		{
			playing = false;
			pauseTime = -1;
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		private readonly List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();

		/// <summary>
		/// The stand-in's own: the snapshot last transitioned to.
		/// </summary>
		public AudioMixerSnapshot currentSnapshot;

		/// <summary>
		/// The stand-in's own: a mixer with these snapshots, the first one current.
		/// </summary>
		public AudioMixer(params string[] _snapshots)
		{
			foreach(string snapshot in _snapshots) {
				snapshots.Add(new AudioMixerSnapshot(this, snapshot));
			}
			currentSnapshot = snapshots[0];
		}

		public AudioMixerSnapshot FindSnapshot(string _name)
		{
			return snapshots.Find(snapshot => snapshot.name == _name);
		}

		public bool SetFloat(string _name, float _value)
		{
			parameters[_name] = _value;
			return true;
		}

		public bool GetFloat(string _name, out float _value)
		{
			return parameters.TryGetValue(_name, out _value);
		}
	}

	public class AudioMixerSnapshot : Object
	{
		private readonly AudioMixer audioMixer;

		internal AudioMixerSnapshot(AudioMixer _audioMixer, string _name)
		{
			audioMixer = _audioMixer;
			name = _name;
		}

		public void TransitionTo(float _timeToReach)
		{
			audioMixer.currentSnapshot = this;
		}
	}
}
