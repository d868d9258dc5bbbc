// 03_Scene_R: the story scene.
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static partial class Scenes
{
    /// <summary>
    /// Builds the story scene: one character, its play-mode patterns and dialogue, the message
    /// window with its mode buttons, the peak gauge, and finally the config panel.
    /// </summary>
    public static void StoryScene()
    {
        var canvas = Common("BGM_Scene_R", "BGMController_Scene3");

        // キャラクター: オブジェクト名 = CharacterAnimationSet.characterKey
        var skeleton = Skeleton("Jack",
            new[] { "IDLE:2", "PISTON1:1.5", "PISTON2:1.2", "FEEL1:2", "FEEL2:2", "FEEL3:2", "MOUTH1:0.5", "MOUTH2:0.6" },
            ("Body", "DamageArea_Body", -0.5f, 0f, 0.5f, 2f),
            ("Face", "DamageArea_Head", -0.3f, 2f, 0.3f, 2.6f),
            ("Peak", "DamageArea_Body", -0.6f, 0f, 0.6f, 2.2f));
        var jack = Go("Jack", null, 0f, 0f);
        var anim = SkeletonOn(jack, skeleton);
        // The Peak skin is not in skinNames; it is named by the first peak pattern below.
        Add<MultiSkinApplier>(jack, ("skinNames", new[] { "default", "Body", "Face" }));
        var coordinator = Add<AnimationCoordinator>(jack, ("skeleton", anim));
        var peak = Add<PeakCharacterController>(jack, ("skeletonAnimation", anim), ("animationCoordinator", coordinator),
            ("seController", jack.AddComponent<SEController>()));

        // プレイモード: 通常再生パターン 3 段階と Peak パターン 2 つ（1 つはスキンを替える）
        CharacterAnimationSet.NormalAnimationPattern Normal(int n, string motion, string facial, string lip) =>
            new CharacterAnimationSet.NormalAnimationPattern
            {
                motionAnimation = motion, facialAnimation = facial, lipSyncAnimation = lip,
                voiceClip = Clip($"VO_Jack_Normal{n}", 3f), seClip = Clip($"SE_Jack_Normal{n}", 1f),
                voiceStopDelay = 0.5f, seStopDelay = 1f
            };
        // Unlike the normal patterns, a peak pattern carries a 0.5 sePlayDelay and a skin name
        // with a fade-out time.
        PeakAnimationPattern Peak(int n, string motion, string facial, string lip, string skinName, float skinFadeOut) =>
            new PeakAnimationPattern
            {
                motionAnimation = motion, facialAnimation = facial, lipSyncAnimation = lip,
                voiceClip = Clip($"VO_Jack_Peak{n}", 3f), seClip = Clip($"SE_Jack_Peak{n}", 2f), sePlayDelay = 0.5f,
                voiceStopDelay = 0.5f, seStopDelay = 1f, skinName = skinName, skinFadeOutDuration = skinFadeOut
            };
        // Every motion, facial and lip-sync name used here and in the dialogue lines appears in
        // the spec list of the one skeleton this scene builds.
        var set = Asset<CharacterAnimationSet>("JackAnimationSet", ("characterKey", "Jack"),
            ("idleVoiceClip", Clip("VO_Jack_Idle", 4f)), ("idleVoiceLoop", true), ("idleVoiceStopDelay", 0.5f),
            ("normal1", Normal(1, "PISTON1", "FEEL1", "MOUTH1")),
            ("normal2", Normal(2, "PISTON1", "FEEL2", "MOUTH2")),
            ("normal3", Normal(3, "PISTON2", "FEEL3", "MOUTH1")),
            ("peakAnimationPatterns", new List<PeakAnimationPattern>
            {
                Peak(1, "PISTON2", "FEEL3", "MOUTH2", "Peak", 1.5f),
                Peak(2, "PISTON1", "FEEL1", "MOUTH1", "", 0f)
            }));

        // 台詞: Jack 3 行, Fish 0 行（飛ばされる）, Walker 3 行
        DialogueLine Line(string key, string facial, string motion, string lip, AudioClip voice, float speed = 1f, float loopEnd = 0f) =>
            new DialogueLine
            {
                textKey = key, facialAnimation = facial, motionAnimation = motion, lipSyncAnimation = lip,
                voiceClip = voice, animationSpeed = speed, motionLoopEnd = loopEnd
            };
        // story_03 and story_05 pass a null voice clip.
        var dialogue = Asset<DialogueScriptableObject>("Dialogue_Scene_R", ("characterDialogues", new List<CharacterDialogue>
        {
            new CharacterDialogue { character = "Jack", lines = new List<DialogueLine>
            {
                Line("story_01", "FEEL1", "IDLE", "MOUTH1", Clip("VO_Jack_01", 2.5f)),
                Line("story_02", "FEEL2", "PISTON1", "MOUTH1", Clip("VO_Jack_02", 2f), 1.5f, 1f),
                Line("story_03", "FEEL3", "IDLE", "MOUTH2", null)
            } },
            new CharacterDialogue { character = "Fish", lines = new List<DialogueLine>() },
            new CharacterDialogue { character = "Walker", lines = new List<DialogueLine>
            {
                Line("story_04", "FEEL1", "PISTON2", "MOUTH2", Clip("VO_Walker_04", 3f)),
                Line("story_05", "FEEL2", "IDLE", "MOUTH1", null),
                Line("story_06", "FEEL1", "PISTON1", "MOUTH2", Clip("VO_Walker_06", 2f), 0.8f)
            } }
        }));

        // メッセージウィンドウ
        var window = Ui("MessageWindow", canvas, 160f, 40f, 1600f, 300f);
        var nameText = Text("NameText", window.transform, 200f, 270f, 400f, 50f);
        var messageText = Text("MessageText", window.transform, 200f, 80f, 1500f, 180f);
        // Created early so the mode button, the Auto and Hide buttons, PeakCharacterController and
        // CharacterDialogueNotifier can all be given this instance.
        var messages = Go("MessageWindowController").AddComponent<MessageWindowController>();

        var change = ButtonUi("ChangeButton", canvas, 1700f, 980f, 180f, 70f);
        var label = Text("ModeLabel", change.transform, 1700f, 980f, 180f, 70f);
        var changer = Add<ChangeButtonController>(change.gameObject, ("messageWindowController", messages), ("modeLabelText", label));
        // The click handler is added after the controller exists, because it needs that instance.
        change.onClick.AddListener(changer.ToggleMode);

        var story = Ui("StoryModeGroup", canvas, 1480f, 350f, 360f, 80f, image: false);
        // The Auto and Hide labels have no key, so they stay in English.
        Text("Label", ButtonUi("AutoButton", story.transform, 1480f, 360f, 160f, 60f, messages.ToggleAutoMode).transform, 1480f, 360f, 160f, 60f, "Auto");
        Text("Label", ButtonUi("HideButton", story.transform, 1670f, 360f, 160f, 60f, messages.ToggleWindowVisibility).transform, 1670f, 360f, 160f, 60f, "Hide");
        var play = Ui("PlayModeGroup", canvas, 40f, 900f, 400f, 60f, image: false);
        // Only the story group starts visible.
        play.SetActive(false);
        // Both groups are created after the changer, so they are set afterwards by field name.
        Set(changer, "storyModeGroup", story);
        Set(changer, "playModeGroup", play);

        Add<MessageWindowController>(messages.gameObject, ("messageText", messageText), ("characterNameText", nameText),
            ("messageWindow", window), ("changeButton", change.gameObject),
            ("skeletonAnimations", new List<SkeletonAnimation> { anim }),
            ("characterAnimationSets", new List<CharacterAnimationSet> { set }));
        // PeakCharacterController was added before the message controller existed, so its field is
        // set here.
        Set(peak, "messageWindowController", messages);
        Add<CharacterDialogueNotifier>(jack, ("dialogueData", dialogue), ("messageWindowController", messages));

        // ゲージ: エディタでは previewFill を表示
        var gauge = Ui("PeakGauge", canvas, 40f, 980f, 400f, 40f).GetComponent<Image>();
        // The gauge starts empty.
        gauge.fillAmount = 0f;
        Add<FillPreviewer>(gauge.gameObject, ("fillImage", gauge), ("previewFill", 0.4f));
        Set(peak, "gaugeImage", gauge);

        // Built last, so the config UI comes after the message window in the canvas; its raise of
        // 160 puts the language panel's bottom at y 350, just above the window's top at 340.
        ConfigPanelUi.ConfigPanel(canvas);
    }
}
