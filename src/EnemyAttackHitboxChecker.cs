/*
 * Deals damage from a Spine-animated enemy by testing its bounding-box attachments against the
 * DamageArea_Head and DamageArea_Body boxes of nearby player skeletons. A Spine event named
 * Attack_Hit opens a short window in which the weapon boxes can land one hit. Separately, weapon
 * and body boxes deal smaller repeated damage on their own cooldown timers. Each frame, Update
 * gathers colliders on playerLayer within playerSearchRadius and converts each box's vertices to
 * world space. It then decides overlap with a separating-axis test on the two polygons.
 */
using UnityEngine;
using Spine.Unity;
using System.Collections.Generic;
using Spine;

public class EnemyAttackHitboxChecker : MonoBehaviour
{
    /// <summary>
    /// One box to test: the slot to look up and the attachment name that slot must currently show
    /// for the box to count.
    /// </summary>
    [System.Serializable]
    public class HitboxInfo
    {
        public string slotName;
        public string boxName;
        public Color gizmoColor = Color.red;
    }

    public SkeletonAnimation skeletonAnimation;
    public List<HitboxInfo> weaponHitboxes = new List<HitboxInfo>();
    public List<HitboxInfo> bodyHitboxes = new List<HitboxInfo>();
    public LayerMask playerLayer;
    public float damage = 15f;
    /// <summary>
    /// Seconds the weapon check stays open after Attack_Hit; a landed hit closes it early, so one
    /// event deals damage at most once.
    /// </summary>
    public float hitCheckDuration = 0.2f;

    [Header("接触による継続ダメージ")]
    public bool enableContactDamage = true;
    public float contactDamage = 5f;
    public float contactDamageInterval = 1f;

    [Header("検索設定")]
    public float playerSearchRadius = 6f;

    [Header("本体接触によるダメージ")]
    public bool enableBodyContactDamage = true;
    public string bodyHitboxSlotName = "DamageArea_Body";
    public string bodyHitboxName = "DamageArea_Body";
    public float bodyContactDamage = 5f;
    public float bodyContactInterval = 1f;

    private float attackTimer = 0f;
    private bool triggerActive = false;
    /// <summary>
    /// Counts down every frame. While it is at or below zero the check runs each frame, and a hit
    /// resets it, so with an interval of 1 a player staying in contact takes contactDamage about
    /// once per second.
    /// </summary>
    private float contactDamageTimer = 0f;
    private float bodyContactTimer = 0f;

    void Start()
    {
        if (skeletonAnimation != null)
        {
            // The handler is subscribed once in Start, so the component only receives Spine events
            // if skeletonAnimation is assigned by then.
            skeletonAnimation.AnimationState.Event += OnSpineEvent;
        }
    }

