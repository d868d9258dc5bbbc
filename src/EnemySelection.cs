/*
 * Drives a difficulty-selection menu. Awake hides the level list and the arena confirmation panel,
 * leaves only the NORMAL text visible, and wires every button. Picking a difficulty stores its key
 * in currentLevel, updates the texts and closes the list; Update also closes the list on a left
 * click outside any UI. Opening a sub-panel, or enabling this component, locks the player through
 * SetPlayerControls, which records the lock in controlsDisabled so OnDisable can release it.
 * Confirming with the yes button loads a scene chosen from currentLevel, using a
 * SceneTransitionManager found in the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Globalization;

public class EnemySelection : MonoBehaviour
{
    [Header("UI パネルなど")]
    [SerializeField] private Button levelSelection1;
    /// <summary>
    /// Container for the difficulty buttons; Update checks whether it is active to decide if
    /// outside clicks should close the list.
    /// </summary>
    [SerializeField] private GameObject levelSelection2;
    [SerializeField] private Button goArenaSelectionButton;
    [SerializeField] private GameObject goArenaSelectionPanel;
    [SerializeField] private Button yesButton;
    [SerializeField] private Button noButton;
    [SerializeField] private Button enemySelectionCloseButton;
    [SerializeField] private GameObject enemySelectionPanel;

    [Header("難易度ボタンと表示テキストのペアリスト")]
    [SerializeField] private List<DifficultyEntry> difficultyEntries = new List<DifficultyEntry>();

    [Header("現在選択中レベルを文字列でも保持したい場合だけ")]
    [SerializeField] private TextMeshProUGUI levelText;

    /// <summary>
    /// Starts as "NORMAL", matching the text that Awake leaves visible; GoToArena compares this
    /// value against "Skip" to pick the destination scene.
    /// </summary>
    private string currentLevel = "NORMAL";
    [Header("操作を無効化するプレイヤー")]
    [SerializeField] private PlayerController playerController;

    /// <summary>
    /// True while this component has switched the player off, so the player is locked only once and
    /// unlocked only if this component locked it.
    /// </summary>
    private bool controlsDisabled;

    private void SetDifficultyButtonsActive(bool active)
    {
        foreach (var e in difficultyEntries)
        {
            e.selectButton?.gameObject.SetActive(active);
        }
    }

    private void Awake()
    {
        // 非表示スタート
        levelSelection2?.SetActive(false);
        goArenaSelectionPanel?.SetActive(false);

        // 最初はボタンを非表示
        SetDifficultyButtonsActive(false);

        // ペア毎にイベントをセットアップ
        foreach (var entry in difficultyEntries)
        {
            // Normal 以外はあらかじめ非表示
            bool isNormal = entry.levelKey == "NORMAL";
            entry.displayText?.gameObject.SetActive(isNormal);

            if (entry.selectButton != null)
            {
                // Copied into a local so each listener captures its own entry's key.
                string key = entry.levelKey;

                entry.selectButton.onClick.AddListener(() =>
                {
                    ApplyDifficulty(key);
                    HideLevelSelection();        // 選択後にメインパネルへ戻す場合
                });
            }
        }

        // --- 既存ボタンのリスナー登録 ---
        levelSelection1?.onClick.AddListener(ShowLevelSelection2);
        goArenaSelectionButton?.onClick.AddListener(OpenGoArenaSelectionPanel);
        yesButton?.onClick.AddListener(GoToArena);
        noButton?.onClick.AddListener(() => goArenaSelectionPanel.SetActive(false));
        enemySelectionCloseButton?.onClick.AddListener(() => enemySelectionPanel.SetActive(false));
    }

    private void Update()
    {
        // levelSelection2が開いている状態で、ボタン以外をクリックしたら閉じる
        if (levelSelection2 != null && levelSelection2.activeSelf)
        {
            if (Input.GetMouseButtonDown(0))  // 左クリックが押された時
            {
                // Any UI element counts as under the pointer, including the list's own buttons, so
                // only clicks on the world close the list.
                if (!EventSystem.current.IsPointerOverGameObject()) // UIの外をクリックした場合
                {
                    Debug.Log("✅ UI外がクリックされたため非表示");
                    HideLevelSelection();
                }
            }
        }
    }

    /* ------------------- enable / disable で操作ロック ------------------- */

    private void OnEnable()
    {
        // Enabling the menu locks the player unless it is already locked.
        if (!controlsDisabled) SetPlayerControls(false);
    }

    private void OnDisable()
    {
        // Releases only a lock this component holds; SetPlayerControls can still refuse it while
        // the enemy selection panel is showing.
        if (controlsDisabled) SetPlayerControls(true);
    }

    private void ApplyDifficulty(string key)
    {
        currentLevel = key;

        // 文字列を大文字→小文字に変換し整形 (GOD → God)
        if (levelText != null)
        {
            // For example, "HARD" becomes "hard" and then "Hard".
            levelText.text = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(key.ToLower());
        }

        // 選択したレベル以外のテキストをすべて非表示にする
        foreach (var entry in difficultyEntries)
        {
            // The comparison is exact and case-sensitive, so a text shows only when its levelKey
            // matches the clicked key character for character.
            bool show = entry.levelKey == key;
            entry.displayText?.gameObject.SetActive(show);
        }

        Debug.Log("✅ 現在の難易度: " + currentLevel);
    }

    /* ------------------------------------------------------------- */
    private void SetPlayerControls(bool enable)
    {
        if (playerController == null) return;

        // ★ パネルが表示中なら「有効化」を拒否
        if (enable && enemySelectionPanel.activeInHierarchy) return;

        playerController.enabled = enable;
        controlsDisabled = !enable;
        if (enable)
        {
            playerController.ForceIdleLoop();
        }
        else
        {

            Rigidbody2D rb = playerController.GetComponent<Rigidbody2D>();
            // Zeroing the velocity stops the player from sliding while its controller is switched
            // off.
            if (rb != null) rb.velocity = Vector2.zero;
        }
    }

    private bool IsPointerOverUIObject(RectTransform targetRect)
    {
        if (targetRect == null) return false;
        Vector2 pos = Input.mousePosition;
        return RectTransformUtility.RectangleContainsScreenPoint(targetRect, pos, Camera.main);
    }



    private void ShowLevelSelection2()
    {
        levelSelection2?.SetActive(true);
        SetDifficultyButtonsActive(true);
        // Opening the list locks the player, and HideLevelSelection does not unlock it.
        SetPlayerControls(false);

    }

    private void HideLevelSelection()
    {
        levelSelection2?.SetActive(false);
        SetDifficultyButtonsActive(false); // ボタンを非表示にする
    }

    private void SetLevel(string levelName)
    {
        Debug.Log("✅ ボタンがクリックされました！: " + levelName);
        if (levelText != null)
        {
            levelText.text = levelName;
        }
    }

    private void GoToArena()
    {
        SceneTransitionManager transition = FindObjectOfType<SceneTransitionManager>();
        if (transition == null)
        {
            Debug.LogError("❌ SceneTransitionManager が見つかりません");
            return;
        }
        // Only the exact key "Skip" loads 03_Scene_R; every other value, including the default
        // "NORMAL", loads 02_Arena.
        if (currentLevel == "Skip")
        {
            transition.FadeAndLoadSceneByName("03_Scene_R");
        }
        else
        {
            transition.FadeAndLoadSceneByName("02_Arena");
        }
    }

    private void OpenGoArenaSelectionPanel()
    {
        goArenaSelectionPanel.SetActive(true);
        SetPlayerControls(false);
    }

    private void CloseGoArenaSelectionPanel()
    {
        if (goArenaSelectionPanel != null)
        {
            goArenaSelectionPanel.SetActive(false);
        }
    }

    private void CloseEnemySelectionPanel()
    {
        if (enemySelectionPanel != null)
        {
            enemySelectionPanel.SetActive(false);
        }
    }






    /// <summary>
    /// Inspector-editable pairing of a difficulty key with its select button and the text shown
    /// while that difficulty is active.
    /// </summary>
    [System.Serializable]
    public class DifficultyEntry
    {
        public string levelKey;                 // "EASY", "NORMAL", …
        public Button selectButton;             // 難易度を選ぶボタン
        public TextMeshProUGUI displayText;     // そのレベルに対応したテキスト
    }

}
