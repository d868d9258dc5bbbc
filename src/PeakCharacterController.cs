/*
 * Runs the play-mode interaction for the current character. While the left button is held outside
 * UI, Update drives Fill, which grows the gauge, switches among three looping normal patterns as
 * it passes each third, and at full hands over to a randomly chosen peak pattern. Playback goes
 * through AnimationCoordinator, the MessageWindowController tracks, VoiceController and
 * SEController; delayed coroutines stop it later, and their handles are kept so newer playback can
 * cancel a pending stop. AnimationLockState stays locked for the whole peak, which makes Update
 * return early until OnPeakComplete unlocks it and returns to idle. ForceStopFilling cancels all
 * pending work, clears the flags and the gauge, and restores the default skin if a peak skin is
 * on.
 */
using System;
using System.Collections;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ストーリーシーンのキャラクター: プレイモードで Idle（アニメ・リップシンク・Voice）を再生し、
/// 左ボタンを押している間ゲージを溜めて通常再生パターン (3段階) を、満タンで Peak を再生する。
/// ストーリーモードに戻ったら停止する。
/// </summary>
[RequireComponent(typeof(VoiceController))]
public class PeakCharacterController : MonoBehaviour
{
    [SerializeField] private SkeletonAnimation skeletonAnimation;
    [SerializeField] private MessageWindowController messageWindowController;

    [Header("ゲージ")]
    [SerializeField] private Image gaugeImage;
    /// <summary>
    /// Fraction of the full gauge added per second of holding: at 0.25 the gauge passes 1/3 after
    /// about 1.33 s, passes 2/3 after about 2.67 s and fills after 4 s.
    /// </summary>
    [Tooltip("1秒あたりに溜まる量")]
    [SerializeField] private float fillSpeed = 0.25f;

    [Header("再生")]
    [SerializeField] private AnimationCoordinator animationCoordinator;
    [SerializeField] private SEController seController;

    /// <summary>
    /// RequireComponent guarantees this component exists, so it is used without null checks.
    /// </summary>
    private VoiceController voiceController;

    /// <summary>
    /// True from the first held frame until release or a full gauge; Update uses it so the release
    /// handling runs only once.
    /// </summary>
    private bool isFilling;
    /// <summary>
    /// True for the duration of a peak; OnPeakComplete checks it so that a completion arriving
    /// after ForceStopFilling is ignored.
    /// </summary>
    private bool isPeaking;
    /// <summary>
    /// True while a peak pattern's skin is on; SetSkin clears it, so it has to be set after SetSkin
    /// is called.
    /// </summary>
    private bool isSkinChanged;
    private int stage; // 再生中の通常再生パターン (1〜3)、0 なら無し

    /// <summary>
    /// Handles of pending delayed stops for the normal voice, the idle voice and the SE, kept so
    /// that a new clip of the same kind, or a new schedule, can cancel the old stop before it cuts
    /// the new sound.
    /// </summary>
    private Coroutine voiceStopRoutine;
    private Coroutine idleVoiceStopRoutine;
    private Coroutine seStopRoutine;

    private void Awake()
    {
        if (skeletonAnimation == null) skeletonAnimation = GetComponent<SkeletonAnimation>();
        voiceController = GetComponent<VoiceController>();
    }

    private void Update()
    {
        // Nothing runs in story mode or while AnimationLockState is locked, as it is for a whole
        // peak, so the gauge can neither grow nor be released mid-peak.
        if (messageWindowController == null || messageWindowController.IsStoryMode() || AnimationLockState.IsLocked) return;

        // UI 上（Change ボタンなど）の押下では溜めない
        bool isHolding = Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject();
        if (isHolding)
        {
            Fill();
        }
        else if (isFilling)
        {
            // Runs only on the first frame after release. StopFilling needs the current stage to
            // schedule its stops, so it must come before PlayIdle. The gauge keeps its level, so
            // holding again resumes at the same stage.
            StopFilling(messageWindowController.GetCurrentCharacterAnimationSet());
            PlayIdle();
        }
    }

    public bool IsMyCharacterActive()
    {
        return skeletonAnimation != null && skeletonAnimation.gameObject.activeInHierarchy;
    }

