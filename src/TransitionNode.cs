/*
 * Node that, on entry, follows its "output" port to the linked EnemyStateNode and transitions the
 * enemy there; a missing link only logs a warning.
 */
using UnityEngine;
using XNode;

[CreateNodeMenu("Control/Transition")]
public class TransitionNode : EnemyStateNode
{
    public override void OnEnter(EnemyAI enemy)
    {
        // 出力ポートから接続先ノードを取得
        var port = GetOutputPort("output");
        if (port == null || !port.IsConnected)
        {
            Debug.LogWarning("[TransitionNode] 出力ポートが未接続です！");
            return;
        }

        // Only the single Connection is followed; the as-cast gives null when the linked node is
        // not an EnemyStateNode.
        var targetNode = port.Connection.node as EnemyStateNode;
        if (targetNode == null)
        {
            Debug.LogWarning("[TransitionNode] 遷移先ノードが見つかりません！");
            return;
        }

        enemy.TransitionTo(targetNode);
    }

    public override void OnUpdate(EnemyAI enemy) { }
    public override void OnExit(EnemyAI enemy) { }
}
