/*
 * Draws the outline of each listed Spine bounding box in the Scene view while its slot shows an
 * attachment with the expected name. OnDrawGizmos first checks that the skeleton is usable, then
 * calls DrawBoundingBox for every entry in the list. Each box's vertices are computed by Spine,
 * mapped through the SkeletonAnimation's transform into Unity world space, and joined as a closed
 * polygon in the entry's colour.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;

[ExecuteAlways] // エディタでも描画されるようにする（他にスクリプトが無いのなら）
public class BoundingBoxGizmoDrawer : MonoBehaviour
{
    [Header("Spine")]
    public SkeletonAnimation skeletonAnimation;
    [Header("描画する境界ボックス一覧")]
    public List<GizmoBoxInfo> boxesToDraw = new List<GizmoBoxInfo>
    {
        new GizmoBoxInfo { slotName = "HitArea_Weapon",  boxName = "HitArea_Weapon", gizmoColor = Color.red },
        new GizmoBoxInfo { slotName = "HitArea_Weapon2", boxName = "HitArea_Weapon2", gizmoColor = Color.magenta },
        new GizmoBoxInfo { slotName = "HitArea_Weapon3", boxName = "HitArea_Weapon3", gizmoColor = Color.blue },
        new GizmoBoxInfo { slotName = "HitArea_Weapon4", boxName = "HitArea_Weapon4", gizmoColor = Color.green },        
        new GizmoBoxInfo { slotName = "DamageArea_Body",  boxName = "DamageArea_Body", gizmoColor = Color.yellow },
        new GizmoBoxInfo { slotName = "DamageArea_Head",  boxName = "DamageArea_Head", gizmoColor = Color.cyan }
    };

    // リストの要素をインスペクターでシリアライズ
    [System.Serializable]
    public class GizmoBoxInfo
    {
        public string slotName;
        public string boxName; // BoundingBoxAttachmentの名前(例: "HitArea_Weapon")
        public Color gizmoColor = Color.green; // デフォルト色
    }

    private void OnDrawGizmos()
    {
        // valid is false until skeleton data has loaded, and the Skeleton cannot be queried before
        // then.
        if (skeletonAnimation == null || !skeletonAnimation.valid)
            return;

        // リスト分だけDrawBoundingBoxを呼び出し
        foreach (var b in boxesToDraw)
        {
            DrawBoundingBox(b.slotName, b.boxName, b.gizmoColor);
        }
    }

    private void DrawBoundingBox(string slotName, string boxName, Color color)
    {
        var skeleton = skeletonAnimation.Skeleton;
        var slot = skeleton.FindSlot(slotName);
        if (slot == null) return;

        var attachment = slot.Attachment as Spine.BoundingBoxAttachment;
        // A slot can switch attachments during animation, so a box is drawn only while the named
        // attachment is the active one.
        if (attachment == null || attachment.Name != boxName) return;

        // ★工程1：ComputeWorldVertices で正しいワールド座標を取得
        float[] worldVertices = new float[attachment.WorldVerticesLength];
        // The array holds x,y pairs, so a four-corner box fills 8 floats and yields 4 points
        // below.
        attachment.ComputeWorldVertices(slot, worldVertices);

        // 凸多角形の頂点リストを作成
        var points = new List<Vector3>();
        for (int i = 0; i < worldVertices.Length; i += 2)
        {
            // These coordinates are relative to the skeleton root, so TransformPoint applies the
            // GameObject's position, rotation and scale, including a negative x scale used for
            // flipping.
            Vector3 localSpineSpace = new Vector3(worldVertices[i], worldVertices[i + 1], 0f);

            // ★工程2：さらに Transform で Unity空間に合わせ込み
            Vector3 scaledWorldPos = skeletonAnimation.transform.TransformPoint(localSpineSpace);

            points.Add(scaledWorldPos);
        }

        // 各エッジを繋げて描画
        Gizmos.color = color;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 start = points[i];
            // The modulo wraps the last point back to the first and closes the polygon; with 4
            // points, the edges are 0-1, 1-2, 2-3 and 3-0.
            Vector3 end = points[(i + 1) % points.Count];
            Gizmos.DrawLine(start, end);
        }
    }
}
