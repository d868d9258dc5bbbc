// The config UI: ConfigController's click area, language panel and resolution buttons (the menu's config panel in
// 01_Playeroom and the config panel of 03_Scene_R), ConfigPanelManager's settings button and back area (03_Scene_R),
// and the labelled buttons and back-area panels that the menus are made of.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

/// <summary>
/// Every builder takes a parent plus x, y, width and height in the same 1920 by 1080 layout, and
/// returns what the caller still has to wire.
/// </summary>
public static class ConfigPanelUi
{
    // ラベル付きの領域: label が "分類.キー" なら UILocalizer で訳す
    public static GameObject Area(string name, Transform parent, float x, float y, float w, float h, string label)
    {
        var area = Ui(name, parent, x, y, w, h);
        // "config.language" is passed as both the text and the key, while "1920x1080" or "日本語" has
        // no dot, gets a null key and shows as written.
        Text("Label", area.transform, x, y, w, h, label, label.Contains('.') ? label : null);
        return area;
    }

    /// <summary>
    /// The Button sits on the area object itself, so the whole labelled area is clickable.
    /// </summary>
    public static Button Labeled(string name, Transform parent, float x, float y, float w, float h, string label) =>
        Area(name, parent, x, y, w, h, label).AddComponent<Button>();

    // 全画面のパネル（非表示で作る）: 左端の余白がバックエリア、中央にウィンドウ
    public static GameObject Panel(string name, Transform parent, out GameObject backArea)
    {
        var panel = Ui(name, parent, 0f, 0f, 1920f, 1080f, image: false);
        panel.SetActive(false);
        // The back area is named after the panel without "Panel", so "ConfigPanel" gives
        // "ConfigBackArea"; it covers the left 320 pixels, clear of the window that starts at x
        // 400.
        backArea = Area(name.Replace("Panel", "") + "BackArea", panel.transform, 0f, 0f, 320f, 1080f, "menu.back");
        Ui("Window", panel.transform, 400f, 140f, 1120f, 800f);
        return panel;
    }

    // 設定の中身: 言語のクリックエリアと言語パネル、解像度ボタン
    // languagePanelRaise: 言語パネルを上にずらす量（03_Scene_R ではメッセージウィンドウの上に出す）
    public static ConfigController Config(GameObject panel, float languagePanelRaise = 0f)
    {
        var t = panel.transform;
        Text("Title", t, 400f, 840f, 1120f, 100f, "", "config.title");
        var clickArea = Area("LanguageClickArea", t, 450f, 720f, 1020f, 90f, "config.language");
        Text("Resolution", t, 450f, 480f, 1020f, 80f, "", "config.resolution");
        var full = Labeled("FullScreenButton", t, 450f, 360f, 320f, 90f, "config.fullscreen");
        var hd = Labeled("Resolution1920x1080Button", t, 800f, 360f, 320f, 90f, "1920x1080");
        var sd = Labeled("Resolution1280x720Button", t, 1150f, 360f, 320f, 90f, "1280x720");

        var settings = Ui("LanguageSettingsPanel", t, 0f, 0f, 1920f, 1080f, image: false);
        settings.SetActive(false);
        var languagePanel = Ui("LanguagePanel", settings.transform, 710f, 190f + languagePanelRaise, 500f, 640f);
        // labels and fonts are parallel arrays, and index i is also cast to
        // LanguageManager.Language, so all three must keep the same order and length.
        string[] labels = { "日本語", "English", "한국어", "繁體中文", "简体中文" };
        string[] fonts = { "NotoSansJP-Regular SDF", "LiberationSans SDF", "NotoSansKR-Regular SDF", "NotoSansTC-Regular SDF", "NotoSansSC-Regular SDF" };
        var buttons = new List<GameObject>();
        for (int i = 0; i < labels.Length; i++)
        {
            // Button i sits at y 720 + raise - 120i, so with no raise the buttons run from 720
            // down to 240 for the fifth, inside the panel's 190 to 830; a raise moves panel and
            // buttons by the same amount.
            buttons.Add(Area(((LanguageManager.Language)i).ToString(), languagePanel.transform, 760f, 720f + languagePanelRaise - i * 120f, 400f, 90f, labels[i]));
            // Child 0 is the Label text created by Area, so each language name shows in its own
            // font.
            buttons[i].transform.GetChild(0).GetComponent<TMP_Text>().font = Font(fonts[i]);
        }

        var controller = Add<ConfigController>(panel, ("configPanel", panel), ("languageSettingsPanel", settings),
            ("clickArea", clickArea), ("languagePanel", languagePanel), ("languageButtons", buttons),
            ("fullscreenButton", full.gameObject), ("resolution1920x1080Button", hd.gameObject), ("resolution1280x720Button", sd.gameObject));
        // The listeners are added after Add returns because they need the controller instance.
        full.onClick.AddListener(controller.SetFullScreen);
        hd.onClick.AddListener(controller.SetResolution1920x1080);
        sd.onClick.AddListener(controller.SetResolution1280x720);
        return controller;
    }

    // 03_Scene_R: 設定ボタンで開閉し、バックエリアで閉じる設定パネル
    public static void ConfigPanel(Transform canvas)
    {
        var button = Labeled("SettingsButton", canvas, 1540f, 980f, 140f, 70f, "menu.config");
        var panel = Panel("ConfigPanel", canvas, out var backArea);
        // With a raise of 160, the language panel starts at y 350.
        Config(panel, 160f);
        Add<ConfigPanelManager>(Go("ConfigPanelManager", canvas), ("configPanel", panel),
            ("settingButtons", new List<Button> { button }), ("backArea", backArea));
    }
}
