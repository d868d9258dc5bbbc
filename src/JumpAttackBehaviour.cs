/*
 * Runs a jump-attack enemy state. Entry faces the player and starts a coroutine on the EnemyAI
 * that plays the animation, waits, applies a facing-mirrored offset, runs a sine-shaped vertical
 * arc, then waits for the animation. isJumping blocks re-entry until exit or the end of the
 * coroutine. Damage cuts both the arc and the recovery wait short, and in that case the coroutine
 * ends without calling node.Continue.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(EnemyAI))]
public class JumpAttackBehaviour : MonoBehaviour, IEnemyStateBehaviour
{
    private bool isJumping = false;
    private Coroutine attackRoutine;
    private const float jumpDuration =  0f;
    private const float jumpHeight   =  0f;

    public void OnStateEnter(EnemyAI enemy, MonoStateNode node)
    {
        if (isJumping) return;
        isJumping = true;

        enemy.FaceTo(enemy.player.position);
        attackRoutine = enemy.StartCoroutine(DoJumpAttack(enemy, node));
    }

    public void OnStateUpdate(EnemyAI enemy, MonoStateNode node) { }

    public void OnStateExit(EnemyAI enemy, MonoStateNode node)
    {
        isJumping = false;
        if (attackRoutine != null) enemy.StopCoroutine(attackRoutine); // 出たステートの攻撃は続けない
    }

    private IEnumerator DoJumpAttack(EnemyAI enemy, MonoStateNode node)
    {
        var config = node.behaviours
            .FirstOrDefault(w => w.behaviourTypeName == GetType().FullName);

        // Unlike the dash variants, the delay defaults to 0 when no config matches.
        float delay     = config?.moveDelay ?? 0f;
        float facingSign = Mathf.Sign(enemy.transform.localScale.x); // 右向きなら +1、左向きなら −1
        Vector3 offset  = config != null
            ? new Vector3(config.moveOffsetX * facingSign, config.moveOffsetY, 0f)
            : Vector3.zero;
        float moveTime  = config?.moveTime ?? 0f;

        // アニメーション再生（ここでは向きを固定するので facingSign は使わず左右反転式はなし）
        enemy.PlayAnimation("JUMP_ATTACK1", false);

        /* ---- ディレイ ---- */
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        /* ---- 指定オフセット分だけ移動 ---- */
        if (offset != Vector3.zero)
            yield return MoveUtility.MoveBy(enemy.transform, offset, moveTime);
        
        /* ---- ジャンプの上下移動 ---- */
        Vector3 startPos = enemy.transform.position;
        float elapsed = 0f;
        while (elapsed < jumpDuration)
        {
            if (enemy.isDamaged) break;
            float t = elapsed / jumpDuration;
            // sin(t·π) is 0 at both ends and 1 at t = 0.5, so the enemy peaks at jumpHeight
            // halfway through and returns to startPos's height.
            float yOffset = Mathf.Sin(t * Mathf.PI) * jumpHeight;
            enemy.transform.position = startPos + Vector3.up * yOffset;
            elapsed += Time.deltaTime;
            yield return null;
        }

        /* ---- 後隙 ---- */
        yield return new WaitUntil(() => !enemy.IsAnimationPlaying() || enemy.isDamaged);

        // The flag is cleared either way so a later entry can start again; when damaged, moving
        // the node on is left to other code.
        isJumping = false;
        if (!enemy.isDamaged)
            node.Continue(enemy);
    }
}
