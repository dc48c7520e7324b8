/*
 * Keeps one persistent audio player for the program: background music, a pool of one-shot effect
 * sources and a looping boost sound, each routed to a mixer group. The mixer stores volumes as
 * decibel attenuation, and the three properties expose them as linear 0–1 values. In game-music
 * mode a coroutine starts a new random track after each one ends. On a networked server instance,
 * music and effects are skipped.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.Audio;

using Snart;

namespace FIX.Zendano {
	public class SoundManager : MonoBehaviour {
		public static class MixerKey {
			public static readonly string MasterVolume = "MasterVolume";
			public static readonly string SFXVolume = "SFXVolume";
			public static readonly string BGMVolume = "BGMVolume";
		}
        
		/// <summary>
		/// Set by the first instance to wake. Any later instance destroys its own object, so the
		/// first one survives scene loads.
		/// </summary>
		public static SoundManager Instance;
        
		public AudioMixer MainMixer;
		public AudioMixerGroup MasterMixerGroup;
		public AudioMixerGroup SFXMixerGroup;
		public AudioMixerGroup BGMMixerGroup;
        
		public AudioClipMap ClipMap;

		public bool isBoostSoundActivation;
        
		protected AudioSource __BGMSource;
		protected AudioSource[] __SFXSources;
		protected AudioSource __BoostSource;

		protected Coroutine __gameBGMChangerHandle;
		
		public float TrackChangeSilence = 4f;
        
		void Awake() {
			if(SoundManager.Instance != null) {
				GameObject.Destroy(this.gameObject);
				return;
			} else {
				SoundManager.Instance = this;
				GameObject.DontDestroyOnLoad(this.gameObject);
			}
			this.__BGMSource = this.gameObject.AddComponent<AudioSource>();
			this.__BGMSource.outputAudioMixerGroup = this.BGMMixerGroup;
			// Create SFX source pool
			this.__SFXSources = new AudioSource[10];
			// Ten sources means at most ten effects overlap; PlaySFX drops a request when all of
			// them are busy.
			for(int i = 0; i < this.__SFXSources.Length; i++) {
				this.__SFXSources[i] = this.gameObject.AddComponent<AudioSource>();
				this.__SFXSources[i].outputAudioMixerGroup = this.SFXMixerGroup;
			}
			// Create Boost SFX source
			this.__BoostSource = this.gameObject.AddComponent<AudioSource>();
			this.__BoostSource.outputAudioMixerGroup = this.SFXMixerGroup;
			this.__BoostSource.clip = this.ClipMap.SFX_Boost;
			this.__BoostSource.loop = true;
			this.__BoostSource.volume = 0.4f;
		}

		void Start() {
			this.MasterVolume = (float)AppSettings.MasterVolume;
			this.SFXVolume = (float)AppSettings.SFXVolume;
			this.BGMVolume = (float)AppSettings.BGMVolume;

			this.PlayBGM(EBGMType.Start);
		}
        
		public float MasterVolume {
			get {
				float v = float.NaN;
				this.MainMixer.GetFloat(SoundManager.MixerKey.MasterVolume, out v);
				return __fromAttenuation__(v);
			}
			set {
				this.MainMixer.SetFloat(SoundManager.MixerKey.MasterVolume, __toAttenuation__(value));
			}
		}
        
		public float SFXVolume {
			get {
				float v = float.NaN;
				this.MainMixer.GetFloat(SoundManager.MixerKey.SFXVolume, out v);
				return __fromAttenuation__(v);
			}
			set {
				this.MainMixer.SetFloat(SoundManager.MixerKey.SFXVolume, __toAttenuation__(value));
			}
		}
		
		public float BGMVolume {
			get {
				float v = float.NaN;
				this.MainMixer.GetFloat(SoundManager.MixerKey.BGMVolume, out v);
				return __fromAttenuation__(v);
			}
			set {
				this.MainMixer.SetFloat(SoundManager.MixerKey.BGMVolume, __toAttenuation__(value));
			}
		}
        
		public void PlayBGM(EBGMType bgmType) {
			if(NetworkManagerController.IsServer) { return; }
			// Stopping first also ends any track-changer coroutine, so replaying or switching
			// music never leaves two changers running.
			this.StopBGM();
			switch(bgmType) {
				case EBGMType.Start :
					this.__BGMSource.clip = this.ClipMap.BGM_StartScene;
					this.__BGMSource.loop = true;
					break;
				case EBGMType.Game :
					this.__pickGameBGM();
					this.__gameBGMChangerHandle = this.StartCoroutine(this.__gameBGMChangerCoroutine());
					// Game tracks don't loop, so each one ends and the changer coroutine picks the
					// next.
					this.__BGMSource.loop = false;
					break;
			}
			this.__BGMSource.Play();
		}

		public void StopBGM() {
			this.__BGMSource.Stop();
			if(this.__gameBGMChangerHandle != null) {
				this.StopCoroutine(this.__gameBGMChangerHandle);
				this.__gameBGMChangerHandle = null;
			}
		}
        
		public void BeginBoostSFX() {
			this.__BoostSource.Play();
			this.isBoostSoundActivation = true;
		}
		
		public void EndBoostSFX() {
			this.__BoostSource.Stop();
			this.isBoostSoundActivation = false;
		}
		
		public void PlaySFX(ESFXType sfxType, float pitch = 0, float volume = 1) {
			AudioSource source = null;
			if(NetworkManagerController.IsServer) { return; }
			// Find idle source
			foreach(AudioSource s in this.__SFXSources) {
				if(!s.isPlaying) {
					source = s;
					break;
				}
			}
			if(source != null) {
				AudioClip clip = this.ClipMap.GetSFXClip(sfxType);
				if(clip == null) {
					Debug.LogWarning("No audio clip for sfx: " + sfxType);
				}
				source.clip = clip;
				source.volume = volume;
				// A pitch of 0 means a random pitch between 0.9 and 1.1, so repeated sounds differ
				// slightly.
				source.pitch = pitch == 0 ? UnityEngine.Random.Range(0.9f, 1.1f) : pitch;
				source.Play();
			}
		}
		
		protected void __pickGameBGM() {
			// Random.Range with int bounds excludes the upper one, so any index of BGM_GameScene
			// can be picked, repeats included.
			this.__BGMSource.clip = this.ClipMap.BGM_GameScene[UnityEngine.Random.Range(0, this.ClipMap.BGM_GameScene.Length)];
		}

		/// <summary>
		/// Checks once a second. After a track stops, it waits TrackChangeSilence seconds and
		/// starts a new track only if nothing else started meanwhile. With the default of 4, the
		/// gap is about 4 to 5 s.
		/// </summary>
		protected IEnumerator __gameBGMChangerCoroutine() {
			while(true) {
				yield return new WaitForSeconds(1f);
				if(!this.__BGMSource.isPlaying) {
					yield return new WaitForSeconds(this.TrackChangeSilence);
					if(!this.__BGMSource.isPlaying) {
						this.__pickGameBGM();
						this.__BGMSource.Play();
					}
				}
			}
		}
		
		/// <summary>
		/// Decibels back to a linear level: -6.02 dB gives 10^(-0.301), about 0.5, and -80 dB gives
		/// 0.0001, so a volume set to 0 reads back as 0.0001.
		/// </summary>
		protected static float __fromAttenuation__(float x) {
			return (float)SnartMath.Clamp(0d, 1d, Math.Pow(10d, x / 20f));
		}

		/// <summary>
		/// Linear level to decibels, held to -80..0: 0.5 gives about -6.02 dB and 1 gives 0. An
		/// input of 0 gives negative infinity, which ends up at -80.
		/// </summary>
		protected static float __toAttenuation__(float x) {
			return (float)SnartMath.Clamp(-80d, 0d, Math.Log10(x) * 20d);
		}
	}
}