    public void PlayIdle()
    {
        var set = messageWindowController != null ? messageWindowController.GetCurrentCharacterAnimationSet() : null;
        if (set == null)
        {
            Debug.LogWarning("[PeakCharacterController] CharacterAnimationSet が見つかりません");
            return;
        }

        // Track 0 gets the looping body motion and track 2 the lip sync; this method leaves track
        // 1 unchanged.
        skeletonAnimation.AnimationState.SetAnimation(0, set.idleAnimation, true);
        skeletonAnimation.AnimationState.SetAnimation(2, set.idleLipSyncAnimation, true);
        // PlayVoice cancels any pending idle-voice stop first, so a stop scheduled by an earlier
        // Fill cannot silence this idle voice.
        PlayVoice(set.idleVoiceClip, set.idleVoiceLoop, VoiceController.VoiceType.Idle);
        // プレイモードではクリックで台詞を進めない
        if (!messageWindowController.IsStoryMode()) messageWindowController.SetInputEnabled(false);
        Debug.Log($"[PeakCharacterController] Idle 再生: {set.idleAnimation} / {set.idleLipSyncAnimation}");
    }

    public void ForceStopFilling()
    {
        StopAllCoroutines(); // 保留中の停止・スキン変更も取り消す
        // StopAllCoroutines leaves these handles referring to stopped coroutines, so they are
        // cleared.
        voiceStopRoutine = idleVoiceStopRoutine = seStopRoutine = null;
        isFilling = false;
        isPeaking = false;
        stage = 0;
        if (gaugeImage != null) gaugeImage.fillAmount = 0f;
        // The skin revert that OnPeakComplete scheduled was just cancelled, so the default skin is
        // restored here instead.
        if (isSkinChanged) SetSkin(messageWindowController.GetCurrentCharacterAnimationSet().defaultSkinName);

        voiceController.StopAll();
        if (seController != null) seController.StopSE(SEController.SEType.Character);
        AnimationLockState.Unlock();
        messageWindowController.SetInputEnabled(true);
        Debug.Log("[PeakCharacterController] 強制停止");
    }

    private void Fill()
    {
        var set = messageWindowController.GetCurrentCharacterAnimationSet();
        if (set == null) return;

        // First held frame only: schedules the idle voice to stop after idleVoiceStopDelay,
        // replacing any earlier pending idle stop.
        if (!isFilling)
        {
            isFilling = true;
            Cancel(ref idleVoiceStopRoutine);
            idleVoiceStopRoutine = After(set.idleVoiceStopDelay, () => voiceController.StopVoice(VoiceController.VoiceType.Idle));
        }

        // Capped at 1; with fillSpeed 0.25, a 60 fps frame (about 0.0167 s) adds about 0.0042.
        gaugeImage.fillAmount = Mathf.Min(1f, gaugeImage.fillAmount + fillSpeed * Time.deltaTime);

        // Thirds map to stages: 0.2 gives 1, 0.5 gives 2, and both 0.7 and a full gauge give 3.
        int next = gaugeImage.fillAmount < 1f / 3f ? 1 : gaugeImage.fillAmount < 2f / 3f ? 2 : 3;
        // A pattern starts only when the stage changes, so it is not restarted every frame. After
        // a release stage is 0, so the next hold starts the pattern for the current level again.
        if (next != stage)
        {
            stage = next;
            PlayNormal(NormalPattern(set, stage));
        }

        if (gaugeImage.fillAmount >= 1f)
        {
            // StopFilling schedules the stage-3 voice and SE stops. When the peak's clips are set,
            // its voice then cancels the pending voice stop, and its delayed SE cancels the
            // pending SE stop when it starts, unless that stop has already run.
            StopFilling(set);
            PlayPeak(set);
        }
    }

    private CharacterAnimationSet.NormalAnimationPattern NormalPattern(CharacterAnimationSet set, int index)
    {
        // Any index other than 1 or 2 gives normal3.
        return index == 1 ? set.normal1 : index == 2 ? set.normal2 : set.normal3;
    }

    private void PlayNormal(CharacterAnimationSet.NormalAnimationPattern pattern)
    {
        animationCoordinator.PlayPistonLoop(pattern.motionAnimation);
        messageWindowController.PlayModeAnimationTrack(1, pattern.facialAnimation);
        messageWindowController.PlayModeAnimationTrack(2, pattern.lipSyncAnimation);
        PlayVoice(pattern.voiceClip, true, VoiceController.VoiceType.Normal);
        PlaySE(pattern.seClip, true);
        Debug.Log($"[PeakCharacterController] 通常再生 {stage}段階: {pattern.motionAnimation}");
    }

    // 溜め終わり: 再生中の段階の Voice / SE をそれぞれの遅延後に止める
    private void StopFilling(CharacterAnimationSet set)
    {
        isFilling = false;
        // Nothing is scheduled when no stage was playing (stage 0) or no set is available.
        if (set != null && stage > 0)
        {
            var pattern = NormalPattern(set, stage);
            StopNormalLater(pattern.voiceStopDelay, pattern.seStopDelay);
        }
        stage = 0;
    }

