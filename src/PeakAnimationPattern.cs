// PeakAnimationPattern.cs
using UnityEngine;

/// <summary>
/// Data set in the inspector for one peak pattern: animation names for motion, face and mouth;
/// voice and sound-effect clips with delays in seconds; and an optional skin with its fade-out
/// time.
/// </summary>
[System.Serializable]
public class PeakAnimationPattern
{
    public string motionAnimation;   // PISTON系
    public string facialAnimation;   // FACE系
    public string lipSyncAnimation;  // MOUTH系

    [Header("Voice / SE")]
    public AudioClip voiceClip;
    public AudioClip seClip;

    [Tooltip("SEを再生するまでの遅延（秒）")]
    public float sePlayDelay;

    [Header("停止タイミング")]
    [Tooltip("アニメ終了後、何秒後に Voice を停止するか")]
    public float voiceStopDelay;

    [Tooltip("アニメ終了後、何秒後に SE を停止するか")]
    public float seStopDelay;

    [Header("このパターン用のSpineスキン名（空白なら変更しない）")]
    public string skinName;

    [Tooltip("スキンがフェードアウトするまでの秒数（0なら即時）")]
    public float skinFadeOutDuration = 1.5f;
}
