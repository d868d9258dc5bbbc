// Languages and config: LanguageManager with localization.json, UILocalizer, ConfigController, ConfigPanelManager.
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LanguageTests
{
    private static LanguageManager Lang => LanguageManager.Instance;
    /// <summary>
    /// The button's first child holds its label text.
    /// </summary>
    private static TMP_Text Label(string name) => Game.Find<Transform>(name).GetChild(0).GetComponent<TMP_Text>();

    [Fact]
    public void TheManagerLoadsTheLanguageAndChangesIt()
    {
        using var game = new Game("01_Playeroom");
        // With cleared preferences the manager starts in Japanese, with the Japanese font.
        Assert.Equal("メニュー", Lang.GetTranslation("menu.title"));
        Assert.Equal("勝った……！ なんとか生き残れたみたいだ。", Lang.GetDialogue("story_01"));
        Assert.Equal("NotoSansJP-Regular SDF", Lang.GetCurrentFont().name);
        bool raised = false;
        // The handler runs inside ChangeLanguage, because the flag is checked right after the
        // call.
        Lang.OnLanguageChanged += () => raised = true;
        game.Do("call LanguageManager LanguageManager.ChangeLanguage 2");
        Assert.True(raised);
        // Index 2 is stored under "Language" and switches translations, dialogue and font to
        // Korean together.
        Assert.Equal(2, PlayerPrefs.GetInt("Language"));
        Assert.Equal("메뉴", Lang.GetTranslation("menu.title"));
        Assert.Equal("방에서 기다리고 있을게. 준비되면 다시 와.", Lang.GetDialogue("story_06"));
        Assert.Equal("NotoSansKR-Regular SDF", Lang.GetCurrentFont().name);
    }

    [Fact]
    public void TextsFollowTheLanguage()
    {
        using var game = new Game("01_Playeroom");
        game.Wait(0.5f);
        // Tab opens the menu, so its button labels exist to be read.
        game.Do("key Tab");
        Assert.Equal("操作方法", Label("ControlsButton").text);
        game.Do("call LanguageManager LanguageManager.ChangeLanguage 1");
        Assert.Equal("Controls", Label("ControlsButton").text);
        // A language change swaps the label's font as well as its text.
        Assert.Equal("LiberationSans SDF", Label("ControlsButton").font.name);
        game.Do("click CreditsButton");
        Assert.Equal("Design, programming and art: the team", Game.Find<Transform>("CreditsPanel").GetChild(2).GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void ALocalizerWaitsForTheManager()
    {
        // No scene is loaded, so the localizer starts before any LanguageManager exists.
        using var game = new Game();
        var text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        text.gameObject.AddComponent<UILocalizer>().translationKey = "menu.title";
        game.Wait(0.1f);
        Assert.True(game.Logged("LanguageManager のインスタンスがまだ存在しません"));
        new GameObject("LanguageManager").AddComponent<LanguageManager>();
        game.Wait(0.1f);
        // Once a manager appears, the waiting localizer fills in its text without being touched
        // again.
        Assert.Equal("メニュー", text.text);
    }

    [Fact]
    public void TheConfigPanelChangesLanguageAndScreen()
    {
        using var game = new Game("01_Playeroom");
        game.Wait(0.5f);
        game.Do("key Tab");
        game.Do("click ConfigButton");
        game.Do("click LanguageClickArea");
        Assert.True(Game.Shown("LanguageSettingsPanel"));
        // A click at screen point 1700,300, outside the list, closes the panel and leaves the
        // language at 0.
        game.Do("click 1700 300");
        Assert.False(Game.Shown("LanguageSettingsPanel"));
        Assert.Equal(0, PlayerPrefs.GetInt("Language"));
        game.Do("click LanguageClickArea");
        game.Do("click English");
        Assert.False(Game.Shown("LanguageSettingsPanel"));
        // Picking English closes the panel and relabels the language button.
        Assert.Equal("Language: English", Label("LanguageClickArea").text);

        game.Do("click Resolution1280x720Button");
        Assert.True(game.Logged("画面サイズ変更: 1280x720 フルスクリーン: False"));
        game.Do("click Resolution1920x1080Button");
        // The window stays non-fullscreen when the resolution changes.
        Assert.Equal((1920, 1080, false), (Screen.width, Screen.height, Screen.fullScreen));
        game.Do("click FullScreenButton");
        // The fullscreen button toggles the flag and keeps the current resolution. A second press
        // turns it off again.
        Assert.True(Screen.fullScreen && game.Logged("フルスクリーン切り替え: True 解像度: 1920x1080"));
        game.Do("click FullScreenButton");
        Assert.False(Screen.fullScreen);
    }

    [Fact]
    public void TheStorySettingsButtonOpensAndTheBackAreaClosesTheConfig()
    {
        using var game = new Game("03_Scene_R");
        game.Wait(0.5f);
        game.Do("click SettingsButton");
        Assert.True(Game.Shown("ConfigPanel"));
        game.Do("click ConfigBackArea");
        Assert.False(Game.Shown("ConfigPanel"));
        game.Do("click SettingsButton");
        // The settings button toggles, so two presses leave the panel closed.
        game.Do("click SettingsButton");
        Assert.False(Game.Shown("ConfigPanel"));
    }

    [Fact]
    public void MissingKeysAndDialoguesGiveTheKeyBack()
    {
        using var game = new Game("01_Playeroom");
        // A missing key inside a known section returns its last segment and logs a warning.
        Assert.Equal("nothing", Lang.GetTranslation("menu.nothing"));
        Assert.True(game.Logged("翻訳キーが見つかりません: menu.nothing"));
        // A key with no section part is rejected as invalid and returned whole.
        Assert.Equal("config_title", Lang.GetTranslation("config_title"));
        Assert.True(game.Logged("無効な翻訳キー: config_title"));
        // A missing dialogue comes back as its id in square brackets.
        Assert.Equal("[story_99]", Lang.GetDialogue("story_99"));

        // 台詞のない言語
        typeof(LanguageManager).GetMethod("ProcessJson", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Lang,
            new object[] { "{\"languages\":[{\"language\":\"Japanese\",\"translations\":{\"menu\":{\"title\":\"M\"}}}]}" });
        Assert.True(game.Logged("Japanese のセリフデータが見つかりません"));
        Assert.Equal("[story_01]", Lang.GetDialogue("story_01"));
        Assert.Equal("M", Lang.GetTranslation("menu.title"));
    }

    [Fact]
    public void TheLanguageIsKeptAcrossARestart()
    {
        using var game = new Game("01_Playeroom");
        game.Do("call LanguageManager LanguageManager.ChangeLanguage 1");
        // Only the engine is reset. Preferences are kept, so the reload reads the English choice
        // back.
        Engine.Reset();
        Application.persistentDataPath = Application.persistentDataPath;  // 次の起動: ファイルから読み直す
        Scenes.RegisterAll();
        SceneManager.LoadSceneNow("01_Playeroom");
        game.Wait(0.5f);
        game.Do("key Tab");
        Assert.Equal("Menu", Game.Find<TMP_Text>("Title").text);
        // The reloaded menu uses the English text and font.
        Assert.Equal("LiberationSans SDF", Label("ControlsButton").font.name);
    }
}
