/*
 * Moves an enemy toward the player along the X axis. Each update it retargets the player's X while
 * keeping the enemy's own Y and Z, turns to face that point, and then acts on distance: within 1.5
 * units it hands control to the random attack selector node, and farther away it starts a dash
 * coroutine. The isAttacking flag makes OnUpdate do nothing until the dash coroutine clears it.
 */
using UnityEngine;
using System.Collections;
using XNode;

[CreateNodeMenu("State/Chase Player")]
public class ChaseStateNode : EnemyStateNode
{
    private Vector3 lastTargetPosition;
    private bool isAttacking = false;
    private const float attackCheckRange = 1.5f;

    public RandomAttackSelectorNode randomAttackSelectorNode;

    public override void OnEnter(EnemyAI enemy)
    {
        Debug.Log("[ChaseStateNode] OnEnter 呼ばれた！");

        Vector3 playerPos = enemy.player.position;
        // Y and Z come from the enemy, so any height difference with the player is ignored.
        lastTargetPosition = new Vector3(playerPos.x, enemy.transform.position.y, enemy.transform.position.z);
        enemy.hasReachedTarget = false;
        // Cleared on entry because the close-range branch sets the flag and leaves this state
        // without clearing it.
        isAttacking = false;
    }
    public override void OnUpdate(EnemyAI enemy)
    {
        if (isAttacking) return;

        Vector3 playerPos = enemy.player.position;
        lastTargetPosition = new Vector3(playerPos.x, enemy.transform.position.y, enemy.transform.position.z);

        // This is a horizontal distance only. For example, enemy x=4 and player x=5.2 give 1.2,
        // which is within 1.5, so the selector branch runs.
        float distance = Mathf.Abs(enemy.transform.position.x - lastTargetPosition.x);

        enemy.FaceTo(lastTargetPosition);

        if (distance <= attackCheckRange)
        {
            isAttacking = true;
            enemy.TransitionTo(randomAttackSelectorNode);
        }
        else
        {
            isAttacking = true;
            // The dash uses the target captured this frame, and the flag stays set until the
            // coroutine ends.
            enemy.StartCoroutine(PerformDashAttack(enemy, lastTargetPosition));
        }
    }

    public override void OnExit(EnemyAI enemy)
    {
        Debug.Log("[ChaseStateNode] OnExit");
    }

    // 通常攻撃（近距離）
    IEnumerator PerformNormalAttack(EnemyAI enemy)
    {
        enemy.PlayAnimation("ATTACK1", loop: false);

        // アニメーション完了を待機
        yield return new WaitUntil(() => !enemy.IsAnimationPlaying());

        enemy.hasReachedTarget = false;
        isAttacking = false;
    }

    // ダッシュスラッシュ攻撃（遠距離）
    IEnumerator PerformDashAttack(EnemyAI enemy, Vector3 target)
    {
        enemy.PlayAnimation("DASH_SLASH1", loop: false);

        // キャストポイント到達まで移動を停止
        yield return new WaitForSeconds(0.1f);

        // 急ダッシュの移動を一定時間付ける（0.2〜0.3秒のイメージ）
        float dashDuration = 0.3f;
        float elapsed = 0f;
        Vector3 startPosition = enemy.transform.position;
        // The casts drop Z, and because the target shares the enemy's Y, the direction is a unit
        // vector along +X or -X.
        Vector3 dashDirection = ((Vector2)target - (Vector2)startPosition).normalized;

        while (elapsed < dashDuration)
        {
            // The dash moves at twice moveSpeed for about 0.3 seconds, covering roughly 0.6 ×
            // moveSpeed units.
            enemy.transform.Translate(dashDirection * Time.deltaTime * enemy.moveSpeed * 2f); // ダッシュスピードを2倍に
            elapsed += Time.deltaTime;
            yield return null;
        }

        // ダッシュスラッシュのキャストポイント到達
        enemy.hasReachedTarget = true;

        // アニメーション完了を待機
        yield return new WaitUntil(() => !enemy.IsAnimationPlaying());

        // ダッシュ攻撃完了
        enemy.hasReachedTarget = false;
        isAttacking = false;
    }
}
