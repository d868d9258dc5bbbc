/*
 * Runs one enemy attack as a state behaviour. Entering the state starts a coroutine on the EnemyAI
 * that faces the player, plays a one-shot Spine motion and optionally shifts the enemy by a
 * configured offset after a delay. It then waits for the motion to end or for a hit before handing
 * control back to the node. Timing and offset come from the node's WeightedBehaviour entry whose
 * type name equals this class's full name.
 */
using System.Linq;
using System.Collections;
using UnityEngine;

public class AssaultAttack1 : MonoBehaviour, IEnemyStateBehaviour
{
    [Tooltip("Spine Track0 に再生するモーション名")]
    public string animationName = "ASSAULT_ATTACK1";

    bool busy;
    Coroutine attackRoutine;

    public void OnStateEnter(EnemyAI enemy, MonoStateNode node)
    {
        // Re-entry is ignored while an attack is running; OnStateExit and the end of DoAttack are
        // what clear the flag again.
        if (busy) return;
        busy = true;
        // The coroutine runs on the EnemyAI, not on this component, so OnStateExit stops it
        // through that same object.
        attackRoutine = enemy.StartCoroutine(DoAttack(enemy, node));
    }

    public void OnStateUpdate(EnemyAI e, MonoStateNode n) { }
    public void OnStateExit (EnemyAI e, MonoStateNode n)
    {
        busy = false;
        if (attackRoutine != null) e.StopCoroutine(attackRoutine); // 出たステートの攻撃は続けない
    }

    IEnumerator DoAttack(EnemyAI enemy, MonoStateNode node)
    {
        // ① プレイヤーを向く
        enemy.FaceTo(enemy.player.position);

        // ② WeightedBehaviour を取得 → moveDelay / moveTime / MoveOffset
        var me = node.behaviours
                .FirstOrDefault(w => w.behaviourTypeName == GetType().FullName);

        float delay      = me != null ? me.moveDelay : 0f;
        // The sign of the X scale gives facing: with a scale of -1, an offset X of 2 becomes -2,
        // while Y stays as configured.
        float dirSign    = Mathf.Sign(enemy.transform.localScale.x);     // ← 向き  
        Vector3 offset   = me != null
            ? new Vector3(me.moveOffsetX * dirSign, me.moveOffsetY, 0) // ← X だけに掛ける
            : Vector3.zero;
        float moveTime   = me != null ? me.moveTime : 0f;

        // ③ アニメ再生
        enemy.PlayAnimation(animationName, loop: false);

        // ④ 遅延 (moveDelay)
        if (delay > 0f) yield return new WaitForSeconds(delay);

        // ⑤ 移動 (指定時間かけて MoveOffset 分だけ移動)
        if (offset != Vector3.zero)
            yield return MoveUtility.MoveBy(enemy.transform, offset, moveTime);

        // ⑥ 残りアニメを待機
        yield return new WaitUntil(() =>
            !enemy.IsAnimationPlaying() || enemy.isDamaged);

        // ⑦ 被弾でなければ遷移
        if (!enemy.isDamaged)  
            node.Continue(enemy);

        busy = false;
    }
}
