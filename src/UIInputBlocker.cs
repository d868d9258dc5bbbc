/*
 * Disables the listed players while any watched UI object is visible and re-enables them once none
 * are. LateUpdate judges the panels' final state each frame and calls SetPlayerControls only when
 * that state changes, with controlsDisabled holding the last choice.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 監視対象UIが 1 つでも可視になったらプレイヤーを無効化し、
/// すべて非表示になったら再び有効化するスクリプト。
/// </summary>
public class UIInputBlocker : MonoBehaviour
{
    [Header("◆ 操作を停止するプレイヤー (複数可)")]
    [SerializeField] private List<PlayerController> players = new List<PlayerController>();

    [Header("◆ 監視対象 UI (Panel, Window など)")]
    [SerializeField] private List<GameObject> uiObjects = new List<GameObject>();

    // いま無効にしているかどうかを示すフラグ
    private bool controlsDisabled;

    /// <summary>
    /// activeInHierarchy treats a panel with an inactive parent as hidden. Null entries are
    /// skipped, and an empty list never disables players.
    /// </summary>
    private void LateUpdate()
    {
        // UI 判定は最後にまとめて行うことで
        // 同フレームの ShowUI / HideUI の順序問題を解消

        bool anyUIActive = uiObjects.Exists(go => go != null && go.activeInHierarchy);

        // ① UI が 1 つ以上可視 → プレイヤー無効化
        if (anyUIActive && !controlsDisabled)
        {
            SetPlayerControls(false);
        }
        // ② すべて非表示になった → プレイヤー再有効化
        else if (!anyUIActive && controlsDisabled)
        {
            SetPlayerControls(true);
        }
    }

    // ---------------- 実装部 ---------------- //

    private void SetPlayerControls(bool enable)
    {
        controlsDisabled = !enable;

        foreach (var player in players)
        {
            if (player == null) continue;

            player.enabled = enable;            // 入力コンポーネントをオン／オフ

            if (enable)
            {
                player.ForceIdleLoop();
            }
            else
            {
                // 無効化時は物理的に止めたい場合
                var rb = player.GetComponent<Rigidbody2D>();
                // Turning the component off does not stop a moving body, so its velocity is zeroed
                // here.
                if (rb) rb.velocity = Vector2.zero;
            }
        }
    }
}
