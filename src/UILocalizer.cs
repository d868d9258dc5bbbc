/*
 * Keeps a TextMeshPro text in step with the current language. Awake caches the text component.
 * Start registers with LanguageManager, or waits in a coroutine until the singleton exists.
 * Registering subscribes UpdateText to OnLanguageChanged and applies it once. UpdateText looks up
 * translationKey, then sets both the text and the current font. OnDestroy unsubscribes.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class UILocalizer : MonoBehaviour
{
    public string translationKey;
    private TMP_Text textComponent;
    
    void Awake()
    {
        textComponent = GetComponent<TMP_Text>();

        if (textComponent == null)
        {
            Debug.LogError($"[UILocalizer] {gameObject.name} に TextMeshPro (TMP_Text) がアタッチされていません！");
            return;
        }
    }

    void Start()
    {
        if (LanguageManager.Instance == null)
        {
            Debug.LogWarning($"[UILocalizer] LanguageManager のインスタンスがまだ存在しません。遅延実行を試みます...");
            // Checked each frame until the manager appears, so the text is still set when this
            // object starts before the manager does.
            StartCoroutine(WaitForLanguageManager());
            return;
        }

        RegisterToLanguageManager();
    }

    private IEnumerator WaitForLanguageManager()
    {
        yield return new WaitUntil(() => LanguageManager.Instance != null);
        RegisterToLanguageManager();
    }

    private void RegisterToLanguageManager()
    {
        Debug.Log($"[UILocalizer] {gameObject.name} に OnLanguageChanged を登録");
        LanguageManager.Instance.OnLanguageChanged += UpdateText;
        // Apply right away instead of waiting for the next language change.
        UpdateText();
    }

    void OnDestroy()
    {
        // Skips unsubscribing when the manager no longer exists at teardown.
        if (LanguageManager.Instance != null)
        {
            LanguageManager.Instance.OnLanguageChanged -= UpdateText;
        }
    }

    public void UpdateText()
    {
        if (textComponent == null || LanguageManager.Instance == null)
        {
            Debug.LogWarning($"[UILocalizer] TextMeshPro または LanguageManager が見つかりません");
            return;
        }

        if (string.IsNullOrEmpty(translationKey))
        {
            Debug.LogWarning($"[UILocalizer] translationKey が設定されていません: {gameObject.name}");
            return;
        }

        string translatedText = LanguageManager.Instance.GetTranslation(translationKey);
        Debug.Log($"[UILocalizer] {gameObject.name} の翻訳を適用: {translationKey} → {translatedText}");
        
        textComponent.text = translatedText;
        textComponent.font = LanguageManager.Instance.GetCurrentFont();
    }
}
