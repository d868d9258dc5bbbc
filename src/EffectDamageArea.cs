/*
 * Damages objects that enter its 2D trigger, provided their layer is in the mask and they carry
 * EnemyStats. It can switch its own collider off after a set time and can destroy itself on hit.
 * Init, called by the spawner, overwrites the settings and restarts the timer.
 */
using UnityEngine;

public class EffectDamageArea : MonoBehaviour
{
    [Header("ダメージ設定")]
    public float damage = 10f;
    [Tooltip("衝突対象レイヤー (複数可)")]
    public LayerMask targetLayers = ~0;

    [Header("寿命 / 自壊")]
    public bool destroyOnHit = true;   // ヒットしたら Destroy する場合
    public float activeTime = 0.2f;   // Collider 有効時間（秒）
    public bool autoDisableCol = false;    // Time 経過で Collider を切る

    private float timer;
    private Collider2D col;

    void Awake() => col = GetComponent<Collider2D>();

    /// <summary>
    /// Leaves destroyOnHit as set on the component. disableAfter drives the timed collider
    /// shutdown.
    /// </summary>
    public void Init(float dmg, float life, LayerMask mask, bool disableAfter)
    {
        damage = dmg;
        activeTime = life;
        targetLayers = mask;
        autoDisableCol = disableAfter;
        ResetTimer();
    }

    void OnEnable() => ResetTimer();

    void ResetTimer()
    {
        timer = activeTime;
        if (col != null) col.enabled = true;
    }

    void Update()
    {
        if (!autoDisableCol) return;

        timer -= Time.deltaTime;
        if (timer <= 0f && col.enabled)
            col.enabled = false;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Shifts 1 by the layer index to get that layer's bit, for example layer 8 gives 256, and
        // tests it against the mask.
        if (((1 << other.gameObject.layer) & targetLayers) == 0) return;

        // 相手側補正
        var stats = other.GetComponent<EnemyStats>();
        if (stats != null)
        {
            // Unnormalized direction from this effect toward the target.
            Vector2 normal = other.transform.position - transform.position;
            stats.TakeDamage(damage, normal);
        }

        // Any layer-matching contact destroys the effect, even one without EnemyStats.
        if (destroyOnHit) Destroy(gameObject);
    }
}
