/*
 * Plays voices through one AudioSource per VoiceType, added to this GameObject on first use and
 * again if the stored one was destroyed; each play stops that source and replaces its clip and
 * loop setting.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 種別ごとに専用の AudioSource で Voice を鳴らす。
/// 同じ種別の新しい Voice は前の Voice を置き換え、別の種別は同時に鳴る。
/// </summary>
public class VoiceController : MonoBehaviour
{
    public enum VoiceType
    {
        Normal,
        Idle
    }

    private readonly Dictionary<VoiceType, AudioSource> sources = new Dictionary<VoiceType, AudioSource>();

    public void PlayVoice(AudioClip clip, bool loop, VoiceType type)
    {
        if (clip == null) return;

        if (!sources.TryGetValue(type, out var source) || source == null)
            sources[type] = source = gameObject.AddComponent<AudioSource>();

        source.Stop();
        source.clip = clip;
        source.loop = loop;
        source.Play();
    }

    public void StopVoice(VoiceType type)
    {
        if (sources.TryGetValue(type, out var source) && source != null) source.Stop();
    }

    public void StopAll()
    {
        // Stops only sources created so far; destroyed ones are skipped.
        foreach (var source in sources.Values)
            if (source != null) source.Stop();
    }
}
