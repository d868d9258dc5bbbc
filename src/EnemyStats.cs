/*
 * Holds an enemy's health and reacts to hits. TakeDamage subtracts health, triggers the EnemyAI
 * damage reaction and starts knockback when a Rigidbody2D is present. When health reaches zero it
 * raises both the instance and the static death events. Knockback makes the body Dynamic on the
 * EnemyKnockback layer and applies upward impulses. It then restores the layer and makes the body
 * Static, either at once if grounded or on the next Ground collision.
 */
using UnityEngine;
using System;
using System.Collections;

public class EnemyStats : MonoBehaviour
{
    [Header("ステータス定義アセット")]
    public EnemyStatsData statsData;

    [Header("個別ステータス設定")]
    public float maxHealth = 100f;

    [Header("ノックバック回数設定")]
    [Range(1, 3)]
    public int knockbackRepeatMin = 1;
    [Range(1, 3)]
    public int knockbackRepeatMax = 3;

    [HideInInspector]
    public float currentHealth;
    public bool IsDead => currentHealth <= 0f;

    public event Action OnDeath;
    public static event Action OnAnyEnemyDeath;

    private Rigidbody2D rb;
    private EnemyAI enemyAI;
    private bool awaitingGrounded;

    void Awake()
    {
        currentHealth = maxHealth;
        rb = GetComponent<Rigidbody2D>();
        enemyAI = GetComponent<EnemyAI>();
    }

    public void TakeDamage(float damage, Vector2 hitDirection)
    {
        // Damage is dropped while dead or while the AI is invincible, so no reaction, knockback or
        // death event starts.
        if (IsDead || (enemyAI != null && enemyAI.isInvincible))
        {
            Debug.Log($"[EnemyStats] 無効なダメージ（死亡済み、または無敵）: {damage}");
            return;
        }

        currentHealth -= damage;
        Debug.Log($"🩸 [EnemyStats] ダメージ受けた！ダメージ: {damage}, 残HP: {currentHealth}");

        if (enemyAI != null)
        {
            Debug.Log($"▶ [EnemyStats] DAMAGE アニメ再生！");
            enemyAI.StartDamageReaction();
        }

        if (rb != null)
        {
            // Each accepted hit starts a separate knockback coroutine.
            StartCoroutine(ApplyKnockback(hitDirection));
        }

        if (currentHealth <= 0)
        {
            currentHealth = 0;
            Debug.Log($"💀 [EnemyStats] 死亡！");
            enemyAI?.OnDeath();
            OnDeath?.Invoke();
            OnAnyEnemyDeath?.Invoke();
        }
    }

    IEnumerator ApplyKnockback(Vector2 hitDirection)
    {
        // The upper bound of the int Random.Range is exclusive, hence the +1: min 1 and max 3 give
        // 1, 2 or 3 pushes.
        int repeatCount = UnityEngine.Random.Range(knockbackRepeatMin, knockbackRepeatMax + 1);

        // レイヤー退避
        int defaultLayer = gameObject.layer;
        gameObject.layer = LayerMask.NameToLayer("EnemyKnockback");

        rb.bodyType = RigidbodyType2D.Dynamic;

        for (int i = 0; i < repeatCount; i++)
        {
            // Only X keeps the scaled direction. Direction (1,1) with knockbackForce 5 gives about
            // (3.54, 3.54), and Y is then replaced by 3, giving (3.54, 3).
            Vector2 finalForce = hitDirection.normalized * statsData.knockbackForce;
            finalForce.y = 3f; // 上向きを強制設定

            // Velocity is cleared before each impulse so that repeated pushes do not add up.
            rb.velocity = Vector2.zero;
            rb.AddForce(finalForce, ForceMode2D.Impulse);
            yield return new WaitForSeconds(0.2f);
            rb.velocity = Vector2.zero; // ノックバック停止

            // 最後の回数でない場合のみ余韻を入れる
            if (i < repeatCount - 1)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        yield return new WaitForSeconds(0.1f); // 最後に余韻を入れて演出終了

        // レイヤー戻し
        gameObject.layer = defaultLayer;

        // 地面着地を待つフラグを立てる（すでに接地していればその場で Static 化）
        awaitingGrounded = !IsGrounded();
        // If the 0.1-unit downward ray already finds Ground, the body freezes now; otherwise
        // OnCollisionEnter2D freezes it on landing.
        if (!awaitingGrounded) rb.bodyType = RigidbodyType2D.Static;
    }
    bool IsGrounded()
    {
        RaycastHit2D hit = Physics2D.Raycast(
            transform.position,
            Vector2.down,
            0.1f,
            LayerMask.GetMask("Ground")
        );
        return hit.collider != null;
    }

    public void Heal(float amount)
    {
        // Healing is capped at maxHealth: 90 plus 20 with a max of 100 gives 100.
        currentHealth = Mathf.Min(currentHealth + amount, maxHealth);
        Debug.Log($"[EnemyStats] 回復: {amount} → 現在HP: {currentHealth}");
    }
    
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (!awaitingGrounded) return;

        // 着地を検知（Ground レイヤーと衝突したら）
        if (collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            Debug.Log("[EnemyStats] 地面に着地 → Static化！");
            rb.bodyType = RigidbodyType2D.Static;
            awaitingGrounded = false;
        }
    }
}
