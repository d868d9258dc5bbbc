/*
 * Drives an enemy's dash-slash state. On entry it locks a target at the player's X and the enemy's
 * own height, faces that point, and starts a coroutine on the EnemyAI. The coroutine plays the
 * animation, waits, optionally shifts by a configured offset, then translates toward the locked
 * point for a fixed time. isRunning is shared by all three callbacks: it blocks re-entry and
 * per-frame re-facing while the coroutine runs. Damage or the end of recovery clear it and call
 * node.Continue, while state exit clears it and stops the coroutine.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(EnemyAI))]
public class DashAttackBehaviour : MonoBehaviour, IEnemyStateBehaviour
{
    private Vector3 lastTargetPos;
    private bool isRunning = false;
    /// <summary>
    /// Started on the EnemyAI rather than on this component, so OnStateExit must stop it through
    /// that same EnemyAI.
    /// </summary>
    private Coroutine attackRoutine;

    // 高速移動の持続時間
    private const float dashDuration = 0.3f;

    public void OnStateEnter(EnemyAI enemy, MonoStateNode node)
    {
        if (isRunning) return;
        isRunning = true;

        lastTargetPos = GetFlatPlayerPos(enemy);
        enemy.FaceTo(lastTargetPos);
        enemy.hasReachedTarget = false;

        attackRoutine = enemy.StartCoroutine(Dash(enemy, node));
    }

    public void OnStateUpdate(EnemyAI enemy, MonoStateNode node)
    {
        // ★ Enteringレベルで何もしない
        if (isRunning) return;

        // Updateレベルでの向きだけ毎フレーム調整
        lastTargetPos = GetFlatPlayerPos(enemy);
        enemy.FaceTo(lastTargetPos);
    }

    public void OnStateExit(EnemyAI e, MonoStateNode n)
    {
        isRunning = false;
        if (attackRoutine != null) e.StopCoroutine(attackRoutine); // 出たステートの攻撃は続けない
    }

    private IEnumerator Dash(EnemyAI enemy, MonoStateNode node)
    {
        // Per-state settings are found by matching this class's full type name; with no match,
        // delay falls back to 0.1 s and the offset to zero, which skips the pre-move.
        var config = node.behaviours
            .FirstOrDefault(w => w.behaviourTypeName == GetType().FullName);

        float delay     = config?.moveDelay   ?? 0.1f;
        Vector3 offset  = config != null ? new Vector3(config.moveOffsetX, config.moveOffsetY, 0f) : Vector3.zero;
        float moveTime  = config?.moveTime    ?? 0f;

        // 事前ダッシュアニメ（ここで向きは変更しない）
        enemy.PlayAnimation("DASH_SLASH1", false);

        /* ---- オフセット移動 ---- */
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        if (offset != Vector3.zero)
            yield return MoveUtility.MoveBy(enemy.transform, offset, moveTime);

        /* ---- 「ダッシュ斬り」は敵 → プレイヤー方向で固定 ---- */
        float t = 0f;
        Vector3 start = enemy.transform.position;
        // Direction runs from the position after the offset move to the target locked on entry, so
        // player movement during the dash does not steer it.
        Vector3 dir   = (lastTargetPos - start).normalized; // ← 事前に算出し不変

        while (t < dashDuration)
        {
            // Damage ends the dash early but still hands control back through node.Continue.
            if (enemy.isDamaged)
            {
                isRunning = false;
                node.Continue(enemy);
                yield break;
            }

            // Distance is about dashDuration × moveSpeed × 2, e.g. 0.3 × 5 × 2 = 3 units;
            // Translate without a Space argument moves along the transform's local axes.
            enemy.transform.Translate(dir * Time.deltaTime * enemy.moveSpeed * 2.0f);
            t += Time.deltaTime;
            yield return null;
        }

        /* ---- 後隙 ---- */
        yield return new WaitUntil(() => !enemy.IsAnimationPlaying());

        isRunning = false;
        enemy.hasReachedTarget = false;
        node.Continue(enemy);
    }

    /// <summary>
    /// Keeps only the player's X and the enemy's own Y and Z, e.g. enemy (2,1,0) and player (5,3,0)
    /// give (5,1,0), so the locked target sits level with the enemy.
    /// </summary>
    private static Vector3 GetFlatPlayerPos(EnemyAI e)
    {
        return new Vector3(
            e.player.position.x,
            e.transform.position.y,
            e.transform.position.z
        );
    }
}
