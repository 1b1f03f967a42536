/*
 * Plays background music and sound effects through three AudioSources. The sources sit on one
 * GameObject that is kept across scene loads and are shared through static fields. Each scene's
 * SoundManager becomes current in Awake and supplies the clips and the component that runs fade
 * coroutines; most static calls log an error and do nothing while no instance is current. Volume
 * is master times the BGM or SE level, clamped to 0..1. BGM can be an intro followed by a loop,
 * both scheduled on the audio DSP clock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public sealed class SoundManager : MonoBehaviour
{
	public const float DEFAULT_MASTER_VOLUNE = 1.00f;
	public const float DEFAULT_VOLUME_BGM = 0.30f;
	public const float DEFAULT_VOLUME_SE = 0.50f;
	
	/// <summary>
	/// PlaySE drops a request for the same clip if it comes within this gap of that clip's last
	/// start.
	/// </summary>
	private const float MULTIPLAY_GUARD_TIME = 0.05f; // 50ms
	
	public AudioClip defaultIntro;
	public AudioClip defaultBGM;
	public AudioClip selectSe;
	public AudioClip decideSe;
	public AudioClip cancelSe;
	public AudioClip noticeSe;
	public AudioClip screenshot;

	/// <summary>
	/// Created once by the first Awake, so later scenes reuse the same sources and their volumes.
	/// </summary>
	private static GameObject instance;
	private static AudioSource introSource;
	private static AudioSource bgmSource;
	private static AudioSource seSource;
	
	// 音量設定
	private static float masterVolume_ = DEFAULT_MASTER_VOLUNE;
	private static float volumeBGM_ = DEFAULT_VOLUME_BGM;
	private static float volumeSE_ = DEFAULT_VOLUME_SE;

	// 現在のシーンセットアップしたインスタンス
	private static SoundManager current;

	/// <summary>
	/// Sample position of the loop, recorded by SuspendDefaultBGM and restored by ResumeDefaultBGM.
	/// </summary>
	private int lastPlaybackTime;
	// 多重再生抑制用
	private Dictionary<AudioClip, float> playing = new Dictionary<AudioClip, float>();

	// 音量割合設定
	public static float masterVolume {
		get { return masterVolume_; }
		// Stores the clamped value and recomputes both source volumes. Master 0.5 with BGM 0.3 and
		// SE 0.5 gives 0.15 for intro and loop and 0.25 for effects. These setters write to the
		// static sources, so they need a prior Awake.
		set {
			if (masterVolume_ != value) {
				masterVolume_ = Mathf.Clamp01(value);
				introSource.volume = bgmSource.volume = Mathf.Clamp01(masterVolume_ * volumeBGM_);
				seSource.volume = Mathf.Clamp01(masterVolume_ * volumeSE_);
			}
		}
	}
	
	public static float volumeBGM {
		get { return volumeBGM_; }
		set {
			if (volumeBGM_ != value) {
				volumeBGM_ = Mathf.Clamp01(value);
				introSource.volume = bgmSource.volume = Mathf.Clamp01(masterVolume_ * volumeBGM_);
			}
		}
	}
	
	public static float volumeSE {
		get { return volumeSE_; }
		set {
			if (volumeSE_ != value) {
				volumeSE_ = Mathf.Clamp01(value);
				seSource.volume = Mathf.Clamp01(masterVolume_ * volumeSE_);
			}
		}
	}
	
	// 全音量を初期化
	public static void ResetVolume()
	{
		masterVolume_ = DEFAULT_MASTER_VOLUNE;
		// Assigns the defaults straight to the sources; this matches the product because the
		// default master level is 1.
		introSource.volume = bgmSource.volume = volumeBGM_ = DEFAULT_VOLUME_BGM;
		seSource.volume = volumeSE_ = DEFAULT_VOLUME_SE;
	}
	
	// 再生状態取得
	public static bool isPlayingBGM {
		get { return introSource.isPlaying || bgmSource.isPlaying; }
	}
	
	public static bool isPlayingSE {
		get { return seSource.isPlaying; }
	}
	
	// 初期化
	void Awake()
	{
		// Every instance becomes current, but only the first builds the persistent object. Saved
		// volumes are applied after the sources exist, because the setters write to them.
		current = this;
		
		// インスタンスを作ります
		if (instance == null) {
			instance = new GameObject("SoundInstance");
			instance.layer = gameObject.layer;
			DontDestroyOnLoad(instance);
			
			introSource = instance.AddComponent<AudioSource>();
			introSource.volume = DEFAULT_VOLUME_BGM;
			introSource.playOnAwake = false;
			
			bgmSource = instance.AddComponent<AudioSource>();
			bgmSource.volume = DEFAULT_VOLUME_BGM;
			bgmSource.playOnAwake = false;
			
			seSource = instance.AddComponent<AudioSource>();
			seSource.volume = DEFAULT_VOLUME_SE;
			seSource.playOnAwake = false;
			
			// 保存された音量を適用
			masterVolume = SaveData.masterVolume;
			volumeBGM = SaveData.volumeBGM;
			volumeSE = SaveData.volumeSE;
		}
	}
	
	void OnDestroy()
	{
		// Clears current only if it still points here, so a newer instance that has taken over is
		// left in place.
		if (current == this)
			current = null;
	}

	void OnGUI()
	{
		if (Application.isWebPlayer)
			return;
		
		// F12 plays the screenshot effect and saves a PNG one folder above the data path, named
		// with the time to a tenth of a second.
		if (Input.GetKeyDown(KeyCode.F12)) {
			PlaySE(screenshot);
			Application.CaptureScreenshot(Application.dataPath + "/../SS" + System.DateTime.Now.ToString("yyyyMMddHHmmssf") + ".png");
		}
	}

	// BGMフェードイン/アウト
	public static void FadeIn(float time)
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		// Stopping every coroutine on current cancels any fade in progress, including a FadeOut
		// that would otherwise call StopBGM when it ends.
		current.StopAllCoroutines();
		current.StartCoroutine(FadeCoroutine(time, 1.0f, null));
	}

	public static void FadeOut(float time)
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		current.StopAllCoroutines();
		current.StartCoroutine(FadeCoroutine(time, 0.0f, StopBGM));
	}

	public static void FadeBGM(float time, float targetVolume)
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		current.StopAllCoroutines();
		current.StartCoroutine(FadeCoroutine(time, targetVolume, null));
	}
	
	private static IEnumerator FadeCoroutine(float time, float targetVolume, System.Action onFinish)
	{
		// targetVolume arrives as a fraction of the configured BGM level: BGM 0.3, master 1 and
		// target 0.5 give 0.15.
		targetVolume = Mathf.Clamp01(volumeBGM_ * masterVolume_ * targetVolume);
		
		if (bgmSource.volume == targetVolume)
			yield break;
		
		if (time <= 0.0f) {
			introSource.volume = bgmSource.volume = targetVolume;
			yield break;
		}
		
		// Linear ramp on real time, so Time.timeScale does not affect it. Going from 0.3 to 0 over
		// 0.5 s, delta is -0.6 per second and the level is 0.15 after 0.25 s.
		float pivot = bgmSource.volume, delta = (targetVolume - pivot) / time;
		float startTime = Time.realtimeSinceStartup, endTime = startTime + time;
		
		while (Time.realtimeSinceStartup < endTime) {
			introSource.volume = bgmSource.volume = pivot + delta * (Time.realtimeSinceStartup - startTime);
			yield return null;
		}
		
		introSource.volume = bgmSource.volume = targetVolume;
		
		if (onFinish != null)
			onFinish();
	}
	
	// 通常戦闘BGM設定/再生
	public static void OverrideDefaultBGM(AudioClip intro, AudioClip loop)
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		current.defaultIntro = intro;
		current.defaultBGM = loop;
	}
	
	public static void StartDefaultBGM()
	{
		StartDefaultBGM(0.0f);
	}
	
	public static void StartDefaultBGM(float delay)
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		// FadeIn(0) takes the immediate branch, which runs inside StartCoroutine. The level is
		// restored before playback is scheduled.
		FadeIn(0f);
		PlayBGM(current.defaultIntro, current.defaultBGM, true, delay);
	}
	
	public static void SuspendDefaultBGM()
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		current.lastPlaybackTime = bgmSource.timeSamples;
		FadeOut(0.5f);
	}
	
	public static void ResumeDefaultBGM()
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		// Starts at volume 0 so the loop fades in from silence. It restarts without its intro and
		// seeks to the saved sample position.
		bgmSource.volume = 0f;
		PlayBGM(null, current.defaultBGM, true, 0.1f);
		bgmSource.timeSamples = current.lastPlaybackTime;
		FadeIn(0.5f);
	}

	// BGM再生/停止
	public static void PlayBGM(AudioClip clip)
	{
		PlayBGM(null, clip, false, 0.0f);
	}
	
	public static void PlayBGM(AudioClip clip, bool loop)
	{
		PlayBGM(null, clip, loop, 0.0f);
	}
	
	public static void PlayBGM(AudioClip intro, AudioClip clip, bool loop, float delay)
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		// Repeating the current intro, clip and loop setting returns without restarting the track.
		// Only the settings are compared, not whether the sources are playing.
		if (introSource.clip == intro && bgmSource.clip == clip && bgmSource.loop == loop) {
			return;
		}
		
		if (introSource.isPlaying)
			introSource.Stop();
		
		if (bgmSource.isPlaying)
			bgmSource.Stop();
		
		if (clip == null) {
			introSource.clip = null;
			bgmSource.clip = null;
			return;
		}
		
		// Scheduled at least 20 ms ahead on the DSP clock, with the loop starting exactly when the
		// intro ends. With dspTime 100.0, no delay and a 12.5 s intro, the intro starts at 100.02
		// and the loop at 112.52.
		double dspTime = AudioSettings.dspTime + Mathf.Max(0.02f, delay);
		
		if (intro != null) {
			// イントロ設定
			introSource.clip = intro;
			introSource.timeSamples = 0;
			introSource.PlayScheduled(dspTime);
			
			dspTime += (double)intro.length;
		} else {
			introSource.clip = null;
		}
		
		// 通常設定
		bgmSource.clip = clip;
		bgmSource.loop = loop;
		bgmSource.timeSamples = 0;
		bgmSource.PlayScheduled(dspTime);
	}

	public static void StopBGM()
	{
		PlayBGM(null);
	}

	// SE再生
	public static void PlaySE(AudioClip clip)
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		if (clip == null)
			return;
		
		float playTime;
		
		// Each clip remembers when it last started: after a start at 10.00, a request at 10.03 is
		// dropped and one at 10.06 plays. PlayOneShot lets different clips overlap on the single
		// effect source.
		if (!current.playing.TryGetValue(clip, out playTime) || Time.realtimeSinceStartup < 0.0f || Time.realtimeSinceStartup - playTime >= MULTIPLAY_GUARD_TIME) {
			current.playing[clip] = Time.realtimeSinceStartup;
			seSource.PlayOneShot(clip);
		}
	}

	// 定型SE再生
	public static void SelectSE()
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		PlaySE(current.selectSe);
	}

	public static void DecideSE()
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		PlaySE(current.decideSe);
	}

	public static void CancelSE()
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		PlaySE(current.cancelSe);
	}

	public static void NoticeSE()
	{
		if (current == null) {
			Debug.LogError("No SoundManager exists.");
			return;
		}
		
		PlaySE(current.noticeSe);
	}
}
