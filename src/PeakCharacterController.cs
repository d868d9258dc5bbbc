using Spine.Unity;
using UnityEngine;

/// <summary>
/// ストーリーシーンのキャラクター: プレイモードで Idle（アニメ・リップシンク・Voice）を再生し、
/// ストーリーモードに戻ったら停止する。
/// </summary>
[RequireComponent(typeof(VoiceController))]
public class PeakCharacterController : MonoBehaviour
{
    [SerializeField] private SkeletonAnimation skeletonAnimation;
    [SerializeField] private MessageWindowController messageWindowController;

    private VoiceController voiceController;

    private void Awake()
    {
        if (skeletonAnimation == null) skeletonAnimation = GetComponent<SkeletonAnimation>();
        voiceController = GetComponent<VoiceController>();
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

        skeletonAnimation.AnimationState.SetAnimation(0, set.idleAnimation, true);
        skeletonAnimation.AnimationState.SetAnimation(2, set.idleLipSyncAnimation, true);
        voiceController.PlayVoice(set.idleVoiceClip, set.idleVoiceLoop, VoiceController.VoiceType.Idle);
        Debug.Log($"[PeakCharacterController] Idle 再生: {set.idleAnimation} / {set.idleLipSyncAnimation}");
    }

    public void ForceStopFilling()
    {
        voiceController.StopAll();
        AnimationLockState.Unlock();
        Debug.Log("[PeakCharacterController] 強制停止");
    }
}
