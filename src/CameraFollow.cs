/*
 * Keeps the camera centred on a target plus an offset, clamped to a rectangle on X and Y, with the
 * camera's own Z left unchanged. Start snaps it straight to that point, and LateUpdate then eases
 * toward the same clamped point each frame.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    // カメラが追いかけるターゲット
    public Transform target;

    // ターゲットとのオフセット（カメラの位置を調整する）
    public Vector3 offset;

    // カメラの滑らかさ
    public float smoothSpeed = 0.125f;

    // カメラの移動範囲
    public Vector2 minPosition;
    public Vector2 maxPosition;

    private void Start()
    {
        // カメラの位置を初期化
        if (target != null)
        {
            // カメラの位置をターゲットの位置に合わせる
            Vector3 newPosition = target.position + offset;
            newPosition.z = transform.position.z;  // カメラのZ軸位置は変更しない

            // 位置を制限
            newPosition.x = Mathf.Clamp(newPosition.x, minPosition.x, maxPosition.x);
            newPosition.y = Mathf.Clamp(newPosition.y, minPosition.y, maxPosition.y);

            transform.position = newPosition;
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update, so the target's move for this frame is already applied.
    /// Each frame covers smoothSpeed of the remaining gap: at 0.125 and 8 units away, the camera
    /// moves 1 unit, then 0.875 of the next 7, and so on.
    /// </summary>
    private void LateUpdate()
    {   
        // ターゲットがない場合は処理を終了
        if (target == null) return;

        // カメラの位置を計算（ターゲットの位置 + オフセット）
        Vector3 desiredPosition = target.position + offset;

        // 新しいカメラ位置を設定
        desiredPosition.z = transform.position.z;  // カメラのZ軸位置は変更しない

        // 移動範囲を制限
        desiredPosition.x = Mathf.Clamp(desiredPosition.x, minPosition.x, maxPosition.x);
        desiredPosition.y = Mathf.Clamp(desiredPosition.y, minPosition.y, maxPosition.y);

        // カメラを滑らかに移動
        Vector3 smoothedPosition = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed);

        // カメラに新しい位置を反映
        transform.position = smoothedPosition;
    }
}
