/*
 * Asset holding enemy tuning values, here only the knockback force applied on hit.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EnemyStatsData", menuName = "Enemy/Stats")]
public class EnemyStatsData : ScriptableObject
{
    [Header("被ダメ演出")]
    public float knockbackForce = 3f;
}
