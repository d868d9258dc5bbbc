/*
 * Keeps a single persistent localization service: the first instance survives scene loads and
 * later ones destroy themselves. The chosen language is stored as an int in PlayerPrefs,
 * defaulting to Japanese. A JSON file in StreamingAssets holds every language. Only the entry
 * whose name equals the current enum name is copied, into a category→key→text table for UI strings
 * and a flat table for dialogue. Lookups fall back to the key, and ChangeLanguage reloads the
 * tables before raising OnLanguageChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.IO;
using Newtonsoft.Json;

public class LanguageManager : MonoBehaviour
{
    /// <summary>
    /// Set only by the first Awake; later copies destroy themselves without touching it.
    /// </summary>
    public static LanguageManager Instance;
    /// <summary>
    /// Gives the enum name, e.g. "ChineseSimplified", which is the exact string matched against
    /// each JSON entry's language field.
    /// </summary>
    public string CurrentLanguage => currentLanguage.ToString();

    [Header("フォント設定")]
    public TMP_FontAsset fontJapanese;
    public TMP_FontAsset fontEnglish;
    public TMP_FontAsset fontKorean;
    public TMP_FontAsset fontChineseSimplified;
    public TMP_FontAsset fontChineseTraditional;

    private Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>>();
    /// <summary>
    /// Replaced as a whole on each successful load, so references taken earlier keep the old lines.
    /// </summary>
    private Dictionary<string, string> dialogueTranslations = new Dictionary<string, string>(); // ✅ セリフ用
    private Language currentLanguage;

    public event Action OnLanguageChanged;

    /// <summary>
    /// Positions matter: the stored PlayerPrefs int and ChangeLanguage's argument are these
    /// indices, e.g. 3 is ChineseTraditional.
    /// </summary>
    public enum Language
    {
        Japanese,
        English,
        Korean,
        ChineseTraditional,
        ChineseSimplified
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Debug.Log("[LanguageManager] インスタンスが作成されました");
        }
        else
        {
            Debug.LogWarning("[LanguageManager] インスタンスが既に存在するため、削除します");
            Destroy(gameObject);
            // Returning here stops a duplicate from reading settings or starting its own load.
            return;
        }

        LoadLanguage();
        StartCoroutine(LoadTranslationData());
    }

    private void LoadLanguage()
    {
        if (PlayerPrefs.HasKey("Language"))
        {
            // A stored value outside the enum still casts; it then matches no JSON entry, and
            // GetCurrentFont falls through to the English font.
            currentLanguage = (Language)PlayerPrefs.GetInt("Language");
        }
        else
        {
            currentLanguage = Language.Japanese;
            PlayerPrefs.SetInt("Language", (int)currentLanguage);
            PlayerPrefs.Save();
        }
    }

    public void ChangeLanguage(int langIndex)
    {
        currentLanguage = (Language)langIndex;
        PlayerPrefs.SetInt("Language", langIndex);
        PlayerPrefs.Save();
        // StartCoroutine runs the iterator synchronously up to its first yield, and
        // LoadTranslationData never yields except to stop, so the new tables are in place before
        // the event below fires.
        StartCoroutine(LoadTranslationData()); // ✅ 言語変更時にデータを再ロード
        Debug.Log("[LanguageManager] OnLanguageChanged 発火");
        OnLanguageChanged?.Invoke();
    }

    private IEnumerator LoadTranslationData()
    {
        string jsonFilePath = Path.Combine(Application.streamingAssetsPath, "localization.json");
        Debug.Log("[LanguageManager] JSONファイルのパス: " + jsonFilePath);

        if (File.Exists(jsonFilePath))
        {
            string jsonData = File.ReadAllText(jsonFilePath);
            if (string.IsNullOrEmpty(jsonData))
            {
                Debug.LogError("[LanguageManager] 読み込まれた JSON データが空です！");
                yield break;
            }

            Debug.Log("[LanguageManager] 読み込まれた JSON データ: " + jsonData);
            ProcessJson(jsonData);
        }
        else
        {
            Debug.LogError("[LanguageManager] 翻訳データの JSON ファイルが見つかりません！: " + jsonFilePath);
            yield break;
        }
    }

    private void ProcessJson(string jsonData)
    {
        try
        {
            Debug.Log("[LanguageManager] JSON の解析を開始します");

            LanguageDataWrapper wrapper = JsonConvert.DeserializeObject<LanguageDataWrapper>(jsonData);
            if (wrapper == null || wrapper.languages == null)
            {
                Debug.LogError("[LanguageManager] JSON のパースに失敗しました: データが null です");
                return;
            }

            // UI categories are cleared before the search, so a language missing from the file
            // leaves no UI strings while dialogue keeps the previous set.
            translations.Clear();
            string selectedLanguage = currentLanguage.ToString();
            bool foundLanguageData = false;

            foreach (var languageData in wrapper.languages)
            {
                Debug.Log($"[LanguageManager] JSON から取得した言語: {languageData.language}");

                if (languageData.language == selectedLanguage)
                {
                    // UI翻訳データの初期化
                    foreach (var category in languageData.translations)
                    {
                        translations[category.Key] = new Dictionary<string, string>(category.Value);
                    }

                    // ✅ セリフデータの初期化
                    if (languageData.dialogues != null)
                    {
                        dialogueTranslations = new Dictionary<string, string>(languageData.dialogues);
                        Debug.Log($"[LanguageManager] {selectedLanguage} のセリフデータがロードされました（{dialogueTranslations.Count}件）");
                    }
                    else
                    {
                        Debug.LogWarning($"[LanguageManager] {selectedLanguage} のセリフデータが見つかりません（dialogues が null）");
                        dialogueTranslations.Clear();
                    }

                    foundLanguageData = true;
                    // The first entry with a matching name wins; any later entry with the same
                    // name is ignored.
                    break;
                }
            }

            if (!foundLanguageData)
            {
                Debug.LogError($"[LanguageManager] 指定された言語データが見つかりません: {selectedLanguage}");
            }
        }
        catch (Exception ex)
        {
            // A deserialization error is logged and swallowed before any table is touched, so the
            // previous text stays in use.
            Debug.LogError($"LanguageManager: JSON の解析中にエラー: {ex.Message}");
        }
    }

    public string GetTranslation(string fullKey)
    {
        // Expects exactly one dot: "menu.start" splits into category menu and key start, while
        // "start" or "a.b.c" is returned unchanged with a warning.
        string[] splitKey = fullKey.Split('.');
        if (splitKey.Length == 2)
        {
            return GetTranslation(splitKey[0], splitKey[1]);
        }
        else
        {
            Debug.LogWarning($"[LanguageManager] 無効な翻訳キー: {fullKey}");
            return fullKey;
        }
    }

    public string GetTranslation(string category, string key)
    {
        if (translations.TryGetValue(category, out Dictionary<string, string> categoryTranslations) &&
            categoryTranslations.TryGetValue(key, out string value))
        {
            Debug.Log($"[LanguageManager] 翻訳成功: {category}.{key} → {value}");
            return value;
        }

        Debug.LogWarning($"[LanguageManager] 翻訳キーが見つかりません: {category}.{key}");
        // A miss returns only the key part, e.g. "start" for "menu.start", not the full dotted
        // key.
        return key;
    }

    public TMP_FontAsset GetCurrentFont()
    {
        switch (currentLanguage)
        {
            case Language.Japanese: return fontJapanese;
            case Language.Korean: return fontKorean;
            case Language.ChineseSimplified: return fontChineseSimplified;
            case Language.ChineseTraditional: return fontChineseTraditional;
            // English and any value outside the listed cases share this font.
            default: return fontEnglish;
        }
    }

    public string GetDialogue(string key)
    {
        if (dialogueTranslations.TryGetValue(key, out var text))
        {
            return text;
        }

        Debug.LogWarning($"[LanguageManager] セリフ翻訳キーが見つかりません: {key}");
        // Missing dialogue comes back wrapped in brackets, e.g. "[intro_01]", unlike UI lookups,
        // which return the bare key.
        return $"[{key}]";
    }

    /// <summary>
    /// Mirrors the JSON root: an object with a languages array, mapped by Newtonsoft by field name.
    /// </summary>
    [System.Serializable]
    private class LanguageDataWrapper
    {
        public List<LanguageData> languages;
    }

    [System.Serializable]
    private class LanguageData
    {
        public string language;
        /// <summary>
        /// Category name to key to text; each category is copied into translations on load.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> translations;
        public Dictionary<string, string> dialogues; // ✅ セリフ用
    }
}
