/*
 * Plays sound effects through one AudioSource per SEType, added to this GameObject on first use
 * and again if the stored one was destroyed. Each play stops that source and replaces its clip and
 * loop setting.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 種別ごとに専用の AudioSource で SE を鳴らす。
/// 同じ種別の新しい SE は前の SE を置き換え、別の種別は同時に鳴る。
/// </summary>
public class SEController : MonoBehaviour
{
    public enum SEType
    {
        System,
        Character
    }

    private readonly Dictionary<SEType, AudioSource> sources = new Dictionary<SEType, AudioSource>();

    public void PlaySE(AudioClip clip, SEType type, bool loop)
    {
        if (clip == null) return;

        if (!sources.TryGetValue(type, out var source) || source == null)
            sources[type] = source = gameObject.AddComponent<AudioSource>();

        source.Stop();
        source.clip = clip;
        source.loop = loop;
        source.Play();
    }

    public void StopSE(SEType type)
    {
        // A type that was never played has no source, so nothing happens.
        if (sources.TryGetValue(type, out var source) && source != null) source.Stop();
    }
}
