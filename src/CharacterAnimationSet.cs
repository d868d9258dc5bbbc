using System.Collections.Generic;    // List<T>
using UnityEngine;                   // ScriptableObject, AudioClip

[CreateAssetMenuAttribute(fileName = "NewCharacterAnimationSet", menuName = "Custom/CharacterAnimationSet")]
public class CharacterAnimationSet : ScriptableObject
{
    [HeaderAttribute("識別子")]
    public string characterKey;

    [HeaderAttribute("再生停止タイミング（通常用）")]
    [TooltipAttribute("アニメーション終了後、何秒後にVoiceを自動停止するか")]
    public float voiceStopDelay;

    [TooltipAttribute("アニメーション終了後、何秒後にSEを自動停止するか")]
    public float seStopDelay;

    [HeaderAttribute("アイドル用 Voice")]
    [TooltipAttribute("Idle アニメーションに戻ったときに再生する Voice Clip")]
    public AudioClip idleVoiceClip;

    [TooltipAttribute("Idle アニメーション終了後、何秒後に自動停止するか")]
    public float idleVoiceStopDelay;

    [TooltipAttribute("Idle Voice をループ再生するか")]
    public bool idleVoiceLoop;

    [HeaderAttribute("通常再生パターン (3段階)")]
    public NormalAnimationPattern normal1 = new NormalAnimationPattern();
    public NormalAnimationPattern normal2 = new NormalAnimationPattern();
    public NormalAnimationPattern normal3 = new NormalAnimationPattern();

    [HeaderAttribute("Peak用アニメーションパターン（新方式）")]
    public List<PeakAnimationPattern> peakAnimationPatterns = new List<PeakAnimationPattern>();

    [HeaderAttribute("共通：アニメーション後に戻るアイドル状態")]
    public string idleAnimation = "IDLE";

    [TooltipAttribute("Idle アニメーションに戻ったときに再生する Lip Sync アニメーション名")]
    public string idleLipSyncAnimation = "MOUTH2";

    [HeaderAttribute("デフォルトスキン名")]
    public string defaultSkinName = "default";


    [System.Serializable]
    public class NormalAnimationPattern
    {
        public AudioClip voiceClip;
        public AudioClip seClip;

        [TooltipAttribute("アニメ終了後何秒で Voice 停止")] public float voiceStopDelay;
        [TooltipAttribute("アニメ終了後何秒で SE 停止")] public float seStopDelay;

        public string motionAnimation = "PISTON1";
        public string facialAnimation = "FEEL1";
        public string lipSyncAnimation = "MOUTH2";
    }
}
