/*
 * Serializable settings for one selectable behaviour: a type name, a selection weight, an optional
 * range limit, a movement offset used during an attack motion, and an optional random idle wait.
 * IsInRange measures distance in 2D, so with maxDistance 3 a player 2.5 away passes, and a value
 * of 0 or less accepts any distance.
 */
using UnityEngine;

[System.Serializable]
public class WeightedBehaviour
{
    /* ────── 抽選関連 ────── */
    [Tooltip("Behaviour の完全修飾名 (NameSpace.Type)")]
    public string behaviourTypeName = "";

    [Min(0)]
    [Tooltip("重み (0 で抽選対象外)")]
    public float weight = 1f;

    [Min(0)]
    [Tooltip("この距離以内でのみ実行 (0 で制限なし)")]
    public float maxDistance = 0f;

    /* ────── 移動関連 (攻撃モーション用) ────── */
    [Header("移動制御 ---------------------------")]
    [Tooltip("アニメ開始から移動開始までの待機秒数")]
    public float moveDelay = 0f;

    /// <summary>
    /// moveTime is read together with moveDelay and the two offsets below to describe one timed
    /// shift during the animation.
    /// </summary>
    [Tooltip("MoveOffset の距離を移動し終えるまでの秒数 (0 なら即移動)")]
    public float moveTime  = 0f;

    [Tooltip("X軸方向の移動量")]
    public float moveOffsetX = 0f;

    [Tooltip("Y軸方向の移動量")]
    public float moveOffsetY = 0f;

    /// <summary>
    /// この Behaviour が実行条件（Behaviour-level の距離制限）を満たしているか
    /// </summary>
    public bool IsInRange(EnemyAI e) =>
        maxDistance <= 0f ||
        Vector2.Distance(e.transform.position, e.player.position) <= maxDistance;

    // ---------------- WaitIdle 用ランダム待機 ----------------

    [Header("WaitIdle 用ランダム待機")]
    [Tooltip("WaitIdle の最小待機秒 (-1 で無効)")]
    public float minWaitTime = -1f;

    /// <summary>
    /// HasRandomWait requires both bounds to be non-negative and max to be at least min, so min 1
    /// with max 0.5 disables it, while min equal to max is accepted.
    /// </summary>
    [Tooltip("WaitIdle の最大待機秒 (-1 で無効)")]
    public float maxWaitTime = -1f;

    /// <summary>
    /// ランダム待機が有効かどうか
    /// </summary>
    public bool HasRandomWait =>
        minWaitTime >= 0f && maxWaitTime >= 0f && maxWaitTime >= minWaitTime;
}
