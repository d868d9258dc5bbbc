/*
 * Each frame, sets an image's fill to current over max health, clamped to 0–1. For example, 30 of
 * 120 gives 0.25. It also turns the UI to face along the look target's forward direction.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnemyHPUI : MonoBehaviour
{
    public EnemyStats enemyStats;
    public Image hpFillImage;
    public Transform lookTarget; // UIの向きを合わせたいターゲット（カメラやオブジェクト）
    private void Update()
    {
        if (enemyStats == null || hpFillImage == null) return;

        float currentHP = enemyStats.currentHealth;
        float maxHP = enemyStats.maxHealth;

        float fill = currentHP / maxHP;
        hpFillImage.fillAmount = Mathf.Clamp01(fill);

        // ★ UI をターゲット方向へ向かせる
        if (lookTarget != null)
        {
            transform.LookAt(transform.position + lookTarget.forward);
        }
    }
}
