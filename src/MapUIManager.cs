/*
 * Owns the map overlay panels and the rules for which ones show together. The interaction prompt
 * leads to the skill panel, and the arena panel gives way to enemy selection, by button or by
 * Return. mapUI is forced on while the prompt or arena panel shows and hidden while the skill
 * panel is open. It is hidden again when every panel has closed. The two opened flags record the
 * skill panel's origin until CloseSkillPanel clears them.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapUIManager : MonoBehaviour
{
    public static MapUIManager Instance;

    public GameObject mapUI;           // 常設UI
    public GameObject interactionPanel; // カード判定UI
    public GameObject skillPanel;      // スキルパネル
    public GameObject goArenaPanel;    // GoArenaのパネル
    public GameObject enemySelectionPanel; //難易度選択画面
    public Button enemySelectionCloseButton; //難易度選択画面を閉じるボタン

    private bool openedFromMenu = false;
    private bool openedFromMap = false;

    private Button interactionButton;
    private Button goArenaButton; // GoArenaボタン

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    private void Start()
    {
        SetInteractionUI(false);
        skillPanel.SetActive(false);
        goArenaPanel.SetActive(false);
        enemySelectionPanel.SetActive(false);

        // ボタンが設定されているか確認し、クリックイベントを登録
        if (interactionPanel.TryGetComponent(out interactionButton))
        {
            // The lambda wraps the call because onClick takes a parameterless action. It always
            // passes false, so a click on the prompt counts as opening from the map.
            interactionButton.onClick.AddListener(() => OpenSkillPanel(false));
        }

        if (goArenaPanel.TryGetComponent(out goArenaButton))
        {
            goArenaButton.onClick.AddListener(OpenEnemySelection);
        }
    }

    public void SetInteractionUI(bool isActive)
    {
        if (interactionPanel == null)
        {
            Debug.LogWarning("SetInteractionUI() called, but interactionPanel is null! Skipping.");
            return;
        }

        // MapUI（常設UI）は非表示にしない
        if (mapUI != null && !mapUI.activeSelf)
        {
            mapUI.SetActive(true); // **MapUIが非表示なら表示する**
        }

        interactionPanel.SetActive(isActive);
    }

    public void OpenSkillPanel(bool fromMenu = false)
    {
        openedFromMenu = fromMenu;
        // Exactly one of the two flags is true after this call, and both stay set until
        // CloseSkillPanel resets them.
        openedFromMap = !fromMenu; // PCでカード判定から開いた場合はMap扱い

        // mapUI を非表示（PCパネルを表示時）
        if (mapUI != null && mapUI.activeSelf)
        {
            mapUI.SetActive(false);
            Debug.Log("OpenSkillPanel() -> MapUI hidden");
        }

        skillPanel.SetActive(true);
        Debug.Log("OpenSkillPanel() -> Skill Panel opened");
    }

    public void CloseSkillPanel()
    {
        skillPanel.SetActive(false);
        Debug.Log("CloseSkillPanel() -> Skill Panel closed");

        // mapUI を再表示（メニューから開いたわけでない場合）
        if (mapUI != null && !openedFromMenu)
        {
            mapUI.SetActive(true);
            Debug.Log("CloseSkillPanel() -> MapUI shown again");
        }

        // Worked case from the prompt: OpenSkillPanel hid mapUI and the block above shows it
        // again. SetInteractionUI(false) hides the prompt and leaves mapUI on, and the check below
        // then hides mapUI if the arena and enemy selection panels are closed too. From the menu,
        // mapUI is left as it was and MenuController reopens its menu.
        if (openedFromMenu)
        {
            // ESCメニューから開いたスキルパネルを閉じる場合 -> メニューに戻る
            MenuController.Instance.ShowMenu();
        }
        else if (openedFromMap)
        {
            // PCアイコンから開いたスキルパネルを閉じる場合 -> マップUIに戻る（ただし、全UIが閉じたら mapUI を非表示）
            SetInteractionUI(false);

            // 全てのUIが閉じていたら mapUI もオートで隠す
            if (mapUI != null && !skillPanel.activeSelf && !interactionPanel.activeSelf && !goArenaPanel.activeSelf && !enemySelectionPanel.activeSelf)
            {
                mapUI.SetActive(false);
            }
        }

        openedFromMenu = false;
        openedFromMap = false;
    }

    public void OpenGoArenaUI()
    {
        if (mapUI != null && !mapUI.activeSelf)
        {
            mapUI.SetActive(true);
        }
        goArenaPanel.SetActive(true);
    }

    public void CloseGoArenaUI()
    {
        if (goArenaPanel == null)
        {
            Debug.LogWarning("CloseGoArenaUI() called, but goArenaPanel is null! Skipping.");
            return;
        }

        goArenaPanel.SetActive(false);

        // 全てのUIが閉じていたら mapUI もオートで隠す
        if (mapUI != null && !skillPanel.activeSelf && !interactionPanel.activeSelf && !goArenaPanel.activeSelf && !enemySelectionPanel.activeSelf)
        {
            mapUI.SetActive(false);
        }
    }

    public void OpenEnemySelection()
    {
        goArenaPanel.SetActive(false);
        enemySelectionPanel.SetActive(true);
    }

    public bool IsOpenedFromMap()
    {
        return openedFromMap;
    }

    private void Update()
    {
        // Return reaches the same methods as the buttons. Both checks run, so Return acts on both
        // panels if both are active.
        if (interactionPanel.activeSelf && Input.GetKeyDown(KeyCode.Return))
        {
            OpenSkillPanel(false);
        }

        if (goArenaPanel.activeSelf && Input.GetKeyDown(KeyCode.Return))
        {
            OpenEnemySelection();
        }
    }
}
