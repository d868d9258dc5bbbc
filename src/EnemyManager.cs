/*
 * Counts the enemies present when the scene starts and subscribes to each one's death event. When
 * the remaining count reaches zero, it asks the scene transition manager for the victory scene.
 */
using UnityEngine;

public class EnemyManager : MonoBehaviour
{
    private EnemyStats[] allEnemies;
    private int enemiesRemaining;
    private SceneTransitionManager sceneTransitionManager;

    void Start()
    {
        // Only enemies that exist when Start runs are counted and subscribed.
        allEnemies = FindObjectsOfType<EnemyStats>();
        enemiesRemaining = allEnemies.Length;
        sceneTransitionManager = FindObjectOfType<SceneTransitionManager>();

        foreach (var enemy in allEnemies)
        {
            enemy.OnDeath += OnEnemyDeath;
        }
    }

    private void OnEnemyDeath()
    {
        enemiesRemaining--;
        Debug.Log($"[EnemyManager] 敵が倒された！残り: {enemiesRemaining}");

        if (enemiesRemaining <= 0)
        {
            Debug.Log("[EnemyManager] 全ての敵を撃破 → 勝利処理へ");
            if (sceneTransitionManager != null)
            {
                sceneTransitionManager.TriggerVictoryScene();
            }
            else
            {
                Debug.LogError("[EnemyManager] SceneTransitionManager が見つかりません！");
            }
        }
    }
}
