/*
 * Keeps one persistent audio object that plays background music, sound effects and voice lines
 * through pools of AudioSources set in the inspector, and maps volume sliders onto AudioMixer
 * parameters. The first instance registers itself in Awake and survives scene loads; later
 * duplicates destroy themselves. Background music alternates between its sources so that a new
 * track can crossfade in by coroutine while the old one fades out. Sound effects and voices take
 * the first idle source in their pool. Each volume setter converts a 0–1 value to decibels, writes
 * it to the mixer and stores it in PlayerPrefs, and Start reapplies the stored values.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Assigned only by the first Awake to run; other scripts reach the manager through this field.
    /// </summary>
    public static AudioManager Instance;

    // BGMが有効な AudioSource（複数AudioSourceを使用可能）
    [SerializeField] private List<AudioSource> bgmSources = new List<AudioSource>();

    // SEが複数チャンネルで鳴せるようにリスト化
    [SerializeField] private List<AudioSource> seSources = new List<AudioSource>();

    // VoiceとキャラクターSEも同様に複数チャンネル対応
    [SerializeField] private List<AudioSource> voiceSources = new List<AudioSource>();

    [SerializeField] private AudioMixer audioMixer;

    /// <summary>
    /// Index into bgmSources of the source treated as current; PlayBGM advances it and StopBGM
    /// reads it.
    /// </summary>
    private int currentBGMIndex = 0; // 現在再生中のBGM AudioSource
    /// <summary>
    /// Handle of the crossfade started by PlayBGM, kept so that a later call can stop it.
    /// </summary>
    private Coroutine bgmFadeRoutine; // 進行中のクロスフェード

    // PlayerPrefsキー
    private const string MASTER_VOLUME_KEY = "MasterVolume";
    private const string BGM_VOLUME_KEY = "BGMVolume";
    private const string SE_VOLUME_KEY = "SEVolume";
    private const string VOICE_VOLUME_KEY = "VoiceVolume";

    private void Awake()
    {
        // A second manager loaded with a later scene is destroyed, so the first one and its
        // sources stay in use.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    private void Start()
    {
        LoadAudioSettings(); // PlayerPrefs から前回のボリューム設定を読み込む（AudioMixer へは Awake では反映されない）
    }

    /// <summary>
    /// PlayerPrefs から前回のボリューム設定を読み込み、AudioMixerとGame Settingsに反映
    /// </summary>
    private void LoadAudioSettings()
    {
        // A missing key falls back to 1, which SetVolume turns into 0 dB.
        SetMasterVolume(PlayerPrefs.GetFloat(MASTER_VOLUME_KEY, 1f));
        SetBGMVolume(PlayerPrefs.GetFloat(BGM_VOLUME_KEY, 1f));
        SetSEVolume(PlayerPrefs.GetFloat(SE_VOLUME_KEY, 1f));
        SetVoiceVolume(PlayerPrefs.GetFloat(VOICE_VOLUME_KEY, 1f));
    }

    // -----------------------
    // BGM
    // -----------------------
    public void PlayBGM(AudioClip clip, bool fade = true, float fadeDuration = 1.5f)
    {
        if (bgmSources.Count == 0 || clip == null)
        {
            Debug.LogWarning("BGM Source が設定されていない、またはクリップが null です！");
            return;
        }

        // A request for the clip that is already playing is ignored, so the track neither restarts
        // nor fades.
        if (bgmSources[currentBGMIndex].clip == clip && bgmSources[currentBGMIndex].isPlaying) return;

        // Round-robin choice: with two sources the index alternates 0, 1, 0; with one source it
        // stays on 0.
        int nextIndex = (currentBGMIndex + 1) % bgmSources.Count; // 次のAudioSourceを準備
        AudioSource nextSource = bgmSources[nextIndex];
        nextSource.clip = clip;
        nextSource.loop = true;

        if (bgmFadeRoutine != null) StopCoroutine(bgmFadeRoutine); // フェード中のソースを二重に扱わない

        if (fade)
        {
            bgmFadeRoutine = StartCoroutine(FadeBGM(bgmSources[currentBGMIndex], nextSource, fadeDuration));
            currentBGMIndex = nextIndex; // フェード中の停止要求も新しい BGM に向ける
        }
        else
        {
            nextSource.volume = 1f; // ★ デフォルトの音量を適用
            nextSource.Play();
            currentBGMIndex = nextIndex;
        }
    }

    /// <summary>
    /// 現在再生中のBGMをフェードアウトして停止する
    /// </summary>
    public void StopBGM(bool fade = true, float fadeDuration = 1.5f)
    {
        if (bgmSources.Count == 0) return;

        AudioSource activeSource = bgmSources[currentBGMIndex];
        if (activeSource == null || !activeSource.isPlaying) return;

        if (fade)
            StartCoroutine(FadeOutAndStop(activeSource, fadeDuration));
        else
            activeSource.Stop();
    }

    /// <summary>
    /// Fades out the old source while the new one starts at 0 and rises to the old source's
    /// starting volume.
    /// </summary>
    private IEnumerator FadeBGM(AudioSource from, AudioSource to, float duration)
    {
        float timer = 0f;
        float initialVolume = from.volume;

        to.volume = 0f;
        to.loop = true;
        to.Play();

        while (timer < duration)
        {
            // Mathf.Lerp clamps t to 0–1, so the last frame lands exactly on the end volumes even
            // when timer overshoots. For example, with a duration of 1.5 the two sources are at
            // half and half when the timer reaches 0.75.
            timer += Time.deltaTime;
            from.volume = Mathf.Lerp(initialVolume, 0f, timer / duration);
            to.volume = Mathf.Lerp(0f, initialVolume, timer / duration);
            yield return null;
        }

        if (from != to)
            from.Stop(); // フェードアウトした旧 BGM を停止
        from.volume = to.volume;
    }

    /// <summary>
    /// Fades the source to silence, stops it, and then restores the volume so that the next Play
    /// starts at its earlier level.
    /// </summary>
    private IEnumerator FadeOutAndStop(AudioSource source, float duration)
    {
        float timer = 0f;
        float initialVolume = source.volume;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            source.volume = Mathf.Lerp(initialVolume, 0f, timer / duration);
            yield return null;
        }
        source.Stop();
        source.volume = initialVolume; // ★ 元の音量に戻す
    }

    public void SetMasterVolume(float volume)
    {
        SetVolume(MASTER_VOLUME_KEY, volume, MASTER_VOLUME_KEY);
    }

    public void SetBGMVolume(float volume)
    {
        SetVolume(BGM_VOLUME_KEY, volume, BGM_VOLUME_KEY);
    }

    public void SetSEVolume(float volume)
    {
        SetVolume(SE_VOLUME_KEY, volume, SE_VOLUME_KEY);
    }

    public void SetVoiceVolume(float volume)
    {
        SetVolume(VOICE_VOLUME_KEY, volume, VOICE_VOLUME_KEY);
    }

    /// <summary>
    /// The same string serves as the exposed mixer parameter name and as the PlayerPrefs key.
    /// Example: 0.5 gives 20·log10(0.5) ≈ −6 dB, 0.05 gives −26 dB and is clamped to −20, and 0
    /// gives −80 dB.
    /// </summary>
    private void SetVolume(string parameterName, float volume, string prefsKey)
    {
        if (audioMixer == null)
        {
            Debug.LogError("AudioMixer が設定されていません！ (" + parameterName + ")");
            return;
        }

        // **非線形調整**: 音量を対数で dB に変換
        float dB = volume > 0.0001f ? Mathf.Clamp(Mathf.Log10(volume) * 20, -20, 0) : -80; // ★ 範囲は -20dB ～ 0dB

        audioMixer.SetFloat(parameterName, dB);

        // Save audio settings to PlayerPrefs
        PlayerPrefs.SetFloat(prefsKey, volume);

        Debug.Log($"{parameterName} 設定: {volume} -> {dB} dB");
    }

    // ★ ボイス再生メソッド
    public void PlayVoice(AudioClip clip)
    {
        if (voiceSources.Count == 0 || clip == null)
        {
            Debug.LogWarning("Voice Source が設定されていない、またはクリップが null です！");
            return;
        }

        // Takes the first idle source; when all are busy, the first source is reused and its
        // current clip is cut off.
        AudioSource availableSource = voiceSources.Find(source => !source.isPlaying) ?? voiceSources[0];
        availableSource.clip = clip;
        availableSource.Play();
    }

    // ★ 効果音 (SE) 再生メソッド
    public void PlaySE(AudioClip clip)
    {
        if (seSources.Count == 0 || clip == null)
        {
            Debug.LogWarning("SE Source が設定されていない、またはクリップが null です！");
            return;
        }

        AudioSource availableSource = seSources.Find(source => !source.isPlaying) ?? seSources[0];
        availableSource.clip = clip;
        // Loop is reset because this source may have been left looping by PlayLoopingSE.
        availableSource.loop = false;
        availableSource.Play();
    }

    /// <summary>
    /// ★ ループ再生用の効果音メソッド
    /// </summary>
    public void PlayLoopingSE(AudioClip clip)
    {
        if (seSources.Count == 0 || clip == null)
        {
            Debug.LogWarning("SE Source が設定されていない、またはクリップが null です！");
            return;
        }

        // A looping effect holds its source until something stops it, which leaves one fewer idle
        // source for other effects.
        AudioSource availableSource = seSources.Find(source => !source.isPlaying) ?? seSources[0];
        availableSource.clip = clip;
        availableSource.loop = true;
        availableSource.Play();
    }
}
