using UnityEngine;

/// <summary>
/// A pooled sound: it plays its source and goes back to the pool when the clip is done.
/// </summary>
public class AudioObject : MonoBehaviour {

	public SoundFX sound;

	private AudioSource audioSource;

	private void Awake() {

		audioSource = GetComponent<AudioSource>();
	}

	public void Play() {

		audioSource.Play();
	}

	public void Stop(bool _returnToPool) {

		audioSource.Stop();

		if(_returnToPool) {

			Manager.instance.poolManager.Return(gameObject);
		}
	}

	private void Update() {

		if(!audioSource.isPlaying) {

			Stop(true);
		}
	}
}
