/*
 * Node that, on entry, picks one of two attack nodes at random and transitions the enemy to it;
 * update and exit do nothing.
 */
using UnityEngine;
using XNode;

[CreateNodeMenu("Selector/Random Attack Selector")]
public class RandomAttackSelectorNode : EnemyStateNode
{
    public EnemyStateNode normalAttack1;
    public EnemyStateNode normalAttack2;

    public override void OnEnter(EnemyAI enemy)
    {
        // The integer overload of Random.Range excludes its max, so selected is 0 or 1 with equal
        // odds.
        int selected = Random.Range(0, 2);
        Debug.Log($"[RandomAttackSelectorNode] ランダム値: {selected}");

        if (selected == 0 && normalAttack1 != null)
        {
            enemy.TransitionTo(normalAttack1);
        }
        else if (selected == 1 && normalAttack2 != null)
        {
            enemy.TransitionTo(normalAttack2);
        }
        else
        {
            // Reached when the chosen slot is unassigned; the other attack is not tried and no
            // transition happens.
            Debug.LogWarning("[RandomAttackSelectorNode] 選ばれたノードが null です！");
        }
    }

    public override void OnUpdate(EnemyAI enemy) { }
    public override void OnExit(EnemyAI enemy) { }
}