    private void PlayPeak(CharacterAnimationSet set)
    {
        // Without peak patterns the gauge is emptied and idle resumes, so the next hold fills from
        // zero.
        if (set.peakAnimationPatterns.Count == 0)
        {
            Debug.LogWarning($"[PeakCharacterController] '{set.characterKey}' に Peak 用アニメーションパターンがありません");
            gaugeImage.fillAmount = 0f;
            PlayIdle();
            return;
        }

        // Locked before anything starts, so Update ignores input until OnPeakComplete or
        // ForceStopFilling unlocks it.
        AnimationLockState.Lock();
        isPeaking = true;
        // Random.Range with int bounds excludes the maximum, so any index from 0 to Count - 1 can
        // be picked.
        var pattern = set.peakAnimationPatterns[UnityEngine.Random.Range(0, set.peakAnimationPatterns.Count)];
        if (!string.IsNullOrEmpty(pattern.skinName))
        {
            SetSkin(pattern.skinName);
            // Set after SetSkin, which clears the flag; this order leaves the flag marking the
            // peak skin for a later revert.
            isSkinChanged = true;
        }
        messageWindowController.PlayModeAnimationTrack(1, pattern.facialAnimation);
        messageWindowController.PlayModeAnimationTrack(2, pattern.lipSyncAnimation);
        // The peak voice plays once instead of looping.
        PlayVoice(pattern.voiceClip, false, VoiceController.VoiceType.Normal);
        // This handle is not stored, so only the StopAllCoroutines in ForceStopFilling can cancel
        // the delayed SE start.
        After(pattern.sePlayDelay, () => PlaySE(pattern.seClip, false));
        Debug.Log($"[PeakCharacterController] Peak 再生: {pattern.motionAnimation}");
        // OnPeakComplete runs only when the coordinator invokes this callback.
        animationCoordinator.PlayPeakAnimation(pattern.motionAnimation, set.idleAnimation, () => OnPeakComplete(set, pattern));
    }

    private void OnPeakComplete(CharacterAnimationSet set, PeakAnimationPattern pattern)
    {
        if (!isPeaking) return; // 強制停止済み
        isPeaking = false;

        gaugeImage.fillAmount = 0f;
        StopNormalLater(pattern.voiceStopDelay, pattern.seStopDelay);
        // The revert runs through After, so ForceStopFilling can cancel it; with a zero duration
        // it runs at once.
        if (isSkinChanged) After(pattern.skinFadeOutDuration, () => SetSkin(set.defaultSkinName));
        AnimationLockState.Unlock();
        PlayIdle();
    }

    private void SetSkin(string skinName)
    {
        // SetSlotsToSetupPose then gives every slot its setup attachment, looked up in the new
        // skin.
        skeletonAnimation.Skeleton.SetSkin(skinName);
        skeletonAnimation.Skeleton.SetSlotsToSetupPose();
        isSkinChanged = false;
        Debug.Log($"[PeakCharacterController] スキン変更: {skinName}");
    }

    // 同じ種類の新しいクリップが鳴り始めたら、保留中の停止は取り消す
    private void PlayVoice(AudioClip clip, bool loop, VoiceController.VoiceType type)
    {
        // A null clip changes nothing, and any pending stop of that type stays scheduled.
        if (clip == null) return;
        if (type == VoiceController.VoiceType.Idle) Cancel(ref idleVoiceStopRoutine);
        else Cancel(ref voiceStopRoutine);
        voiceController.PlayVoice(clip, loop, type);
    }

    private void PlaySE(AudioClip clip, bool loop)
    {
        if (clip == null) return;
        Cancel(ref seStopRoutine);
        seController.PlaySE(clip, SEController.SEType.Character, loop);
    }

    private void StopNormalLater(float voiceStopDelay, float seStopDelay)
    {
        // Cancelling first keeps at most one pending stop of each kind, so an earlier schedule
        // cannot cut the sound before the new delay.
        Cancel(ref voiceStopRoutine);
        Cancel(ref seStopRoutine);
        voiceStopRoutine = After(voiceStopDelay, () => voiceController.StopVoice(VoiceController.VoiceType.Normal));
        seStopRoutine = After(seStopDelay, () => seController.StopSE(SEController.SEType.Character));
    }

    private Coroutine After(float delay, Action action)
    {
        // When delay is 0 or less, AfterRoutine has no yield, so action runs inside StartCoroutine
        // before this returns and the returned handle is already finished.
        return StartCoroutine(AfterRoutine(delay, action));
    }

    private IEnumerator AfterRoutine(float delay, Action action)
    {
        if (delay > 0f) yield return new WaitForSeconds(delay);
        action();
    }

    private void Cancel(ref Coroutine routine)
    {
        // With no pending routine this only clears the handle.
        if (routine != null) StopCoroutine(routine);
        routine = null;
    }
}
