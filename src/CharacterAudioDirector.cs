/*
 * Plays SE and voice clips for an animation when told it has started. In Awake it groups profile
 * entries first by animation name and then by variant ID. Each AnimationStarted call cancels every
 * delayed playback still pending from earlier calls. It then picks one variant group and plays
 * each entry's clips either at once or from a delay coroutine tracked in running. OnDisable
 * cancels the same tracked coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Spine アニメーション（AnimationName）をキーに、
/// VariantID（同名集合）と SE／Voice の「タイミング」を Inspector で決め，
/// Delay 秒経過後に再生する。
/// SpineEventReceiver から呼ばれる。
/// </summary>
[AddComponentMenu("Audio/Character Audio Director")]
[RequireComponent(typeof(SEController))]
[RequireComponent(typeof(VoiceController))]
public sealed class CharacterAudioDirector : MonoBehaviour
{
    /*──────────────────────────────────
        インスペクタ設定
    ──────────────────────────────────*/
    [Tooltip("アニメーションごとの SE / Voice 設定アセット")]
    [SerializeField] private List<AnimationAudioProfile> profiles = new();

    /*──────────────────────────────────
        内部キャッシュ
        Dictionary<AnimName, Dictionary<VariantID,List<Entry>>>
    ──────────────────────────────────*/
    private readonly Dictionary<string, Dictionary<int, List<AnimationAudioProfile.TimedEntry>>> variantMap = new();

    /*──────────────────────────────────
        今動いているコルーチン（SE/Voice）
    ──────────────────────────────────*/
    private readonly List<Coroutine> running = new();

    /*──────────────────────────────────
        コンポーネント参照
    ──────────────────────────────────*/
    private SEController seCtl;
    private VoiceController voiceCtl;

    /*==============================================================
        起動時：プロフィールをキャッシュ化
    ==============================================================*/
    private void Awake()
    {
        // RequireComponent guarantees that both controllers are on this object.
        seCtl = GetComponent<SEController>();
        voiceCtl = GetComponent<VoiceController>();

        // All listed assets are merged, so entries with the same name and ID from different assets
        // join one group.
        foreach (var profile in profiles)
        {
            foreach (var e in profile.entries)
            {
                if (string.IsNullOrEmpty(e.animationName)) continue;

                // Clamps negative IDs, so -3 and 0 end up in the same group.
                int vid = Mathf.Max(0, e.variantId);

                // ルート Dict
                if (!variantMap.TryGetValue(e.animationName, out var byVariant))
                    variantMap[e.animationName] = byVariant = new();

                // サブ Dict（Variant ID で分割）
                if (!byVariant.TryGetValue(vid, out var list))
                    byVariant[vid] = list = new List<AnimationAudioProfile.TimedEntry>();

                // Entries are kept in asset order and then list order, which is the order they
                // fire in.
                list.Add(e);
            }
        }
    }

    /// <summary>
    /// Cancels delayed clips that have not started yet; clips already handed to the controllers are
    /// not touched here.
    /// </summary>
    private void OnDisable()
    {
        foreach (var co in running)
            StopCoroutine(co);
        running.Clear();
    }

    /*===========================================================
         アニメ開始時に SpineEventReceiver から呼ばれる
    ==========================================================*/
    public void AnimationStarted(string animName,
                                 int? explicitVariant = null)
    {
        // 旧予約を全取消
        foreach (var co in running)
            StopCoroutine(co);
        running.Clear();

        // An unknown name still cancels the earlier pending clips, because cancelling happens
        // first.
        if (!variantMap.TryGetValue(animName, out var byVariant))
            return; // 登録なし

        // ── 再生するバリアントを決定 ──
        int chosenVID;
        // An explicit variant that is not in the map falls back to a random choice.
        if (explicitVariant.HasValue && byVariant.ContainsKey(explicitVariant.Value))
        {
            chosenVID = explicitVariant.Value;                 // 呼出側で指定
        }
        else
        {
            // The integer Random.Range excludes its maximum, so for keys {0, 2, 5} the index is 0,
            // 1 or 2 and each group is equally likely.
            var keys = byVariant.Keys.ToList();
            chosenVID = (keys.Count == 1)                      // 1 個なら即採用
                       ? keys[0]
                       : keys[Random.Range(0, keys.Count)];    //  複数ならランダム
        }

        var list = byVariant[chosenVID];
        foreach (var e in list)
        {
            // ---------- SE ----------
            if (e.seClip != null)
            {
                // For example, a delay of 0 plays during this call, while 0.25 starts a coroutine
                // that fires 0.25 scaled seconds later.
                if (e.seDelay <= 0f)                 // 遅延なしなら即再生
                    seCtl.PlaySE(e.seClip, e.seType, e.seLoop);
                else
                    running.Add(StartCoroutine(PlaySEAfterDelay(e)));
            }

            // ---------- Voice ----------
            if (e.voiceClip != null)
            {
                if (e.voiceDelay <= 0f)
                    voiceCtl.PlayVoice(e.voiceClip, e.voiceLoop, e.voiceType);
                else
                    running.Add(StartCoroutine(PlayVoiceAfterDelay(e)));
            }
        }
    }

    /*──────────────────────────────────
        遅延再生コルーチン
    ──────────────────────────────────*/
    private IEnumerator PlaySEAfterDelay(AnimationAudioProfile.TimedEntry e)
    {
        // Scaled time is used here, so a timeScale of 0 holds the clip back.
        yield return new WaitForSeconds(Mathf.Max(0f, e.seDelay));
        // The entry struct was copied into the coroutine, so Inspector edits made after the call
        // do not change what plays.
        seCtl.PlaySE(e.seClip, e.seType, e.seLoop);
    }

    private IEnumerator PlayVoiceAfterDelay(AnimationAudioProfile.TimedEntry e)
    {
        yield return new WaitForSeconds(Mathf.Max(0f, e.voiceDelay));
        voiceCtl.PlayVoice(e.voiceClip, e.voiceLoop, e.voiceType);
    }
}
