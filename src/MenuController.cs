/*
 * Runs the pause menu and its controls, skill, config and credits sub panels. Tab or a right click
 * toggles the menu, and the menu buttons switch to one sub panel at a time. A left click on any of
 * backAreas returns to the menu or, when MapUIManager reports its skill panel came from the map,
 * closes that skill panel instead. openedFromMenu tells CloseSkillPanel whether to reopen the
 * menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class MenuController : MonoBehaviour
{
    public static MenuController Instance;

    public GameObject menuPanel;    // メインメニュー
    public GameObject controlsPanel; // 操作方法パネル
    public GameObject skillPanel;   // スキル説明パネル
    public GameObject configPanel; // Config パネル
    public GameObject creditsPanel; // クレジットパネル

    public Button closeButton;      // 閉じるボタン（クローズボタン）
    public Button controlsButton;   // 操作方法ボタン
    public Button skillButton;      // スキル説明ボタン
    public Button configButton;		// Config ボタン
    public Button creditsButton;    // クレジットボタン
    public List<GameObject> backAreas; // バック（余白）エリアのカード

    private GraphicRaycaster graphicRaycaster;
    private EventSystem eventSystem;

    private bool openedFromMenu = false;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        //Canvas, EventSystem のレイキャスト設定
        graphicRaycaster = FindObjectOfType<GraphicRaycaster>();
        eventSystem = FindObjectOfType<EventSystem>();

        // Every panel starts hidden, so the first Tab opens the plain menu.
        menuPanel.SetActive(false);
        controlsPanel.SetActive(false);
        skillPanel.SetActive(false);
        configPanel.SetActive(false);
        creditsPanel.SetActive(false);

        closeButton.onClick.AddListener(CloseMenu);
        controlsButton.onClick.AddListener(ShowControlsPanel);
        skillButton.onClick.AddListener(ShowSkillPanelFromMenu);
        configButton.onClick.AddListener(ShowConfigPanel);
        creditsButton.onClick.AddListener(ShowCreditsPanel);
    }

    private void Update()
    {
        // Tabキーまたは右クリックでメニューを開閉する
        if (Input.GetKeyDown(KeyCode.Tab) || Input.GetMouseButtonDown(1))
        {
            Debug.Log("ToggleMenu() triggered by Tab or Right Click");
            // The new state depends only on menuPanel. With a sub panel showing and the menu
            // hidden, Tab shows the menu and ToggleMenu hides the sub panel. Pressing it again
            // closes everything.
            ToggleMenu(!menuPanel.activeSelf);
        } 
        // 左クリックがBackAreaに当たったかチェック
        if (Input.GetMouseButtonDown(0))
        {
            // This runs on every left click, including when the menu is closed. Because of the
            // break, only the first back area hit is handled.
            foreach (var backArea in backAreas)
            {
                if (IsClickedOnUI(backArea))
                {
                    // This asks MapUIManager rather than the local openedFromMenu flag, so the map
                    // path wins whenever MapUIManager's skill panel was opened from the map.
                    if (MapUIManager.Instance.IsOpenedFromMap())
                    {
                        // マップから開いたスキルパネルかつ Back クリック -> スキルUIを閉めるだけ（メニューは開かない）
                        Debug.Log("BackArea clicked -> Closing skill panel without opening menu");
                        MapUIManager.Instance.CloseSkillPanel();
                    }
                    else
                    {
                        // メニューから開いた場合 -> メニューを開く
                        Debug.Log("BackArea clicked -> ShowMenu() called");
                        ShowMenu();
                    }
                    break;  // 1つのBackAreaが反応したら処理終了
                }
            }
        }
    }

    public void ToggleMenu(bool show)
    {
        // Whatever show is, all four sub panels are hidden, so toggling never leaves a sub panel
        // stacked over the menu.
        menuPanel.SetActive(show);
        controlsPanel.SetActive(false);
        skillPanel.SetActive(false);
        configPanel.SetActive(false);
        creditsPanel.SetActive(false);
        Debug.Log($"ToggleMenu({show}) called → メニュー: {(show ? "開く" : "閉じる")}");
    }

    public void OpenSkillPanelDirectlyFromMenu()
    {
        ToggleMenu(false);
        skillPanel.SetActive(true);
        Debug.Log("OpenSkillPanelDirectlyFromMenu() called → スキルパネル表示＆プレイヤー操作ON");
    }

    private void CloseMenu()
    {
        Debug.Log("CloseMenu() called -> menuPanel disabled");
        menuPanel.SetActive(false);
    }

    private void ShowControlsPanel()
    {
        Debug.Log("ShowControlsPanel() called");
        menuPanel.SetActive(false);
        controlsPanel.SetActive(true);
    }

    private void ShowSkillPanelFromMenu()
    {
        Debug.Log("ShowSkillPanelFromMenu() called -> opening skill panel from menu");
        // The flag stays true until ShowSkillPanelFromMap sets it back. CloseSkillPanel reads it
        // but does not clear it.
        openedFromMenu = true;  // メニューから開いたことを記録
        menuPanel.SetActive(false);
        skillPanel.SetActive(true);
    }

    public void ShowSkillPanelFromMap()
    {
        Debug.Log("ShowSkillPanelFromMap() called -> opening skill panel from map");
        openedFromMenu = false;  // カード判定から開いた場合は Esc から開いたわけではない
        MapUIManager.Instance.OpenSkillPanel(false);
    }

    //Configパネルを開く
    private void ShowConfigPanel()
    {
        Debug.Log("ShowConfigPanel() called");
        menuPanel.SetActive(false);
        configPanel.SetActive(true);
    }

    //クレジットパネルを開く
    private void ShowCreditsPanel()
    {
        Debug.Log("ShowCreditsPanel() called");
        menuPanel.SetActive(false);
        creditsPanel.SetActive(true);
    }

    /// <summary>
    /// Unlike MapUIManager.CloseSkillPanel, this leaves mapUI alone and only chooses between
    /// showing the menu and showing nothing.
    /// </summary>
    public void CloseSkillPanel()
    {
        Debug.Log("MenuController.CloseSkillPanel() called. openedFromMenu: " + openedFromMenu);

        skillPanel.SetActive(false);

        if (openedFromMenu)
        {
            // メニューから開いた場合はメニューに戻る
            Debug.Log("Returning to menu from MenuController -> ShowMenu() called");
            ShowMenu();
        }
        else
        {
            // マップからのスキル判定UIではメニューを開かず閉じる
            Debug.Log("Closing skill panel without opening menu -> menuPanel disabled");
            menuPanel.SetActive(false);
        }
    }

    public void ShowMenu()
    {
        Debug.Log("ShowMenu() called -> menuPanel enabled");
        controlsPanel.SetActive(false);
        skillPanel.SetActive(false);
        configPanel.SetActive(false);
        creditsPanel.SetActive(false);

        menuPanel.SetActive(true);
    }

    private bool IsClickedOnUI(GameObject targetUI)
    {
        // クリックされた位置に何があるかチェック
        PointerEventData pointerData = new PointerEventData(eventSystem)
        {
            position = Input.mousePosition
        };

        List<RaycastResult> results = new List<RaycastResult>();
        graphicRaycaster.Raycast(pointerData, results);

        foreach (RaycastResult result in results)
        {
            // IsChildOf also holds when the transform is targetUI itself, so a hit on the area or
            // on any nested graphic counts.
            if (result.gameObject == targetUI || result.gameObject.transform.IsChildOf(targetUI.transform))
            {
                return true;
            }
        }

        return false;
    }
}
