/*
 * Runs a basic attack for an enemy state. Entry starts a coroutine on the EnemyAI that faces the
 * player and plays the Inspector-set animation. It then waits the configured delay, shifts by an
 * offset mirrored by facing, and waits for the animation to end or for damage. busy blocks
 * re-entry until exit or the end of the coroutine. node.Continue is called only if the enemy was
 * not damaged.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class NormalAttackBehaviour : MonoBehaviour, IEnemyStateBehaviour
{
    private bool busy = false;
    private Coroutine attackRoutine;
    public string animationName = "ATTACK1";

    public void OnStateEnter(EnemyAI enemy, MonoStateNode node)
    {
        if (busy) return;
        busy = true;
        attackRoutine = enemy.StartCoroutine(DoAttack(enemy, node));
    }

    public void OnStateUpdate(EnemyAI e, MonoStateNode n) { }

    public void OnStateExit(EnemyAI e, MonoStateNode n)
    {
        busy = false;
        if (attackRoutine != null) e.StopCoroutine(attackRoutine); // 出たステートの攻撃は続けない
    }

    private IEnumerator DoAttack(EnemyAI enemy, MonoStateNode node)
    {
        // Facing is applied at the coroutine's first step, before the config and facing sign are
        // read below.
        enemy.FaceTo(enemy.player.position);

        var config = node.behaviours
            .FirstOrDefault(w => w.behaviourTypeName == GetType().FullName);

        float delay     = config?.moveDelay ?? 0f;
        float facingSign = Mathf.Sign(enemy.transform.localScale.x); // 右向きなら +1、左向きなら −1
        // Example: moveOffsetX 1.5 with a negative X scale gives an X offset of -1.5.
        Vector3 offset   = config != null
                            ? new Vector3(config.moveOffsetX * facingSign, config.moveOffsetY, 0f)
                            : Vector3.zero;
        float moveTime   = config?.moveTime ?? 0f;

        enemy.PlayAnimation(animationName, false);

        /* ---- ディレイ ---- */
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        /* ---- オフセットX & Y で移動 ---- */
        if (offset != Vector3.zero)
            yield return MoveUtility.MoveBy(enemy.transform, offset, moveTime);

        /* ---- 後隙 ---- */
        yield return new WaitUntil(() => !enemy.IsAnimationPlaying() || enemy.isDamaged);

        // A damaged enemy leaves node.Continue to other code, but busy is still cleared so the
        // attack can run again later.
        if (!enemy.isDamaged)
            node.Continue(enemy);

        busy = false;
    }
}
