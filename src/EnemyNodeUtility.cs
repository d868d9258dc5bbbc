/*
 * Follows a state node's named output port to the node connected to it and tells the enemy AI to
 * switch to that state. If the port is missing, is not connected, or leads to a node that is not
 * an enemy state, it logs a warning and does nothing.
 */
using UnityEngine;
using XNode;

public static class EnemyNodeUtility
{
    public static void TryTransition(this EnemyStateNode node, EnemyAI enemy, string portName = "output")
    {
        var port = node.GetOutputPort(portName);

        if (port == null)
        {
            Debug.LogWarning($"[{node.name}] ポート '{portName}' が存在しません！");
            return;
        }

        if (port == null || !port.IsConnected)
        {
            Debug.LogWarning($"[{node.name}] {portName}ポートが未接続です！");
            return;
        }

        var nextNode = port.Connection.node as EnemyStateNode;
        if (nextNode == null)
        {
            Debug.LogWarning($"[{node.name}] 出力ノードが取得できませんでした！（{portName}）");
            return;
        }

        Debug.Log($"[{node.name}] → [{nextNode.name}] にノード遷移します");
        enemy.TransitionTo(nextNode);
    }
}
