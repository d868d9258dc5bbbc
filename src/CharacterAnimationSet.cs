/*
 * Defines an asset, created from the Custom/CharacterAnimationSet menu, that bundles one
 * character's voice and sound effect clips, their stop delays and Spine animation names into three
 * normal patterns, a list of peak patterns and idle settings. MessageWindowController picks the
 * set whose characterKey equals the name of its active skeleton's GameObject.
 */
using System.Collections.Generic;    // List<T>
using UnityEngine;                   // ScriptableObject, AudioClip

[CreateAssetMenu(fileName = "NewCharacterAnimationSet", menuName = "Custom/CharacterAnimationSet")]
public class CharacterAnimationSet : ScriptableObject
{
    [Header("識別子")]
    public string characterKey;

    [Header("再生停止タイミング（通常用）")]
    [Tooltip("アニメーション終了後、何秒後にVoiceを自動停止するか")]
    public float voiceStopDelay;

    [Tooltip("アニメーション終了後、何秒後にSEを自動停止するか")]
    public float seStopDelay;

    [Header("アイドル用 Voice")]
    [Tooltip("Idle アニメーションに戻ったときに再生する Voice Clip")]
    public AudioClip idleVoiceClip;

    [Tooltip("Idle アニメーション終了後、何秒後に自動停止するか")]
    public float idleVoiceStopDelay;

    [Tooltip("Idle Voice をループ再生するか")]
    public bool idleVoiceLoop;

    [Header("通常再生パターン (3段階)")]
    public NormalAnimationPattern normal1 = new NormalAnimationPattern();
    public NormalAnimationPattern normal2 = new NormalAnimationPattern();
    public NormalAnimationPattern normal3 = new NormalAnimationPattern();

    [Header("Peak用アニメーションパターン（新方式）")]
    public List<PeakAnimationPattern> peakAnimationPatterns = new List<PeakAnimationPattern>();

    [Header("共通：アニメーション後に戻るアイドル状態")]
    public string idleAnimation = "IDLE";

    [Tooltip("Idle アニメーションに戻ったときに再生する Lip Sync アニメーション名")]
    public string idleLipSyncAnimation = "MOUTH2";

    [Header("デフォルトスキン名")]
    public string defaultSkinName = "default";


    [System.Serializable]
    public class NormalAnimationPattern
    {
        public AudioClip voiceClip;
        public AudioClip seClip;

        [Tooltip("アニメ終了後何秒で Voice 停止")] public float voiceStopDelay;
        [Tooltip("アニメ終了後何秒で SE 停止")] public float seStopDelay;

        public string motionAnimation = "PISTON1";
        public string facialAnimation = "FEEL1";
        public string lipSyncAnimation = "MOUTH2";
    }
}
