/*
 * Deals melee damage by overlapping the player's weapon bounding box, read from a Spine slot, with
 * enemies' head and body bounding boxes. Each Attack_Hit trigger taken from PlayerController opens
 * a short window. On each frame of that window, unless dashing, enemies on enemyLayer within 3
 * units are tested with a separating-axis polygon test. Each enemy is damaged through
 * EnemyStats.TakeDamage at most once per window. OnDrawGizmos draws the same boxes in the Scene
 * view.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System.Collections.Generic;

public class SpineHitboxChecker : MonoBehaviour
{
    [Header("Player Slot & BoundingBox")]
    public SkeletonAnimation skeletonAnimation;     // プレイヤーのSkeletonAnimation
    /// <summary>
    /// The slot must currently show a BoundingBoxAttachment whose name equals hitboxName; otherwise
    /// nothing is hit that frame.
    /// </summary>
    public string hitboxSlotName = "HitArea_Weapon";  // 当たり判定スロット名
    public string hitboxName = "HitArea_Weapon";      // 当たり判定BoundingBox名
    public PlayerController playerController;         // PlayerController参照

    [Header("Enemy Layer")]
    public LayerMask enemyLayer;                     // 敵のレイヤー

    [Header("Damage Settings")]
    public float damage = 10f;                       // 与えるダメージ

    [Tooltip("攻撃判定の有効時間（秒）")]
    public float attackHitDuration = 0.2f;
    private float attackHitTimer = 0f;
    /// <summary>
    /// Cleared only when a new trigger arrives, so an enemy hit in one window can be hit again in
    /// the next.
    /// </summary>
    private HashSet<Collider2D> alreadyHitEnemies = new HashSet<Collider2D>();

    /* ---------- 攻撃フレーム中だけ判定 ---------- */
    void Update()
    {
        if (playerController == null) return;

        // ① Spine-Event でヒットフレームが来たら判定開始
        if (playerController.ConsumeAttackTrigger())
        {
            attackHitTimer = attackHitDuration;
            alreadyHitEnemies.Clear();         // 連続ヒット防止用
        }

        // ② 判定ウィンドウが開いているなら
        if (attackHitTimer > 0f)
        {
            // The window keeps counting down during a dash, so a dash can use up part or all of
            // it.
            attackHitTimer -= Time.deltaTime; // ダッシュ中も判定時間は減る

            if (playerController.IsDashing()) return;

            // プレイヤーのHitAreaを取得
            var hitbox = GetBoundingBoxWorldVertices(hitboxSlotName, hitboxName);
            if (hitbox == null) return;

            // 周囲の敵を取得
            Collider2D[] enemies = Physics2D.OverlapCircleAll(transform.position, 3f, enemyLayer);

            // The 3-unit circle around this transform only narrows the candidates; the polygon
            // test decides the hit.
            foreach (var enemy in enemies)
            {
                // 多重ヒット防止
                if (alreadyHitEnemies.Contains(enemy)) continue;

                // The enemy's skeleton is searched on the collider's object and its children;
                // colliders with no skeleton are skipped.
                var enemySpineAnim = enemy.GetComponentInChildren<SkeletonAnimation>();
                if (enemySpineAnim == null) continue;

                // 敵のHead/Body両方
                // → 「HeadかBody、どちらでも当たっていればダメージ」
                if (IsHit(hitbox, enemySpineAnim, "DamageArea_Head", "DamageArea_Head") ||
                    IsHit(hitbox, enemySpineAnim, "DamageArea_Body", "DamageArea_Body"))
                {
                    // Recorded before damage is applied, so later frames of the window skip this
                    // enemy. Because || stops at the first hit, overlapping both head and body
                    // still deals damage once.
                    alreadyHitEnemies.Add(enemy);
                    Debug.Log($"[SpineHitboxChecker] 敵にヒット！: {enemy.name}");

                    var stats = enemy.GetComponent<EnemyStats>();
                    // The direction passed on is the enemy's position minus this transform's
                    // position, not normalized.
                    if (stats != null)
                        stats.TakeDamage(damage, enemy.transform.position - transform.position);
                }
            }
        }
    }

    private bool IsHitboxActive()
    {
        return playerController != null && playerController.IsAttacking();
    }

    private List<Vector2> GetBoundingBoxWorldVertices(string slotName, string boxName)
    {
        return GetBoundingBoxWorldVertices(slotName, boxName, skeletonAnimation);
    }

    /// <summary>
    /// Spine writes the box vertices as x,y pairs relative to the skeleton, and TransformPoint
    /// converts each pair to world space; e.g. 4 vertices give 8 floats and 4 points.
    /// </summary>
    private List<Vector2> GetBoundingBoxWorldVertices(string slotName, string boxName, SkeletonAnimation skeletonAnim)
    {
        var slot = skeletonAnim.Skeleton.FindSlot(slotName);
        if (slot == null) return null;

        var attachment = slot.Attachment as BoundingBoxAttachment;
        // The name check rejects any other bounding box currently shown in the same slot.
        if (attachment == null || attachment.Name != boxName) return null;

        var wv = new float[attachment.WorldVerticesLength];
        attachment.ComputeWorldVertices(slot, wv);

        var worldPoints = new List<Vector2>();
        for (int i = 0; i < wv.Length; i += 2)
        {
            Vector3 v = new Vector3(wv[i], wv[i + 1], 0f);
            Vector3 world = skeletonAnim.transform.TransformPoint(v);
            worldPoints.Add(new Vector2(world.x, world.y));
        }
        return worldPoints;
    }

    private bool IsHit(List<Vector2> attackerPoly, SkeletonAnimation target, string slotName, string boxName)
    {
        var defenderPoly = GetBoundingBoxWorldVertices(slotName, boxName, target);
        if (defenderPoly == null) return false;
        return PolygonsIntersect(attackerPoly, defenderPoly);
    }

    /* === ここからSAT判定 === */
    private bool PolygonsIntersect(List<Vector2> polyA, List<Vector2> polyB)
    {
        // Axes from both polygons must be tested: the polygons overlap only if no edge normal of
        // either one separates them.
        return !HasSeparatingAxis(polyA, polyB) && !HasSeparatingAxis(polyB, polyA);
    }

    private bool HasSeparatingAxis(List<Vector2> polyA, List<Vector2> polyB)
    {
        for (int i = 0; i < polyA.Count; i++)
        {
            // The modulo wraps the last vertex to the first, so the closing edge is tested too.
            int next = (i + 1) % polyA.Count;
            Vector2 edge = polyA[next] - polyA[i];
            Vector2 axis = new Vector2(-edge.y, edge.x).normalized; // 法線

            // 投影
            ProjectPolygon(polyA, axis, out float minA, out float maxA);
            // Example: A projects to [0, 2] and B to [3, 5]; since 2 < 3 there is a gap, and this
            // axis separates them.
            ProjectPolygon(polyB, axis, out float minB, out float maxB);

            // 分離軸が見つかった
            if (maxA < minB || maxB < minA)
                return true;
        }
        return false;
    }

    private void ProjectPolygon(List<Vector2> poly, Vector2 axis, out float min, out float max)
    {
        // The minimum and maximum start at the first vertex's projection, then widen over the
        // rest.
        float dot = Vector2.Dot(axis, poly[0]);
        min = max = dot;

        for (int i = 1; i < poly.Count; i++)
        {
            dot = Vector2.Dot(axis, poly[i]);
            if (dot < min) min = dot;
            if (dot > max) max = dot;
        }
    }

    // === Scene ビューで判定範囲を表示 ===
    private void OnDrawGizmos()
    {
        // The valid check avoids reading a skeleton that has not been initialized yet, e.g. in
        // edit mode.
        if (skeletonAnimation == null || !skeletonAnimation.valid) return;

        // 自キャラ
        DrawBoundingBoxGizmo(skeletonAnimation, hitboxSlotName, hitboxName, Color.red);

        // 敵
        Collider2D[] enemies = Physics2D.OverlapCircleAll(transform.position, 3f, enemyLayer);
        foreach (var enemy in enemies)
        {
            var enemySpineAnim = enemy.GetComponentInChildren<SkeletonAnimation>();
            if (enemySpineAnim == null || !enemySpineAnim.valid) continue;

            DrawBoundingBoxGizmo(enemySpineAnim, "DamageArea_Head", "DamageArea_Head", Color.green);
            DrawBoundingBoxGizmo(enemySpineAnim, "DamageArea_Body", "DamageArea_Body", Color.yellow);
        }
    }

    private void DrawBoundingBoxGizmo(SkeletonAnimation skeletonAnim, string slotName, string boxName, Color color)
    {
        var vertices = GetBoundingBoxWorldVertices(slotName, boxName, skeletonAnim);
        // Fewer than two vertices cannot form an edge, so nothing is drawn.
        if (vertices == null || vertices.Count < 2) return;

        Gizmos.color = color;
        for (int i = 0; i < vertices.Count; i++)
        {
            Vector2 a = vertices[i];
            Vector2 b = vertices[(i + 1) % vertices.Count]; // 次の頂点（最後は最初に戻る）
            Gizmos.DrawLine(a, b);
        }
    }

}
