/*
 * Runs the language settings popup and the screen mode controls. Awake keeps one instance as the
 * static Instance and starts with the popup hidden. Update then reads left clicks: with the popup
 * closed, a click on clickArea opens it. With it open, a click outside languagePanel closes it,
 * and a click on one of languageButtons switches language by its list position and closes the
 * popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ConfigController : MonoBehaviour
{
    public static ConfigController Instance;

    [Header("Config UI Elements")]
    public GameObject configPanel;
    public GameObject languageSettingsPanel;
    public GameObject clickArea;     //config_01-Config用のクリックエリア
    public GameObject languagePanel; //config_02-content用のクリックエリア

    [Header("Language Buttons")]
    public List<GameObject> languageButtons;

    [Header("Resolution Buttons")]
    public GameObject fullscreenButton;
    public GameObject resolution1920x1080Button;
    public GameObject resolution1280x720Button;
    
    private void Awake()
    {
        // A second copy destroys its own GameObject and returns before touching the panel, so the
        // first instance's state is left as it is.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        if (languageSettingsPanel != null)
        {
            languageSettingsPanel.SetActive(false);
        }
    }

    private void Start()
    {

        StartCoroutine(DelayedStart());
    }

    //遅延開始（LanguageManager を待つ）
    private IEnumerator DelayedStart()
    {
        yield return new WaitUntil(() => LanguageManager.Instance != null);
        // Waits until LanguageManager exists and its lookup for config_title returns something
        // other than the key itself, which this code takes as translations being ready. Nothing
        // after the wait but a log depends on it.
        yield return new WaitUntil(() => LanguageManager.Instance.GetTranslation("config_title") != "config_title");

        Debug.Log("ConfigController: 言語初期化完了");
        
    }

    private void Update()
    {
        // クリックエリアを押したら言語設定画面を開く
        if (!languageSettingsPanel.activeSelf && Input.GetMouseButtonDown(0))
        {
            if (IsClickedOnUI(clickArea))
            {
                Debug.Log("言語設定画面を開きます");
                languageSettingsPanel.SetActive(true);
                return;
            }
        }
        // languagePanelをクリックしたら言語を変更
        else if (languageSettingsPanel.activeSelf && Input.GetMouseButtonDown(0))
        {
            // 言語設定画面外をクリックしたら閉じる
            if (!IsClickedOnUI(languagePanel))
            {
                Debug.Log("言語設定画面を閉じます");
                languageSettingsPanel.SetActive(false);
                return;
            }

            // The button's index is passed on as the language number, so the order of
            // languageButtons must match LanguageManager's order. The log in ChangeLanguage shows
            // this by casting the index to LanguageManager.Language.
            for (int i = 0; i < languageButtons.Count; i++)
            {
                if (IsClickedOnUI(languageButtons[i]))
                {
                    ChangeLanguage(i);
                    return;
                }
            }
        }

    }

    private void ChangeLanguage(int langIndex)
    {
        Debug.Log($"言語を変更: {(LanguageManager.Language)langIndex}");
        LanguageManager.Instance.ChangeLanguage(langIndex);
        languageSettingsPanel.SetActive(false);
    }

    /// <summary>
    /// Matches only the exact GameObject a raycast hit, not its children, so a click landing on a
    /// child graphic of targetUI counts as a miss.
    /// </summary>
    private bool IsClickedOnUI(GameObject targetUI)
    {
        PointerEventData pointerData = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);

        foreach (RaycastResult result in results)
        {
            if (result.gameObject == targetUI)
            {
                return true;
            }
        }
        return false;
    }

    //解像度を変えるメソッド
    public void SetResolution1920x1080()
    {
        SetResolution(1920, 1080, false);

    }
    public void SetResolution1280x720()
    {
        SetResolution(1280, 720, false);
    }

    //解像度とフルスクリーンの有無を設定するメソッド
    public void SetResolution(int width, int height, bool fullscreen)
    {
        Screen.SetResolution(width, height, fullscreen);
        Screen.fullScreen = fullscreen;

        Debug.Log($"画面サイズ変更: {Screen.width}x{Screen.height} フルスクリーン: {Screen.fullScreen}");
    }

    //フルスクリーンにする
    public void SetFullScreen()
    {
        // Flips the current mode and keeps Screen.currentResolution as the size, so calling it
        // twice returns to the starting mode.
        bool fullScreen = !Screen.fullScreen;

        int width = Screen.currentResolution.width;
        int height = Screen.currentResolution.height;

        Screen.SetResolution(width, height, fullScreen);
        Screen.fullScreen = fullScreen;

        Debug.Log($"フルスクリーン切り替え: {fullScreen} 解像度: {width}x{height}");
    }

}
