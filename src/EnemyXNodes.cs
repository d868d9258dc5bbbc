/*
 * Defines an xNode state graph for enemy AI and a node that hands control to one behaviour
 * component per visit, picked by weighted draw. On entering, a MonoStateNode first checks its HP
 * threshold and, if health is at or below it, asks TryTransition to take the lowHp port. Otherwise
 * it filters its WeightedBehaviour entries by weight and range, draws one, and finds or adds that
 * component on the enemy. The behaviour calls Continue when it is done, which transitions through
 * output once per visit. ExecuteNewBehaviour lets a behaviour be replaced by a different draw
 * without leaving the node.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

// ─── 1. グラフ定義 ────────────────────────────
[CreateAssetMenu(fileName = "NewEnemyStateGraph", menuName = "AI/Enemy State Graph")]
public class EnemyStateGraph : NodeGraph { }

// ─── 2. ノード基底 ────────────────────────────
public abstract class EnemyStateNode : Node
{
    [Input] public EnemyStateNode input;
    [Output] public EnemyStateNode output;

    public abstract void OnEnter (EnemyAI enemy);
    public abstract void OnUpdate(EnemyAI enemy);
    public abstract void OnExit  (EnemyAI enemy);

    // ★ Inspector で編集された “nodeIndex” を保持するフィールド
    [SerializeField, HideInInspector]
    public int nodeIndex = -1;
}

// ─── 3. Mono ステートノード ───────────────────
[CreateNodeMenu("State/Mono State (Weighted Behaviours)")]
public class MonoStateNode : EnemyStateNode
{
    /* Inspector で編集できる Behaviour テーブル */
    public List<WeightedBehaviour> behaviours = new();

    /* HP 閾値遷移 (該当しなければ -1) */
    [Range(-1, 100)]
    [Header("HP 条件遷移")]                 // ← 見やすくするためのヘッダ
    public float hpThresholdPercent = -1f;

    /// <summary>
    /// Override keeps at most one connection on this port, so the low-HP branch leads to a single
    /// node.
    /// </summary>
    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public EnemyStateNode lowHp;

    /* ── 実行時データ ── */
    IEnemyStateBehaviour _active;
    /// <summary>
    /// Guards Continue so that repeated completion calls transition only once per visit; OnExit and
    /// RunBehaviour reset it.
    /// </summary>
    bool                 _hasContinued;

    // ---------------------------------------------------------------------
    // Enter / Update / Exit
    // ---------------------------------------------------------------------
    public override void OnEnter(EnemyAI enemy)
    {
        // ① HP 遷移判定
        if (hpThresholdPercent >= 0f && !enemy.isDead)
        {
            var stats = enemy.GetComponent<EnemyStats>();
            if (stats != null)
            {
                // For example, 30 of 120 health is 25%, so a threshold of 25 sends the node to
                // lowHp. A threshold of -1 skips this check entirely.
                float curPct = (stats.currentHealth / stats.maxHealth) * 100f;
                if (curPct <= hpThresholdPercent)
                {
                    this.TryTransition(enemy, nameof(lowHp));   // ← port を渡す
                    return;                                     // HP 遷移優先
                }
            }
        }

        // ② 通常の重み抽選
        SelectAndRun(enemy);
    }

    public override void OnUpdate(EnemyAI e) => _active?.OnStateUpdate(e, this);
    public override void OnExit (EnemyAI enemy)
    {
        _active?.OnStateExit(enemy, this);
        _active = null;
        _hasContinued = false;
    }

    // ---------------------------------------------------------------------
    // Continue：behaviour が消えている場合はグラフ遷移
    // ---------------------------------------------------------------------
    public void Continue(EnemyAI e)
    {
        if (_hasContinued) return;
        _hasContinued = true;
        this.TryTransition(e, nameof(output));    // ← “output” を明示
        _active = null;
    }

    // ---------------------------------------------------------------------
    // Weighted 抽選 & 実行
    // ---------------------------------------------------------------------
    void SelectAndRun(EnemyAI enemy, System.Type excludeType = null)
    {
        /* ① 距離制限を満たし、weight > 0 の Behaviour を抽出（excludeType は除外） */
        var pool = new List<WeightedBehaviour>();
        foreach (var wb in behaviours)
            if (wb.weight > 0f && wb.IsInRange(enemy) &&
                (excludeType == null || wb.behaviourTypeName != excludeType.FullName)) pool.Add(wb);

        // With nothing eligible, the node finishes immediately and moves on through output.
        if (pool.Count == 0) { Continue(enemy); return; }

        /* ② 重み付き抽選 */
        float total = 0f;
        foreach (var wb in pool) total += wb.weight;

        // Walks the pool subtracting weights. With weights 1 and 3 the total is 4; a pick of 2.5
        // drops to 1.5 after the first entry and to -1.5 after the second, so the second is
        // chosen.
        float pick = Random.value * total;
        foreach (var wb in pool)
        {
            pick -= wb.weight;
            if (pick <= 0f) { RunBehaviour(enemy, wb); return; }
        }
    }

    void RunBehaviour(EnemyAI enemy, WeightedBehaviour wb)
    {
        // The stored name is looked up with Type.GetType and matches FullName elsewhere. If the
        // lookup fails, the node ends through Continue.
        var type = System.Type.GetType(wb.behaviourTypeName);
        if (type == null)
        {
            Debug.LogWarning($"[AI] Behaviour not found: {wb.behaviourTypeName}", enemy);
            Continue(enemy);
            return;
        }

        // An existing component of that type is reused, otherwise one is added, so nodes drawing
        // the same type share one instance on the enemy.
        var comp = (enemy.GetComponent(type) ?? enemy.gameObject.AddComponent(type))
                as IEnemyStateBehaviour;
        if (comp == null) { Continue(enemy); return; }

        /* ランダム待機時間を適用 (対象が WaitIdleBehaviour の場合のみ) */
        if (comp is WaitIdleBehaviour widle && wb.HasRandomWait)
            widle.waitTime = Random.Range(wb.minWaitTime, wb.maxWaitTime);

        _active       = comp;
        _hasContinued = false;
        _active.OnStateEnter(enemy, this);
    }

    /// <summary>
    /// 特定の Behaviour を除外して別の Behaviour を抽選実行する。
    /// WaitIdleBehaviour の自然終了時に使用。
    /// </summary>
    public void ExecuteNewBehaviour(EnemyAI enemy, System.Type excludeType)
    {
        // ① 通常遷移を抑止
        _active?.OnStateExit(enemy, this);

        // ② 除外しつつ重み抽選（該当なし → ノード完了 & 遷移）
        SelectAndRun(enemy, excludeType);
    }
}
