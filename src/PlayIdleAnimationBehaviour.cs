/*
 * Enemy state behaviour that starts the IDLE animation on entry, then calls node.Continue once, on
 * the first update after entry.
 */
using UnityEngine;

public class PlayIdleAnimationBehaviour : MonoBehaviour, IEnemyStateBehaviour
{
    private bool done = false;

    public void OnStateEnter(EnemyAI enemy, MonoStateNode node)
    {
        enemy.PlayAnimation("IDLE", true);
        // Reset on every entry so the one-time Continue fires again when the state is re-entered.
        done = false;
    }

    public void OnStateUpdate(EnemyAI enemy, MonoStateNode node)
    {
        if (done) return;
        // 1フレーム後に続行
        done = true;
        node.Continue(enemy);
    }

    public void OnStateExit(EnemyAI enemy, MonoStateNode node) { }
}
