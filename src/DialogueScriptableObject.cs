/*
 * Asset that holds dialogue for each character as a list of lines. Each line has a text key,
 * facial, motion and lip-sync animation settings, and an optional voice clip. PlayVoice plays a
 * clip through one AudioSource shared by all instances.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewDialogueData", menuName = "Dialogue/DialogueData")]
public class DialogueScriptableObject : ScriptableObject
{
    public List<CharacterDialogue> characterDialogues;


    // 共通のAudioSource
    private static AudioSource voiceAudioSource;

    /// <summary>
    /// Creates the source on first use on a GameObject kept across scene loads. If that object is
    /// destroyed, Unity's null check makes the next call create another.
    /// </summary>
    private static void EnsureAudioSource()
    {
        if (voiceAudioSource == null)
        {
            GameObject obj = new GameObject("VoiceAudioSource");
            voiceAudioSource = obj.AddComponent<AudioSource>();
            Object.DontDestroyOnLoad(obj); // シーンを跨いで保持したい場合
        }
    }

    public void PlayVoice(AudioClip clip)
    {
        EnsureAudioSource();

        if (voiceAudioSource == null)
        {
            Debug.LogError("[DialogueScriptableObject] voiceAudioSource が null です！");
            return;
        }

        // 前の音声を強制停止
        voiceAudioSource.Stop();

        if (clip != null)
        {
            voiceAudioSource.clip = clip;
            voiceAudioSource.Play();
        }
        else
        {
            Debug.Log("[DialogueScriptableObject] 次の台詞に音声が設定されていないため、前の音声を停止しました。");
        }

    }
}
[System.Serializable]
public class CharacterDialogue
{
    public string character; // "Jack", "Walker", "Fish" など
    public List<DialogueLine> lines;
}

[System.Serializable]
public class DialogueLine
{
    public string textKey; // ← 各言語に対応するキー

    public string facialAnimation;
    public bool loopFacial = true;
    public float facialTransitionDuration = 0.3f;
    public float facialLoopStart = 0.3f;
    public float facialLoopEnd;
    public string motionAnimation;
    public bool loopMotion = true;
    public float motionTransitionDuration = 0.3f;
    public float motionLoopStart = 0.3f;
    public float motionLoopEnd;
    public float animationSpeed = 1f;
    public string lipSyncAnimation;
    public bool loopLipSync = true;

    public AudioClip voiceClip; // ← 音声クリップ

}
