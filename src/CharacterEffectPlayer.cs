/*
 * Spawns configured prefab effects whenever a Spine animation starts on the attached skeleton.
 * OnEnable subscribes to the animation state's Start event, and the handler compares each started
 * animation's name with the entry list and starts one coroutine per match. The coroutine waits out
 * the entry's delay, then places and mirrors the prefab according to which way the actor root
 * faces. It also configures any damage area on the prefab and schedules its destruction. Every
 * frame in play mode, the last instance spawned for each entry is re-placed and rescaled from the
 * entry's current settings, so Inspector edits show up immediately.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

/// <summary>
/// 3 Dエフェクト
/// </summary>
[AddComponentMenu("Spine Helpers/Character Effect Player")]
public class CharacterEffectPlayer : MonoBehaviour
{
    #region === クラス定義 ===
    [System.Serializable]
    public class EffectEntry
    {
        [Tooltip("トリガーとなる Spine アニメーション名（完全一致／大小文字無視）")]
        public string animationName;

        [Tooltip("再生する 3D エフェクトの Prefab")]
        public GameObject effectPrefab;

        [Tooltip("false: actorRoot + Offset  /  true: Offset をワールド座標として使用")]
        public bool useWorldCoords = false;

        [Tooltip("表示オフセット（X=右+／Y=上+／Z=奥+）")]
        public Vector3 offset = Vector3.zero;

        [Tooltip("アニメーション開始からエフェクト発生までの遅延（秒）")]
        [Min(0)] public float delay = 0f;

        [Tooltip("明示的に寿命(秒)を指定。0 の場合は自動計算")]
        [Min(0)] public float lifetime = 0f;

        /// <summary>
        /// Holds only the newest instance, so a later spawn replaces it. Unity treats a destroyed
        /// object as null, which is how ApplyRuntimeTweaks skips finished effects.
        /// </summary>
        [HideInInspector] public GameObject lastSpawned;

        [Header("ヒットボックス設定")]
        public float damage = 10f;          // 与えるダメージ
        public float hitboxActive = 0.2f;   // Collider有効秒数
        public bool disableAfter = true;    // ヒット後すぐ無効化するか
        public LayerMask targetLayers = ~0; // 対象レイヤー（Player/Enemy 等）

        [Tooltip("再生時に適用するローカルスケール（X/Y/Z）")]
        public Vector3 scale = Vector3.one;

        [Tooltip("再生が終わったら自動的に Destroy するか")]
        public bool autoDestroy = true;
    }
    #endregion

    #region === 設定（Inspector） ===
    [Header("参照（空なら自動取得）")]
    [SerializeField] private SkeletonAnimation skeletonAnimation;   // Spine 本体
    [SerializeField] private Transform actorRoot;                   // 位置基準（通常は自分）

    [Header("エフェクト定義リスト")]
    public List<EffectEntry> effectEntries = new List<EffectEntry>();
    #endregion

    #region === ライフサイクル ===
    /// <summary>
    /// Awake runs before OnEnable, so the auto-filled skeleton reference is ready when the event
    /// subscription happens.
    /// </summary>
    void Awake()
    {
        if (skeletonAnimation == null) skeletonAnimation = GetComponent<SkeletonAnimation>();
        if (actorRoot == null) actorRoot = transform;
    }

    void OnEnable()
    {
        if (skeletonAnimation != null)
            skeletonAnimation.AnimationState.Start += OnSpineAnimationStart;
    }
    /// <summary>
    /// Removing the same handler means a disabled component spawns nothing, and repeated enable
    /// cycles do not stack duplicate subscriptions.
    /// </summary>
    void OnDisable()
    {
        if (skeletonAnimation != null)
            skeletonAnimation.AnimationState.Start -= OnSpineAnimationStart;
    }
    #endregion

    #region === Spine ハンドラ ===
    void OnSpineAnimationStart(TrackEntry trackEntry)
    {
        // Skips track entries that carry no animation.
        if (trackEntry?.Animation == null) return;
        string spineAnimName = trackEntry.Animation.Name;

        foreach (var entry in effectEntries)
        {
            if (string.IsNullOrEmpty(entry.animationName)) continue;
            if (entry.effectPrefab == null) continue;

            if (string.Equals(spineAnimName, entry.animationName,
                              System.StringComparison.OrdinalIgnoreCase))
            {
                // Each match gets its own coroutine, so delays run independently and overlapping
                // starts of the same animation each spawn an effect.
                StartCoroutine(SpawnEffectAfterDelay(entry));
            }
        }
    }
    #endregion

    #region === エフェクト生成／破棄／調整 ===
    System.Collections.IEnumerator SpawnEffectAfterDelay(EffectEntry entry)
    {
        if (entry.delay > 0f)
            yield return new WaitForSeconds(entry.delay);

        // Mathf.Sign returns 1 for zero or positive values and -1 for negative ones, so a root
        // scaled to x = -2 gives -1 and mirrors only the X part of the offset.
        float facing = Mathf.Sign(actorRoot.localScale.x); // 1 or –1

        // 1) 最終座標
        Vector3 offsetFacing = new Vector3(entry.offset.x * facing,
                                           entry.offset.y,
                                           entry.offset.z);

        // Example: offset (1, 0.5, 0) with the root at (3, 0, 0) facing left gives (2, 0.5, 0).
        // With world coordinates, the same entry spawns at (-1, 0.5, 0).
        Vector3 spawnPos = entry.useWorldCoords
                            ? offsetFacing                 // ワールド：オフセットそのまま
                            : actorRoot.position + offsetFacing; // ローカル：基点を足す

        // 2) プレハブを起動（親へはしまだ設定しない）
        GameObject obj = Instantiate(entry.effectPrefab,
                                     spawnPos,
                                     entry.effectPrefab.transform.rotation);

        // 3) 見た目を反転（Collider2D もこのスケールで一緒に反転する）
        obj.transform.localScale = new Vector3(entry.scale.x * facing,
                                               entry.scale.y,
                                               entry.scale.z);

        // 4) 最後に Parent を付けて「世界位置を保ったまま」追従させる
        if (!entry.useWorldCoords)
            obj.transform.SetParent(actorRoot, true);

        entry.lastSpawned = obj;

        // ---------- ヒットボックス処理 ----------
        EffectDamageArea area = obj.GetComponent<EffectDamageArea>();
        // Prefabs without a damage area stay purely visual.
        if (area != null)
        {
            area.Init(entry.damage, entry.hitboxActive, entry.targetLayers, entry.disableAfter);
        }
        // -------------------------------------------

        if (entry.autoDestroy)
        {
            // lifetime=0 → 自動推定（ParticleSystem / Animator）
            float life = entry.lifetime > 0 ? entry.lifetime : EstimateLifeTime(obj);
            // The delay has already passed at this point, so the lifetime counts from the moment
            // of spawn.
            Destroy(obj, life);
        }
    }

    /// <summary>
    /// Only in play mode, reapplies offsets and scales right after an Inspector change.
    /// </summary>
    void OnValidate()
    {
        if (!Application.isPlaying) return;
        foreach (var entry in effectEntries) ApplyRuntimeTweaks(entry);
    }

    void Update()
    {
        if (!Application.isPlaying) return;
        foreach (var entry in effectEntries) ApplyRuntimeTweaks(entry);
    }

    /// <summary>
    /// Overwrites the tracked instance's world position every frame. A local effect therefore
    /// follows actorRoot, and any motion the prefab gives its own transform is replaced.
    /// </summary>
    void ApplyRuntimeTweaks(EffectEntry e)
    {
        if (e.lastSpawned == null) return;

        float facing = Mathf.Sign(actorRoot.localScale.x);

        Vector3 offsetFacing = new Vector3(e.offset.x * facing, e.offset.y, e.offset.z);
        Vector3 newPos = e.useWorldCoords
                ? offsetFacing
                : actorRoot.position + offsetFacing;

        e.lastSpawned.transform.position = newPos;

        // actorRoot の子なら親のスケールで既に反転しているので、ローカルでは反転しない
        e.lastSpawned.transform.localScale =
            new Vector3(e.scale.x * (e.useWorldCoords ? facing : 1f), e.scale.y, e.scale.z);
    }

    // 寿命推定（ParticleSystem 優先 → Animator）
    float EstimateLifeTime(GameObject go)
    {
        // Only the first ParticleSystem found in the hierarchy is measured.
        ParticleSystem ps = go.GetComponentInChildren<ParticleSystem>();
        if (ps != null)
        {
            // Example: a 1 s duration with a start lifetime between 0.5 and 2 s gives 3 s, so the
            // last particles emitted can finish. Modes other than TwoConstants read the single
            // constant.
            float max = ps.main.duration;
            if (ps.main.startLifetime.mode == ParticleSystemCurveMode.TwoConstants)
                max += ps.main.startLifetime.constantMax;
            else
                max += ps.main.startLifetime.constant;
            return max;
        }
        Animator anim = go.GetComponentInChildren<Animator>();
        if (anim != null && anim.runtimeAnimatorController != null)
            return anim.runtimeAnimatorController.animationClips[0].length;

        // Fallback when neither a particle system nor a usable animator is found.
        return 5f;  // デフォルト
    }
    #endregion
}
