/*
 * Holds Inspector-editable lists of sound entries, one per animation name and variant group, each
 * with an optional SE clip and an optional voice clip, and a delay, loop flag and type for each.
 * CharacterAudioDirector groups these entries in Awake and plays them when an animation starts.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// アニメーションごとに
/// ① SE をいつ鳴らすか … seDelay （秒）
/// ② Voice をいつ鳴らすか … voiceDelay （秒）
/// を Inspector 上で設定できるデータアセット。
/// </summary>
[CreateAssetMenu(fileName = "NewAnimationAudioProfile",
                 menuName = "Audio/Animation Audio Profile")]
public class AnimationAudioProfile : ScriptableObject
{
    [System.Serializable]
    public struct TimedEntry
    {
        [Header("★ Spine Animation 名")]
        public string animationName;

        /// <summary>
        /// Entries with the same name and ID play together; the reader treats a negative ID as 0.
        /// </summary>
        [Header("★ Variant ID (同じID＝同一グループ)")]
        public int variantId;

        // ---------------- SE ----------------
        public AudioClip seClip;
        /// <summary>
        /// A value of 0 or less plays at once; a positive value waits that many scaled seconds.
        /// </summary>
        public float seDelay;          // ← 独立ディレイ

        public bool seLoop;
        public SEController.SEType seType;

        // ---------------- Voice ----------
        public AudioClip voiceClip;
        public float voiceDelay;        // ← 独立ディレイ

        public bool voiceLoop;
        public VoiceController.VoiceType voiceType;
    }

    [Tooltip("アニメーションごとの SE＋Voice タイミング")]
    public List<TimedEntry> entries = new List<TimedEntry>();
}
