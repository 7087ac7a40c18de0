/*
 * Owns the game's music and sound effects and the player's on/off choices for each. On first run,
 * Start saves both settings as on; on later runs it loads them and pushes them to the UI. Music
 * has a main menu track and an in-game track, and activeMusic records which one is playing. Fades
 * move an exposed mixer parameter, and a crossfade is a fade-out whose completion handler stops
 * the old track and starts the queued one. Power-up effects switch between mixer snapshots, and
 * the boost loop fades out instead of stopping at once.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour {
	
	public AudioMixer audioMixer;
	/// <summary>
	/// Snapshots are found by name in Awake, so the mixer asset must contain "Normal", "Lowpassed"
	/// and "Lowpassed Low".
	/// </summary>
	private AudioMixerSnapshot audioMixerSnapshopNormal;
	private AudioMixerSnapshot audioMixerSnapshopLowpassed;
	private AudioMixerSnapshot audioMixerSnapshopLowpassedLow;

	/// <summary>
	/// In decibels; -80 dB is the mixer's silent floor and the start or end point of every music
	/// fade.
	/// </summary>
	private float volumeMin = -80.0f;
	private float volumeMax;

	private bool music;
	private bool sounds;

	[Header("Music")]
	public AudioSource musicMainMenu;
	public AudioSource musicIngame;

	/// <summary>
	/// Set by the PlayMusic overloads and reset to None by StopMusic; the parameterless pause and
	/// unpause calls act on whichever track this names.
	/// </summary>
	private Music activeMusic;
	/// <summary>
	/// The track queued by CrossfadeMusic and started when the fade-out completes.
	/// </summary>
	private Music crossfadeMusic;

	[Header("FX, UI")]
	public AudioSource soundfxButtonClick;
	public AudioSource soundfxButtonBackClick;
	public AudioSource soundfxSliderFocusedObject;
	
	[Header("FX, Ingame")]
	public AudioSource soundfxBoost;
	/// <summary>
	/// The boost volume set in the editor, restored on each play because StopSoundFx fades the
	/// source down to 0.
	/// </summary>
	private float soundfxBoostVolume;
	
	public AudioSource soundfxLevelUp;
	public AudioSource soundfxCameraShutter;
	public AudioSource soundfxNewHighscore;
	
	[Header("FX, Swimmer eaten")]
	public AudioSource soundfxSwimmerEaten1;
	public AudioSource soundfxSwimmerEaten2;
	public AudioSource soundfxSwimmerEaten3;
	public AudioSource soundfxSwimmerEaten4;
	public AudioSource soundfxSwimmerEaten5;
	public AudioSource soundfxSwimmerEaten6;
	public AudioSource soundfxSwimmerEaten7;
	private AudioSource activeSwimmerEatenSoundFX;
	
	[Header("FX, Powerup")]
	public AudioSource soundfxPowerupPickup;
	public AudioSource soundfxPowerupRoulette;
	public AudioSource soundfxPowerupSelected;
	public AudioSource soundfxPowerupActivatedWave;

	private void Awake() {

		// Snapshots and the boost volume are read only when a mixer is assigned.
		if(audioMixer != null) {

			audioMixerSnapshopNormal = audioMixer.FindSnapshot("Normal");
			audioMixerSnapshopLowpassed = audioMixer.FindSnapshot("Lowpassed");
			audioMixerSnapshopLowpassedLow = audioMixer.FindSnapshot("Lowpassed Low");

			soundfxBoostVolume = soundfxBoost.volume;
		}

		// A clip found in Resources replaces the one assigned in the editor; if none is found, the
		// editor clip stays.
		AudioClip tempAudioClip = Resources.Load("Main Menu Music") as AudioClip;
		if(tempAudioClip != null) {

			musicMainMenu.clip = tempAudioClip;
		}

		tempAudioClip = Resources.Load("Ingame Ocean") as AudioClip;
		if(tempAudioClip != null) {
			
			musicIngame.clip = tempAudioClip;
		}
	}
	
	public void ToggleMusic() {

		// The new value is saved and sent to the UI before playback changes. Turning music on
		// always starts the main menu track, wherever it is called from.
		music = !music;
		Manager.instance.storageManager.SaveBool("settingsMusic", music);

		Manager.instance.uiManager.SetMusic(music);

		if(music) {

			PlayMusic(Music.MainMenu);

		} else {

			StopMusic(Music.MainMenu);
		}
	}

	public void ToggleSounds() {

		sounds = !sounds;
		Manager.instance.storageManager.SaveBool("settingsSounds", sounds);
		
		Manager.instance.uiManager.SetSounds(sounds);
	}

	public bool GetMusic() {

		return music;
	}

	public bool GetSounds() {

		return sounds;
	}

	private void Start() {

		if(!Manager.instance.storageManager.HasBool("settingsMusic")) {

			Manager.instance.storageManager.SaveBool("settingsMusic", true);
			music = true;
			
		} else {
			
			music = Manager.instance.storageManager.LoadBool("settingsMusic");
		}
		
		Manager.instance.uiManager.SetMusic(music);

		if(!Manager.instance.storageManager.HasBool("settingsSounds")) {
			
			Manager.instance.storageManager.SaveBool("settingsSounds", true);
			sounds = true;

		} else {
			
			sounds = Manager.instance.storageManager.LoadBool("settingsSounds");
		}
		
		Manager.instance.uiManager.SetSounds(sounds);
	}

	public void EnableMusic() {
		
	}

	public void DisableMusic() {
		
		music = false;
		Manager.instance.storageManager.SaveBool("settingsMusic", false);

		StopMusic(Music.MainMenu);
		StopMusic(Music.Ingame);
	}

	public void PlayMusic(Music _music) {

		// This overload handles only Music.MainMenu; other values do nothing.
		if(music && _music == Music.MainMenu && musicMainMenu != null) {
			
			musicMainMenu.Play();
			activeMusic = Music.MainMenu;
		}
	}

	public void PlayMusic(Music _music, int _fadeInTime) {

		if(music) {

			if(_music == Music.MainMenu && musicMainMenu != null) {
				
				musicMainMenu.Play();
				activeMusic = Music.MainMenu;
			}

			if(_music == Music.Ingame && musicIngame != null) {
				
				musicIngame.Play();
				activeMusic = Music.Ingame;
			}

			// The fade time is a whole number of seconds. A track started with 0 plays at the
			// mixer's current musicVolume, which may still be where an earlier fade left it.
			if(_fadeInTime > 0) {

				FadeInMusic(_fadeInTime);
			}
		}
	}

	public void PauseMusic(Music _music = Music.None) {

		// With None, this pauses the tracked active music; with an explicit value, only MainMenu
		// is handled.
		if(_music == Music.None) {

			if(activeMusic == Music.MainMenu && musicMainMenu != null) {

				musicMainMenu.Pause();

			} else if(activeMusic == Music.Ingame && musicIngame != null) {

				musicIngame.Pause();
			}

		} else {

			if(_music == Music.MainMenu && musicMainMenu != null) {
				
				musicMainMenu.Pause();
			}
		}
	}

	public void UnpauseMusic(Music _music = Music.None) {

		if(_music == Music.None) {

			if(activeMusic == Music.MainMenu && musicMainMenu != null) {

				musicMainMenu.UnPause();

			} else if(activeMusic == Music.Ingame && musicIngame != null) {

				musicIngame.UnPause();
			}

		} else {

			if(_music == Music.MainMenu && musicMainMenu != null) {
				
				musicMainMenu.UnPause();
			}
		}
	}

	public void StopMusic(Music _music) {

		if(_music == Music.MainMenu && musicMainMenu != null) {
			
			musicMainMenu.Stop();
		}

		if(_music == Music.Ingame && musicIngame != null) {
			
			musicIngame.Stop();
		}

		// activeMusic becomes None whichever track was named, even one that was not playing.
		activeMusic = Music.None;
	}

	public void FadeInMusic(float _time = 2.0f) {

		LeanTween.value(this.gameObject, volumeMin, volumeMax, _time).setOnUpdate(OnUpdateMusicVolume);
	}

	public void FadeOutMusic(float _time = 2.0f) {

		LeanTween.value(this.gameObject, volumeMax, volumeMin, _time).setOnUpdate(OnUpdateMusicVolume).setOnComplete(OnUpdateMusicVolumeCompleted);
	}

	private void OnUpdateMusicVolume(float _value) {

		// "musicVolume" must be an exposed parameter on the mixer.
		audioMixer.SetFloat("musicVolume", _value);
	}

	private void OnUpdateMusicVolumeCompleted() {

		// After a crossfade's fade-out, the old track stops and the queued track starts with a
		// 1-second fade-in. For example, CrossfadeMusic(Music.Ingame) while the menu plays gives 1
		// s down, a stop, then 1 s up. crossfadeMusic keeps its value afterwards.
		if(activeMusic != Music.None) {

			StopMusic(activeMusic);

			if(crossfadeMusic != Music.None) {

				PlayMusic(crossfadeMusic, 1);
			}
		}
	}

	public void CrossfadeMusic(Music _newMusic) {

		if(music) {

			// With nothing active, nothing is queued and no fade runs, so the new track does not
			// start.
			if(activeMusic != Music.None) {

				crossfadeMusic = _newMusic;
				FadeOutMusic(1.0f);
			}
		}
	}

	public bool IsSoundFXPlaying(SoundFX _soundFX) {
		
		// Only Boost is tracked; every other value returns false.
		if(_soundFX == SoundFX.Boost && soundfxBoost.isPlaying == true) {
			
			return true;
		}

		return false;
	}

	public void PlaySoundFx(SoundFX _soundFX) {

		// When sounds are off, nothing is played, but StopSoundFx still works.
		if(sounds && _soundFX != SoundFX.None) {

			switch(_soundFX) {

				case SoundFX.ButtonClick:
					soundfxButtonClick.Play();
					break;

				case SoundFX.ButtonBackClick:
					soundfxButtonBackClick.Play();
					break;

				case SoundFX.SliderFocusedObject:
					soundfxSliderFocusedObject.Play();
					break;

				case SoundFX.CameraShutter:
					soundfxCameraShutter.Play();
					break;

				case SoundFX.LevelUp:
					soundfxLevelUp.Play();
					break;

				case SoundFX.NewHighscore:
					soundfxNewHighscore.Play();
					break;
					
				case SoundFX.Boost:
					if(!soundfxBoost.isPlaying) {
						
						// Cancels any fade-out still running, so its completion handler cannot
						// stop the new play, then restores the full volume.
						if(LeanTween.isTweening(soundfxBoost.gameObject)) {

							LeanTween.cancel(soundfxBoost.gameObject);
						}

						soundfxBoost.volume = soundfxBoostVolume;
						soundfxBoost.Play();
					}
					break;

				case SoundFX.PowerupPickup:
					soundfxPowerupPickup.Play();
					break;

				case SoundFX.PowerupRoulette:
					soundfxPowerupRoulette.Play();
					break;

				case SoundFX.PowerupSelected:
					soundfxPowerupSelected.Play();
					break;

				case SoundFX.PowerupActivatedAquarium:
					// This case switches to the low-pass snapshot over 0.25 s and plays no clip.
					audioMixerSnapshopLowpassedLow.TransitionTo(0.25f);
					break;

				case SoundFX.PowerupActivatedWave:
					audioMixerSnapshopLowpassed.TransitionTo(0.25f);
					soundfxPowerupActivatedWave.Play();
					break;
			}
		}
	}
	
	public void StopSoundFx(SoundFX _soundFX) {

		if(_soundFX == SoundFX.PowerupRoulette) {

			soundfxPowerupRoulette.Stop();

		} else if(_soundFX == SoundFX.Boost) {

			// A second stop during a fade is ignored, so tweens do not stack. The fade takes the
			// volume to 0 over 0.1 s; OnStoppedBoostVolume then stops the source.
			if(!LeanTween.isTweening(soundfxBoost.gameObject)) {

				LeanTween.value(soundfxBoost.gameObject, soundfxBoost.volume, 0.0f, 0.1f).setOnUpdate(OnUpdateBoostVolume).setOnComplete(OnStoppedBoostVolume);
			}

		} else if(_soundFX == SoundFX.PowerupActivatedWave) {

			soundfxPowerupActivatedWave.Stop();
			audioMixerSnapshopNormal.TransitionTo(0.25f);

		} else if(_soundFX == SoundFX.PowerupActivatedAquarium) {
			
			audioMixerSnapshopNormal.TransitionTo(0.25f);
		}
	}

	private void OnUpdateBoostVolume(float _value) {
		
		soundfxBoost.volume = _value;
	}

	private void OnStoppedBoostVolume() {
		
		soundfxBoost.volume = 0.0f;
		soundfxBoost.Stop();
	}

	public void StopGlobalSoundFX() {

		// Boost stops at once here, without the fade. The Aquarium call below moves the mixer back
		// to the Normal snapshot, which also ends the Wave low-pass.
		soundfxBoost.Stop();
		soundfxButtonBackClick.Stop();
		soundfxButtonClick.Stop();
		soundfxPowerupActivatedWave.Stop();
		StopSoundFx(SoundFX.PowerupActivatedAquarium);
		soundfxPowerupPickup.Stop();
		soundfxPowerupRoulette.Stop();
		soundfxPowerupSelected.Stop();
		soundfxSwimmerEaten1.Stop();
		soundfxSwimmerEaten2.Stop();
		soundfxSwimmerEaten3.Stop();
		soundfxSwimmerEaten4.Stop();
		soundfxSwimmerEaten5.Stop();
		soundfxSwimmerEaten6.Stop();
		soundfxSwimmerEaten7.Stop();
		soundfxCameraShutter.Stop();
		soundfxLevelUp.Stop();
	}

	public void PlaySoundFxSwimmerEaten() {
	
		if(sounds) {

			// The integer overload excludes its upper bound, so this returns 1 to 7 and each case
			// below is reachable.
			int randomInt = Random.Range(1, 8);
			
			switch(randomInt) {
				
			case 1:
				
				activeSwimmerEatenSoundFX = soundfxSwimmerEaten1;
				
				break;
				
			case 2:
				
				activeSwimmerEatenSoundFX = soundfxSwimmerEaten2;
				
				break;
				
			case 3:
				
				activeSwimmerEatenSoundFX = soundfxSwimmerEaten3;
				
				break;
				
			case 4:
				
				activeSwimmerEatenSoundFX = soundfxSwimmerEaten4;
				
				break;
			
			case 5:
				
				activeSwimmerEatenSoundFX = soundfxSwimmerEaten5;
				
				break;

			case 6:
				
				activeSwimmerEatenSoundFX = soundfxSwimmerEaten6;
				
				break;

			case 7:
				
				activeSwimmerEatenSoundFX = soundfxSwimmerEaten7;
				
				break;
			}
			
			activeSwimmerEatenSoundFX.Play();
		}
	}
}
