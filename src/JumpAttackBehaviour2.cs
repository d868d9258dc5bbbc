/*
 * Runs a jump-attack state that moves like a dash. Entry locks the player's X at the enemy's
 * height, faces it, and starts a coroutine on the EnemyAI that plays JUMP_ATTACK2. The coroutine
 * waits and applies a configured offset mirrored by the enemy's X-scale sign, unless the enemy is
 * already within 0.1 of the target X. It then moves for 0.3 s along the direction from its new
 * position to the locked point. isRunning blocks re-entry and per-frame re-facing while it runs;
 * damage or recovery end it with node.Continue, while state exit stops it outright.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(EnemyAI))]
public class JumpAttackBehaviour2 : MonoBehaviour, IEnemyStateBehaviour
{
    private Vector3 lastTargetPos;
    private bool isRunning = false;
    private Coroutine attackRoutine;

    /// <summary>
    /// The straight move lasts this long regardless of moveSpeed; only the distance scales with
    /// speed.
    /// </summary>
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
        // The enemy re-faces the player each frame only after the coroutine has cleared isRunning.
        if (isRunning) return;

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
        var config = node.behaviours
            .FirstOrDefault(w => w.behaviourTypeName == GetType().FullName);

        // With no matching config, delay is 0.1 s and the offset is zero, so the pre-move is
        // skipped.
        float delay     = config?.moveDelay ?? 0.1f;
        float facingSign = Mathf.Sign(enemy.transform.localScale.x); // 右向きなら +1、左向きなら −1
        Vector3 offset  = config != null
            ? new Vector3(config.moveOffsetX * facingSign, config.moveOffsetY, 0f)
            : Vector3.zero;
        float moveTime  = config?.moveTime ?? 0f;

        enemy.PlayAnimation("JUMP_ATTACK2", false);

        /* ---- ディレイ ---- */
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        /* ---- プレイヤーとのX差が極端に小さい場合だけスキップ ---- */
        Vector3 start = enemy.transform.position;
        if (Mathf.Abs(lastTargetPos.x - start.x) > 0.1f && offset != Vector3.zero)
            yield return MoveUtility.MoveBy(enemy.transform, offset, moveTime);

        /* ---- 事前移動後も  敵 → プレイヤー の方向に沿ってダッシュ ---- */
        Vector3 rawDir = (lastTargetPos - enemy.transform.position); // 事前移動後の位置から
        // When the enemy already sits on the target point, the fallback uses the local right axis
        // flipped by the facing sign.
        Vector3 dir    = (rawDir.sqrMagnitude > Mathf.Epsilon)
                         ? rawDir.normalized
                         // すでに X 座標が一致していて rawDir が極小の場合はフォールバック
                         : enemy.transform.right * facingSign;

        float t = 0f;
        while (t < dashDuration)
        {
            if (enemy.isDamaged)
            {
                isRunning = false;
                node.Continue(enemy);
                yield break;
            }

            // Covers roughly 0.3 × moveSpeed × 2, e.g. 1.8 units at moveSpeed 3, spread over
            // frames by Time.deltaTime.
            enemy.transform.Translate(dir * Time.deltaTime * enemy.moveSpeed * 2.0f);
            t += Time.deltaTime;
            yield return null;
        }

        /* ---- 後隙 ---- */
        yield return new WaitUntil(() => !enemy.IsAnimationPlaying());

        // hasReachedTarget is reset again before handing back to the node.
        isRunning = false;
        enemy.hasReachedTarget = false;
        node.Continue(enemy);
    }

    private static Vector3 GetFlatPlayerPos(EnemyAI e)
    {
        return new Vector3(
            e.player.position.x,
            e.transform.position.y,
            e.transform.position.z
        );
    }
}