    void OnSpineEvent(TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name == "Attack_Hit")
        {
            Debug.Log("[EnemyAttackHitboxChecker] 攻撃イベント発火！");
            triggerActive = true;
            // Each Attack_Hit restarts the full window, even if one is already open.
            attackTimer = hitCheckDuration;
        }
    }

    void Update()
    {
        // 攻撃イベントから hitCheckDuration 秒だけ武器の攻撃判定が有効（接触ダメージはこの外でも続く）
        if (triggerActive)
        {
            // Expiry is handled before the hit test, so a window that runs out this frame no
            // longer checks.
            attackTimer -= Time.deltaTime;
            if (attackTimer <= 0f)
            {
                triggerActive = false;
            }
        }

        // The query runs every frame, even when no check is due, and this one array is shared by
        // all three checks below.
        Collider2D[] players = Physics2D.OverlapCircleAll(transform.position, playerSearchRadius, playerLayer);

        // --- 武器当たり判定 ---
        if (triggerActive)
        {
            Debug.Log($"◎ players.Length = {players.Length}");
            var hit = FindHitPlayer(weaponHitboxes, players);
            if (hit != null)
            {
                // Damage goes to a PlayerStats on the collider or its parents; the window closes
                // after any overlap, even when none is found.
                hit.GetComponentInParent<PlayerStats>()?.TakeDamage(damage);
                triggerActive = false;
            }
        }

        // --- 接触による弱ダメージ ---
        if (enableContactDamage)
        {
            contactDamageTimer -= Time.deltaTime;
            if (contactDamageTimer <= 0f)
            {
                // This check tests the same weapon box list as the timed attack, but on its own
                // timer and with the smaller contactDamage.
                var hit = FindHitPlayer(weaponHitboxes, players);
                if (hit != null)
                {
                    hit.GetComponentInParent<PlayerStats>()?.TakeDamage(contactDamage);
                    // The timer only resets on a hit, so contact damage lands on the very first
                    // frame of overlap.
                    contactDamageTimer = contactDamageInterval;
                }
            }
        }

        // --- 本体接触ダメージ ---
        if (enableBodyContactDamage)
        {
            bodyContactTimer -= Time.deltaTime;
            if (bodyContactTimer <= 0f)
            {
                var hit = FindHitPlayer(bodyHitboxes, players);
                if (hit != null)
                {
                    hit.GetComponentInParent<PlayerStats>()?.TakeDamage(bodyContactDamage);
                    bodyContactTimer = bodyContactInterval;
                }
            }
        }
    }

    /// <summary>
    /// hitboxes のどれかがプレイヤーの DamageArea (Head / Body) に重なっていれば、最初のそのプレイヤーを返す (無ければ null)
    /// </summary>
    private Collider2D FindHitPlayer(List<HitboxInfo> hitboxes, Collider2D[] players)
    {
        // Returns the first collider whose skeleton overlaps any configured box, so at most one
        // player is damaged per check, and list order sets priority.
        foreach (var hitbox in hitboxes)
        {
            var attackerPoly = GetBoundingBoxWorldVertices(hitbox.slotName, hitbox.boxName);
            // A null result means the slot is missing or its box is not currently showing; that
            // box is skipped.
            if (attackerPoly == null) continue;
            foreach (var col in players)
            {
                // A player collider needs a SkeletonAnimation on itself or a child; otherwise it
                // can never be hit.
                var targetAnim = col.GetComponentInChildren<SkeletonAnimation>();
                if (targetAnim == null) continue;
                if (IsHit(attackerPoly, targetAnim, "DamageArea_Head", "DamageArea_Head") ||
                    IsHit(attackerPoly, targetAnim, "DamageArea_Body", "DamageArea_Body"))
                    return col;
            }
        }
        return null;
    }

    /// <summary>
    /// 指定スロット、指定BBのワールド座標頂点リストを返す (非表示時は null)
    /// </summary>
    private List<Vector2> GetBoundingBoxWorldVertices(string slotName, string boxName)
    {
        if (skeletonAnimation == null) return null;
        var skeleton = skeletonAnimation.Skeleton;
        var slot = skeleton.FindSlot(slotName);
        if (slot == null)
        {
            Debug.LogWarning($"[GetBoundingBoxWorldVertices] Slot '{slotName}' not found.");
            return null;
        }

        // 表示中の BoundingBoxAttachment を取得
        var attach = slot.Attachment as BoundingBoxAttachment;
        // A slot can hold other attachments, so only a bounding box with the exact configured name
        // counts. This lets animation keys switch a box on and off.
        if (attach == null || attach.Name != boxName)
        {
            Debug.Log($"[GetBoundingBoxWorldVertices] {slotName}:{boxName} → 現在非表示");
            return null;
        }

        // ワールド座標配列
        var verts = new float[attach.WorldVerticesLength];
        // Fills x,y pairs in skeleton space, so a four-corner box yields 8 floats and 4 points
        // below.
        attach.ComputeWorldVertices(slot, verts);

        // Vector2 のリストに変換
        var result = new List<Vector2>();
        for (int i = 0; i < verts.Length; i += 2)
        {
            var local = new Vector3(verts[i], verts[i + 1], 0);
            // TransformPoint applies the SkeletonAnimation object's position, rotation and scale,
            // including a flip, to reach world space.
            result.Add(skeletonAnimation.transform.TransformPoint(local));
        }
        return result;
    }
    /// <summary>
    /// targetAnimの(slotName,boxName)の頂点と攻撃側多角形が交差しているか
    /// </summary>
    private bool IsHit(List<Vector2> attackerPoly,
                             SkeletonAnimation target,
                             string slotName,
                             string boxName)
    {
        // Calls the three-argument overload, which reads the target's skeleton and returns null
        // silently instead of logging.
        var targetPoly = GetBoundingBoxWorldVertices(slotName, boxName, target);
        if (targetPoly == null) return false;
        return PolygonsIntersect(attackerPoly, targetPoly);
    }

    /// <summary>
    /// 指定スロット＋BoundingBox名のワールド座標頂点リストを返す
    /// </summary>
    private List<Vector2> GetBoundingBoxWorldVertices(string slotName,
                                               string boxName,
                                               SkeletonAnimation anim)
    {
        var skeleton = anim.Skeleton;
        var slot = skeleton.FindSlot(slotName);
        if (slot == null) return null;

        var attach = slot.Attachment as BoundingBoxAttachment;
        if (attach == null || attach.Name != boxName) return null;

        var verts = new float[attach.WorldVerticesLength];
        attach.ComputeWorldVertices(slot, verts);

        var result = new List<Vector2>();
        for (int i = 0; i < verts.Length; i += 2)
        {
            var local = new Vector3(verts[i], verts[i + 1], 0);
            result.Add(anim.transform.TransformPoint(local));
        }
        return result;
    }

    /// <summary>
    /// 2つの凸多角形がSAT（軸分離定理）で交差しているか
    /// </summary>
    private bool PolygonsIntersect(List<Vector2> polyA, List<Vector2> polyB)
    {
        // Overlap requires that no edge normal of either polygon separates them; this test is
        // exact for convex polygons.
        return !HasSeparatingAxis(polyA, polyB)
            && !HasSeparatingAxis(polyB, polyA);
    }

    /// <summary>
    /// polyAの各エッジ法線軸でpolyBのprojectionが重ならないか検査
    /// </summary>
    private bool HasSeparatingAxis(List<Vector2> polyA, List<Vector2> polyB)
    {
        for (int i = 0; i < polyA.Count; i++)
        {
            int j = (i + 1) % polyA.Count;
            Vector2 edge = polyA[j] - polyA[i];
            // エッジに垂直な法線（分離軸）
            Vector2 axis = new Vector2(-edge.y, edge.x).normalized;

            ProjectPolygon(polyA, axis, out float minA, out float maxA);
            ProjectPolygon(polyB, axis, out float minB, out float maxB);

            // 区間が完全に分離していれば分離軸あり＝非衝突
            if (maxA < minB || maxB < minA)
                return true;
        }
        return false;
    }

    /// <summary>
    /// 多角形を任意軸に投影した最小・最大をoutで返す
    /// </summary>
    private void ProjectPolygon(List<Vector2> poly, Vector2 axis, out float min, out float max)
    {
        // Starts from the first vertex, so the polygon must contain at least one point.
        float d = Vector2.Dot(axis, poly[0]);
        min = max = d;
        for (int i = 1; i < poly.Count; i++)
        {
            d = Vector2.Dot(axis, poly[i]);
            if (d < min) min = d;
            if (d > max) max = d;
        }
    }
}
