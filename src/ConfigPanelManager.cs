/*
 * Shows and hides a settings panel. Every listed button toggles it, and while it is open, a left
 * click that a UI raycast finds on the BackArea object or its children closes it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConfigPanelManager : MonoBehaviour
{
    [Header("設定パネル本体")]
    [SerializeField] private GameObject configPanel;

    [Header("開閉トリガーボタン（複数対応）")]
    [SerializeField] private List<Button> settingButtons = new List<Button>();

    [Header("BackAreaオブジェクト")]
    [SerializeField] private GameObject backArea;

    /// <summary>
    /// Hides the panel at start and wires each button; null entries in the list are skipped.
    /// </summary>
    void Start()
    {
        if (configPanel != null)
        {
            configPanel.SetActive(false); // 初期状態は非表示
        }

        foreach (var btn in settingButtons)
        {
            if (btn != null)
            {
                btn.onClick.AddListener(ToggleConfigPanel);
            }
        }
    }
    void Update()
    {

        // Checks only while the panel is open, and only on the frame the left button goes down.
        if (configPanel != null && configPanel.activeSelf && Input.GetMouseButtonDown(0))
        {
            // BackAreaのクリック判定のみ
            if (IsClickedOnUI(backArea))
            {
                Debug.Log("[ConfigPanelManager] BackAreaクリック → ConfigPanelを閉じる");
                configPanel.SetActive(false);
                return;
            }

        }
    }
    void ToggleConfigPanel()
    {
        if (configPanel == null)
        {
            return;
        }

        bool isActive = configPanel.activeSelf;
        configPanel.SetActive(!isActive);
        Debug.Log($"[ConfigPanelManager] ConfigPanel 表示切替: {!isActive}");
    }
    /// <summary>
    /// UIのヒット判定（複数UIが重なっていてもtargetUIと子オブジェクトなら true）
    /// </summary>
    private bool IsClickedOnUI(GameObject targetUI)
    {
        // Without a BackArea, clicks never close the panel; only the buttons do.
        if (targetUI == null) return false;

        var pointerData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
        {
            position = Input.mousePosition
        };

        var results = new List<UnityEngine.EventSystems.RaycastResult>();
        // RaycastAll returns every UI hit under the pointer, not just the topmost, so a BackArea
        // behind other graphics still counts.
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerData, results);

        foreach (var result in results)
        {
            if (result.gameObject == targetUI || result.gameObject.transform.IsChildOf(targetUI.transform))
            {
                return true;
            }
        }

        return false;
    }
}
