/*
 * Base class for state behaviours that guards the enter, update and exit calls with an isRunning
 * flag. It forwards to the derived Impl methods only in a valid order: a repeated enter, or an
 * update or exit without a prior enter, is ignored.
 */
using UnityEngine;

/// <summary>
/// 全ステート Behaviour の共通テンプレート
/// </summary>
public abstract class StateBehaviourBase : MonoBehaviour, IEnemyStateBehaviour
{
    protected bool isRunning;

    /* ---- IEnemyStateBehaviour 実装 ---- */
    public virtual void OnStateEnter(EnemyAI enemy, MonoStateNode node)
    {
        if (isRunning) return;           // すでに動作中なら無視
        isRunning = true;
        EnterImpl(enemy, node);
    }

    public virtual void OnStateUpdate(EnemyAI enemy, MonoStateNode node)
    {
        if (!isRunning) return;
        UpdateImpl(enemy, node);
    }

    public virtual void OnStateExit(EnemyAI enemy, MonoStateNode node)
    {
        // Because the flag is cleared here, ExitImpl runs at most once per EnterImpl.
        if (!isRunning) return;
        isRunning = false;
        ExitImpl(enemy, node);
    }

    /* ---- 派生クラスで実装する抽象メソッド ---- */
    protected abstract void EnterImpl (EnemyAI e, MonoStateNode n);
    protected abstract void UpdateImpl(EnemyAI e, MonoStateNode n);
    protected abstract void ExitImpl  (EnemyAI e, MonoStateNode n);
}
