/*
 * Enemy state behaviour that starts the LOSE animation on entry and never calls node.Continue
 * itself; update and exit do nothing.
 */
using UnityEngine;

public class LoseLoopBehaviour : MonoBehaviour, IEnemyStateBehaviour
{
    public void OnStateEnter(EnemyAI enemy, MonoStateNode node)
    {
        enemy.PlayAnimation("LOSE", true);
    }

    public void OnStateUpdate(EnemyAI enemy, MonoStateNode node) { }
    public void OnStateExit(EnemyAI enemy, MonoStateNode node) { }
}
