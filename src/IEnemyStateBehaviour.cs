/// <summary>
/// MonoStateNode が実行するステート Behaviour の共通インターフェース
/// </summary>
public interface IEnemyStateBehaviour
{
    void OnStateEnter(EnemyAI enemy, MonoStateNode node);
    void OnStateUpdate(EnemyAI enemy, MonoStateNode node);
    void OnStateExit(EnemyAI enemy, MonoStateNode node);
}
