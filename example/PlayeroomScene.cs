// 01_Playeroom: the hub room.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ConfigPanelUi;
using static SceneKit;

public static partial class Scenes
{
    /// <summary>
    /// Builds the hub: the player and camera, the PC and arena triggers, the map UI, the menu with
    /// four panels, the difficulty selection, and the managers that are handed all of them.
    /// </summary>
    public static void Playeroom()
    {
        var canvas = Common("BGM_Playeroom", "BGMController_Scene1");
        Ground(40f);
        var player = Player(0f, 0f);
        player.gameObject.AddComponent<InteractionDetector>();
        // minPosition and maxPosition share y 1, so the camera's vertical range is a single value,
        // while x runs from -6 to 6.
        Add<CameraFollow>(Camera.main.gameObject, ("target", player.transform), ("offset", new Vector3(0f, 1f, 0f)),
            ("minPosition", new Vector2(-6f, 1f)), ("maxPosition", new Vector2(6f, 1f)));

        // PC（スキル変更）と GoArena の入口: トリガー
        GameObject Trigger(string name, float x)
        {
            var go = Go(name, null, x, 0f);
            Add<BoxCollider2D>(go, ("isTrigger", true), ("size", new Vector2(1.5f, 2f)), ("offset", new Vector2(0f, 1f)));
            return go;
        }
        Trigger("PC", -5f).AddComponent<InteractableObject>();
        // The arena entrance carries only the GoArena tag, while the PC carries an
        // InteractableObject component.
        Trigger("GoArena", 8f).tag = "GoArena";
        var poster = Go("Poster", null, 2f, 2.5f).AddComponent<SpriteRenderer>();

        // 常設 UI: PC と GoArena の案内（どちらもボタン）、色変えボタン
        var mapUI = Ui("MapUI", canvas, 0f, 0f, 1920f, 1080f, image: false);
        var interaction = Labeled("InteractionPanel", mapUI.transform, 760f, 60f, 400f, 100f, "map.pc").gameObject;
        var goArena = Labeled("GoArenaPanel", mapUI.transform, 760f, 180f, 400f, 100f, "map.arena").gameObject;
        // The colour button is parented to the canvas rather than MapUI, and it recolours the
        // poster sprite made above.
        var color = Labeled("ColorButton", canvas, 1620f, 960f, 280f, 100f, "map.color");
        Add<ButtonChangeColor>(color.gameObject, ("changeColorButton", color), ("targetSprite", poster));

        // メニューと各パネル
        var menu = Ui("MenuPanel", canvas, 660f, 190f, 600f, 700f);
        menu.SetActive(false);
        Text("Title", menu.transform, 660f, 790f, 600f, 100f, "", "menu.title");
        // Each key becomes both the object name and the label key, so "skill" gives SkillButton
        // labelled menu.skill; buttons step down 110 from y 670, putting Close, the fifth, at 230.
        // This order must match items[0] to items[4] as handed to MenuController.
        var items = new[] { "controls", "skill", "config", "credits", "close" }.Select((key, i) =>
            Labeled(char.ToUpper(key[0]) + key.Substring(1) + "Button", menu.transform, 710f, 670f - i * 110f, 500f, 90f, "menu." + key)).ToArray();

        var controls = Panel("ControlsPanel", canvas, out var controlsBack);
        Text("Text", controls.transform, 450f, 190f, 1020f, 700f, "", "controls.text");
        var credits = Panel("CreditsPanel", canvas, out var creditsBack);
        Text("Text", credits.transform, 450f, 190f, 1020f, 700f, "", "credits.text");
        var config = Panel("ConfigPanel", canvas, out var configBack);
        Config(config);

        var skill = Panel("SkillPanel", canvas, out var skillBack);
        Text("Title", skill.transform, 400f, 840f, 1120f, 100f, "", "skill.title");
        var dash = Labeled("DashButton", skill.transform, 500f, 560f, 400f, 120f, "skill.dash");
        var recovery = Labeled("RecoveryButton", skill.transform, 1020f, 560f, 400f, 120f, "skill.recovery");
        var dashIcon = Ui("DashIcon", skill.transform, 600f, 260f, 200f, 200f);
        var recoveryIcon = Ui("RecoveryIcon", skill.transform, 1120f, 260f, 200f, 200f);
        dashIcon.SetActive(false);
        recoveryIcon.SetActive(false);
        var skillClose = Labeled("SkillCloseButton", skill.transform, 1380f, 820f, 120f, 100f, "menu.close");
        // The skillName values must match the strings "Dash" and "Recovery" that the two button
        // listeners below pass.
        var skillChanger = Add<SkillChanger>(Go("SkillChanger", canvas), ("player", player), ("skills", new[]
        {
            new SkillChanger.SkillData { skillName = "Dash", skillIcon = dashIcon },
            new SkillChanger.SkillData { skillName = "Recovery", skillIcon = recoveryIcon }
        }));
        dash.onClick.AddListener(() => skillChanger.OnSkillButtonClicked("Dash"));
        recovery.onClick.AddListener(() => skillChanger.OnSkillButtonClicked("Recovery"));

        // 難易度選択: レベル選択ボタン, 難易度ボタン, GoArena の確認
        var selection = Ui("EnemySelectionPanel", canvas, 400f, 140f, 1120f, 800f);
        selection.SetActive(false);
        var st = selection.transform;
        var level1 = Labeled("LevelSelectionButton", st, 450f, 790f, 400f, 100f, "selection.level");
        // The level text starts as "Normal", with no localisation key.
        var levelText = Text("LevelText", st, 1100f, 790f, 260f, 100f, "Normal");
        var level2 = Ui("LevelSelection", st, 450f, 200f, 400f, 560f);
        // Each key names and labels its button, placed 110 lower than the one before (EASY at 660,
        // Skip at 220), and every displayText is stacked at the same spot (880, 790); none of
        // these keys has a dot, so none is localised.
        var entries = new[] { "EASY", "NORMAL", "HARD", "GOD", "Skip" }.Select((key, i) => new EnemySelection.DifficultyEntry
        {
            levelKey = key,
            selectButton = Labeled(key, level2.transform, 470f, 660f - i * 110f, 360f, 90f, key),
            displayText = Text("Level" + key, st, 880f, 790f, 200f, 100f, key)
        }).ToList();
        var goButton = Labeled("GoArenaButton", st, 1000f, 200f, 450f, 120f, "selection.arena");
        var confirm = Ui("ConfirmPanel", st, 900f, 380f, 560f, 300f);
        Text("Text", confirm.transform, 900f, 560f, 560f, 100f, "", "selection.confirm");
        var yes = Labeled("YesButton", confirm.transform, 940f, 400f, 220f, 100f, "selection.yes");
        var no = Labeled("NoButton", confirm.transform, 1200f, 400f, 220f, 100f, "selection.no");
        var close = Labeled("SelectionCloseButton", st, 1400f, 820f, 100f, 100f, "×");
        Add<EnemySelection>(selection, ("levelSelection1", level1), ("levelSelection2", level2), ("goArenaSelectionButton", goButton),
            ("goArenaSelectionPanel", confirm), ("yesButton", yes), ("noButton", no), ("enemySelectionCloseButton", close),
            ("enemySelectionPanel", selection), ("difficultyEntries", entries), ("levelText", levelText), ("playerController", player));

        // マネージャー
        var mapManager = Add<MapUIManager>(Go("MapUIManager", canvas), ("mapUI", mapUI), ("interactionPanel", interaction),
            ("skillPanel", skill), ("goArenaPanel", goArena), ("enemySelectionPanel", selection), ("enemySelectionCloseButton", close));
        // Wired after MapUIManager exists, because the listener needs that instance.
        skillClose.onClick.AddListener(mapManager.CloseSkillPanel);
        // backAreas lists controls, skill, config, credits, the same order in which the panels are
        // passed.
        Add<MenuController>(Go("MenuController", canvas), ("menuPanel", menu), ("controlsPanel", controls), ("skillPanel", skill),
            ("configPanel", config), ("creditsPanel", credits), ("controlsButton", items[0]), ("skillButton", items[1]),
            ("configButton", items[2]), ("creditsButton", items[3]), ("closeButton", items[4]),
            ("backAreas", new List<GameObject> { controlsBack, skillBack, configBack, creditsBack }));
        // The menu, the four panels and the selection panel are listed, but MapUI and the colour
        // button are not.
        Add<UIInputBlocker>(Go("UIInputBlocker", canvas), ("players", new List<PlayerController> { player }),
            ("uiObjects", new List<GameObject> { menu, controls, skill, config, credits, selection }));
    }
}
