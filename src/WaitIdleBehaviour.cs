/*
 * Enemy state behaviour that plays IDLE on entry and continues to the next node once waitTime
 * seconds of frame time have built up.
 */
using UnityEngine;

public class WaitIdleBehaviour : MonoBehaviour, IEnemyStateBehaviour
{
    public float waitTime = 2.0f;
    private float timer = 0f;

    public void OnStateEnter(EnemyAI enemy, MonoStateNode node)
    {
        timer = 0f;
        enemy.PlayAnimation("IDLE", true);
    }

    public void OnStateUpdate(EnemyAI enemy, MonoStateNode node)
    {
        timer += Time.deltaTime;
        // With waitTime 2 at 60 fps, about 120 updates pass before this holds.
        if (timer >= waitTime)
        {
            // 一定時間経過したので次ノードへ
            node.Continue(enemy);
        }
    }

    public void OnStateExit(EnemyAI enemy, MonoStateNode node)
    {
    }
}
