/*
 * Tracks player HP with a short invincibility window after each hit. TakeDamage lowers HP and asks
 * the PlayerController on the same object for the hurt reaction. It then either starts the
 * invincibility timer or, at zero or below, clamps HP to 0 and dies. Dying plays the lose
 * animation and raises the static OnPlayerDeath event.
 */
using UnityEngine;

public class PlayerStats : MonoBehaviour
{
    public float maxHP = 100f;
    public float currentHP;
    public float invincibilityDuration = 0.5f;

    private PlayerController controller;
    private bool isInvincible = false;

    /// <summary>
    /// Static, so one subscription hears the death of any PlayerStats instance.
    /// </summary>
    public static event System.Action OnPlayerDeath;

    void Awake()
    {
        currentHP = maxHP;
        controller = GetComponent<PlayerController>();
    }

    public void TakeDamage(float damage)
    {
        if (isInvincible)
        {
            Debug.Log("[PlayerStats] 無敵中のためダメージ無効！");
            return;
        }

        // Example: 100 HP and 30 damage leave 70, and further hits are ignored for
        // invincibilityDuration.
        currentHP -= damage;

        Debug.Log($"🩸 [PlayerStats] ダメージ受けた！現在HP: {currentHP}");

        // ★ダメージアニメ＆点滅をPlayerControllerに任せる
        if (controller != null)
        {
            controller.PlayDamageReaction();
        }

        if (currentHP <= 0)
        {
            currentHP = 0f;
            isInvincible = true; // 死亡後は無敵: 追撃で Die を繰り返さない
            Die();
        }
        else
        {
            // ★自分の無敵処理はそのまま
            isInvincible = true;
            Invoke(nameof(ResetInvincibility), invincibilityDuration);
        }
    }

    void ResetInvincibility()
    {
        isInvincible = false;
        Debug.Log("[PlayerStats] 無敵解除");
    }

    void Die()
    {
        Debug.Log("💀 [PlayerStats] プレイヤー死亡！");

        if (controller != null)
        {
            controller.PlayLoseAnimation();
        }

        OnPlayerDeath?.Invoke();
    }
}
