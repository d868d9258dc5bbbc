// 03_Scene_R: the message window, its voices and animations, auto and hide, story and play mode.
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoryTests
{
    /// <summary>
    /// The text is read again on every access rather than cached, so each assertion sees whatever
    /// the window shows at that moment.
    /// </summary>
    private static string Name => Game.Find<TMP_Text>("NameText").text;
    private static string Message => Game.Find<TMP_Text>("MessageText").text;
    private static MessageWindowController Window => Game.Find<MessageWindowController>("MessageWindowController");
    /// <summary>
    /// Tests read Jack's tracks as follows: track 0 carries the motion, track 1 the facial
    /// animation, track 2 the lip sync, and track 3 is used by PlayModeAnimationTrack.
    /// </summary>
    private static Spine.AnimationState Jack => Game.Find<SkeletonAnimation>("Jack").AnimationState;
    private static AudioSource Voice => Game.Find<AudioSource>("VoiceAudioSource");

    // 台詞の表示文: GetDialogue の \n を改行に、欠けたキーの角括弧を外したもの
    private static string Line(string key) => LanguageManager.Instance.GetDialogue(key).Replace("\\n", "\n").TrimStart('[').TrimEnd(']');

    /// <summary>
    /// No wait before the assertions, so the first character's name and first voice clip must
    /// already be set when the scene is built.
    /// </summary>
    [Fact]
    public void TheNotifierHandsTheDialogueOverWhenEnabled()
    {
        using var game = new Game("03_Scene_R");
        Assert.Equal("Jack", Name);
        Assert.Equal("VO_Jack_01", Voice.clip.name);
    }

    [Fact]
    public void TheSceneBgmPlaysThroughTheAudioManager()
    {
        using var game = new Game("03_Scene_R");
        // Waits two seconds before checking; some child source under the audio manager must then
        // be looping the scene's track.
        game.Wait(2f);
        Assert.Contains(AudioManager.Instance.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.loop && s.clip.name == "BGM_Scene_R");
    }

    [Fact]
    public void ALineShowsItsTextVoiceAndTracks()
    {
        using var game = new Game("03_Scene_R");
        // The half-second wait comes before the first click, and that click moves the text from
        // story_01 to story_02.
        game.Wait(0.5f);
        game.Do("click MessageWindow");
        Assert.Equal(Line("story_02"), Message);
        Assert.True(Voice.isPlaying);
        Assert.Equal("VO_Jack_02", Voice.clip.name);
        var motion = Jack.GetCurrent(0);
        // Each tuple pins the clip, its speed and its playback window; here PISTON1 runs at 1.5x
        // between 0.3 and 1.
        Assert.Equal(("PISTON1", 1.5f, 0.3f, 1f), (motion.Animation.Name, motion.TimeScale, motion.AnimationStart, motion.AnimationEnd));
        var facial = Jack.GetCurrent(1);
        Assert.Equal(("FEEL2", 1f, 0.3f, 2f), (facial.Animation.Name, facial.TimeScale, facial.AnimationStart, facial.AnimationEnd));
        var lip = Jack.GetCurrent(2);
        Assert.Equal(("MOUTH1", 1.5f, 0f, 0.5f), (lip.Animation.Name, lip.TimeScale, lip.AnimationStart, lip.AnimationEnd));
        // The motion track blends in over 0.3 seconds rather than snapping from the previous clip.
        Assert.Equal(0.3f, motion.MixDuration);

        // スケルトンに無いアニメーションは警告して飛ばす
        var data = ScriptableObject.CreateInstance<DialogueScriptableObject>();
        // One Jack line whose facial name is absent from the skeleton, while its motion and lip
        // names exist.
        data.characterDialogues = new List<CharacterDialogue>
        {
            new CharacterDialogue { character = "Jack", lines = new List<DialogueLine> { new DialogueLine { textKey = "story_01", facialAnimation = "NOPE", motionAnimation = "PISTON2", lipSyncAnimation = "MOUTH2" } } }
        };
        // SetDialogueData applies the line at once: the unknown facial clip is only logged, so
        // track 1 keeps FEEL2 from the earlier line while track 0 changes to PISTON2.
        Window.SetDialogueData(data);
        Assert.True(game.Logged("アニメーション 'NOPE' は存在しません"));
        Assert.Equal(("PISTON2", "FEEL2"), (Jack.GetCurrent(0).Animation.Name, Jack.GetCurrent(1).Animation.Name));
    }

    [Fact]
    public void ClicksGoThroughBothCharactersPastTheEmptyOneToTheEnd()
    {
        using var game = new Game("03_Scene_R");
        game.Wait(0.5f);
        var names = new List<string>();
        // Five clicks move from story_01 to story_06, and the name changes from Jack to Walker on
        // the third click.
        for (int i = 0; i < 5; i++)
        {
            game.Do("click MessageWindow");
            names.Add(Name);
            // The line reached by the second click leaves the voice source silent.
            if (i == 1) Assert.False(Voice.isPlaying);
        }
        Assert.Equal(new[] { "Jack", "Jack", "Walker", "Walker", "Walker" }, names);
        Assert.Equal(Line("story_06"), Message);
        Assert.Equal("VO_Walker_06", Voice.clip.name);
        // Switching speakers must still leave a single voice source in the scene.
        Assert.Single(Engine.SceneObjects(), o => o.name == "VoiceAudioSource");

        // At the last line, a click on the window does not log the end message; the click on the
        // point 900,700 does, and the text stays on story_06.
        game.Do("click MessageWindow");
        Assert.False(game.Logged("すべてのキャラクターの台詞が終了しました"));
        game.Do("click 900 700");
        Assert.True(game.Logged("すべてのキャラクターの台詞が終了しました"));
        Assert.Equal(Line("story_06"), Message);
    }

    [Fact]
    public void ChangeSuppressedAndDisabledClicksDoNotAdvance()
    {
        using var game = new Game("03_Scene_R");
        game.Wait(0.5f);
        // Two Change clicks go to play mode and back, and neither of them moves the story on.
        game.Do("click ChangeButton");
        game.Do("click ChangeButton");
        // SuppressNextClick eats the window click after it, and disabled input ignores both the
        // window click and the point click, so the text is still story_01.
        Window.SuppressNextClick();
        game.Do("click MessageWindow");
        Window.SetInputEnabled(false);
        game.Do("click MessageWindow");
        game.Do("click 900 700");
        Assert.Equal(Line("story_01"), Message);
        Window.SetInputEnabled(true);
        game.Do("click MessageWindow");
        Assert.Equal(Line("story_02"), Message);
    }

    [Fact]
    public void AutoGoesOnByItselfAndHideTogglesTheWindow()
    {
        using var game = new Game("03_Scene_R");
        game.Wait(0.5f);
        // Auto advances one line within 2.1 seconds, and 8 more seconds cover the remaining four
        // lines, which fits roughly two seconds per line.
        game.Do("click AutoButton");
        game.Wait(2.1f);
        Assert.Equal(Line("story_02"), Message);
        game.Wait(8f);
        Assert.Equal(Line("story_06"), Message);
        game.Wait(2f);
        Assert.True(game.Logged("すべてのキャラクターの台詞が終了しました"));

        var window = Game.Find<Transform>("MessageWindow").gameObject;
        // Hide toggles the window's own active flag each time it is pressed.
        game.Do("click HideButton");
        Assert.False(window.activeSelf);
        game.Do("click HideButton");
        Assert.True(window.activeSelf);
    }

    [Fact]
    public void AnimationsPlayOnTheActiveSkeletonAndItsSetIsFound()
    {
        using var game = new Game("03_Scene_R");
        game.Wait(0.5f);
        // The call arguments are the animation name, the track and the loop flag; the NOPE call
        // logs a warning and leaves the PISTON2 state intact.
        game.Do("call MessageWindowController MessageWindowController.PlaySpineAnimation PISTON2 0 false");
        game.Do("call MessageWindowController MessageWindowController.PlayModeAnimationTrack 3 FEEL3");
        game.Do("call MessageWindowController MessageWindowController.PlaySpineAnimation NOPE");
        Assert.Equal(("PISTON2", false), (Jack.GetCurrent(0).Animation.Name, Jack.GetCurrent(0).Loop));
        // Track 3 loops here even though no loop flag was passed.
        Assert.Equal(("FEEL3", true), (Jack.GetCurrent(3).Animation.Name, Jack.GetCurrent(3).Loop));
        Assert.True(game.Logged("[PlaySpineAnimation] アニメーション 'NOPE' は存在しません"));
        Assert.Equal("Jack", Window.GetCurrentCharacterAnimationSet().characterKey);
    }

    [Fact]
    public void ChangeSwitchesPlayModeWithTheIdleAndBack()
    {
        using var game = new Game("03_Scene_R");
        game.Wait(0.5f);
        // Change enters play mode: the label, the groups and the window swap, and the idle motion,
        // MOUTH2 and a looping idle voice start on an AudioSource found on the Jack object.
        game.Do("click ChangeButton");
        var idleVoice = Game.Find<AudioSource>("Jack");
        Assert.Equal("Play", Game.Find<TMP_Text>("ModeLabel").text);
        Assert.True(Game.Find<Transform>("PlayModeGroup").gameObject.activeSelf);
        Assert.False(Game.Find<Transform>("StoryModeGroup").gameObject.activeSelf || Game.Find<Transform>("MessageWindow").gameObject.activeSelf);
        Assert.False(Window.IsStoryMode());
        Assert.Equal(("IDLE", "MOUTH2"), (Jack.GetCurrent(0).Animation.Name, Jack.GetCurrent(2).Animation.Name));
        Assert.True(idleVoice.isPlaying && idleVoice.loop);
        Assert.Equal("VO_Jack_Idle", idleVoice.clip.name);

        // The lock is set by hand so the check after the return shows that leaving play mode
        // clears it.
        AnimationLockState.Lock();
        game.Do("click ChangeButton");
        Assert.Equal("Story", Game.Find<TMP_Text>("ModeLabel").text);
        Assert.True(Window.IsStoryMode() && Game.Find<Transform>("MessageWindow").gameObject.activeSelf);
        Assert.False(idleVoice.isPlaying || AnimationLockState.IsLocked);
    }

    [Fact]
    public void AHiddenWindowAtStartLetsTheCharacterIdle()
    {
        using var game = new Game("03_Scene_R");
        // The window is hidden before any wait, so the character drops straight into idle lip sync
        // and the idle clip.
        Game.Find<Transform>("MessageWindow").gameObject.SetActive(false);
        game.Wait(0.1f);
        Assert.Equal("MOUTH2", Jack.GetCurrent(2).Animation.Name);
        Assert.Equal("VO_Jack_Idle", Game.Find<AudioSource>("Jack").clip.name);
    }

    [Fact]
    public void ThePeakCompletesIntoTheIdleAndANewCallCancelsTheWait()
    {
        using var game = new Game("03_Scene_R");
        game.Wait(0.1f);
        var coordinator = Game.Find<AnimationCoordinator>("Jack");
        var done = new List<string>();
        // The second call replaces the first: only "second" completes, and after 1.3 seconds track
        // 0 loops IDLE.
        coordinator.PlayPeakAnimation("PISTON1", "IDLE", () => done.Add("first"));
        coordinator.PlayPeakAnimation("PISTON2", "IDLE", () => done.Add("second"));
        Assert.Equal(("PISTON2", false), (Jack.GetCurrent(0).Animation.Name, Jack.GetCurrent(0).Loop));
        game.Wait(1.3f);
        Assert.Equal(new[] { "second" }, done);
        Assert.Equal(("IDLE", true), (Jack.GetCurrent(0).Animation.Name, Jack.GetCurrent(0).Loop));

        // PlayPistonLoop cancels the pending peak, so "third" never completes and the piston loop
        // stays on track 0.
        coordinator.PlayPeakAnimation("PISTON2", "IDLE", () => done.Add("third"));
        coordinator.PlayPistonLoop("PISTON1");
        game.Wait(1.3f);
        Assert.Equal(new[] { "second" }, done);
        Assert.Equal(("PISTON1", true), (Jack.GetCurrent(0).Animation.Name, Jack.GetCurrent(0).Loop));
    }

    [Fact]
    public void TheCharacterWearsItsCombinedSkins()
    {
        using var game = new Game("03_Scene_R");
        game.Wait(0.1f);
        var skeleton = Game.Find<SkeletonAnimation>("Jack").Skeleton;
        // The skeleton wears a skin named "combined", which still fills both damage area slots.
        Assert.Equal("combined", skeleton.Skin.Name);
        Assert.Equal("DamageArea_Body", skeleton.FindSlot("DamageArea_Body").Attachment?.Name);
        Assert.Equal("DamageArea_Head", skeleton.FindSlot("DamageArea_Head").Attachment?.Name);
    }

    // プレイモード: Jack の鳴っているクリップとゲージ
    private static string[] Playing => Game.Find<Transform>("Jack").GetComponents<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).OrderBy(n => n).ToArray();
    private static float Fill => Game.Find<Image>("PeakGauge").fillAmount;
    /// <summary>
    /// The names on tracks 0 to 2, motion then facial then lip, separated by spaces.
    /// </summary>
    private static string Tracks => string.Join(" ", Enumerable.Range(0, 3).Select(t => Jack.GetCurrent(t).Animation.Name));

    [Fact]
    public void HoldingInPlayModeFillsTheGaugeThroughTheThreeStages()
    {
        using var game = new Game("03_Scene_R");
        game.Wait(0.5f);
        game.Do("click ChangeButton");
        Assert.Equal(0f, Fill);
        // The third argument is how long the press is held; 0.6 seconds gives 0.15, and a rate of
        // 0.25 per second held also gives 0.45 after 0.6 plus 1.2 seconds.
        game.Do("click 960 700 0.6");
        Assert.Equal(0.15f, Fill, 2);
        Assert.Equal("PISTON1 FEEL1 MOUTH1", Tracks);
        Assert.Equal(new[] { "SE_Jack_Normal1", "VO_Jack_Normal1" }, Playing);

        game.Do("click 960 700 1.2");
        Assert.Equal("PISTON1 FEEL2 MOUTH2", Tracks);
        // After release the motion falls back to IDLE while the facial and lip tracks stay, and
        // the gauge does not rise during the wait.
        game.Wait(0.6f);
        Assert.Equal(0.45f, Fill, 2);
        Assert.Equal("IDLE FEEL2 MOUTH2", Tracks);
        Assert.Equal(new[] { "SE_Jack_Normal2", "VO_Jack_Idle" }, Playing);
        // The stage sound effect ends half a second later, and holding never advances the story
        // text.
        game.Wait(0.5f);
        Assert.Equal(new[] { "VO_Jack_Idle" }, Playing);
        Assert.Equal(Line("story_01"), Message);

        // With 3.3 seconds held in total the third stage is reached, starting PISTON2, FEEL3 and
        // the Normal3 sounds.
        game.Do("click 960 700 1.5");
        Assert.Equal("PISTON2 FEEL3 MOUTH1", Tracks);
        Assert.Equal(new[] { "SE_Jack_Normal3", "VO_Jack_Normal3" }, Playing);
    }

    [Fact]
    public void ThePeakEndsWithTheGaugeEmptyUnlockedAndTheIdle()
    {
        using var game = new Game("03_Scene_R");
        game.Wait(0.5f);
        game.Do("click ChangeButton");
        // A 4.1 second hold reaches the peak: the lock is set, the skin becomes Peak and the peak
        // voice starts.
        game.Do("click 960 700 4.1");
        var skeleton = Game.Find<SkeletonAnimation>("Jack").Skeleton;
        Assert.True(AnimationLockState.IsLocked);
        Assert.Equal(("PISTON2 FEEL3 MOUTH2", "Peak"), (Tracks, skeleton.Skin.Name));
        Assert.Equal(new[] { "SE_Jack_Normal3", "VO_Jack_Peak1" }, Playing);
        game.Do("click 960 700 0.5");
        Assert.Equal(1f, Fill);
        Assert.Equal(new[] { "SE_Jack_Peak1", "VO_Jack_Peak1" }, Playing);

        // Within 0.7 seconds the peak releases the lock, empties the gauge and returns to IDLE,
        // but the Peak skin stays until later.
        game.Wait(0.7f);
        Assert.False(AnimationLockState.IsLocked);
        Assert.Equal((0f, "IDLE", "Peak"), (Fill, Jack.GetCurrent(0).Animation.Name, skeleton.Skin.Name));
        game.Wait(1.5f);
        Assert.Equal(new[] { "VO_Jack_Idle" }, Playing);
        Assert.Equal("default", skeleton.Skin.Name);
    }

    [Fact]
    public void BackToStoryDuringAPeakSilencesAndUnlocksAndASetWithoutPeaksIdles()
    {
        using var game = new Game("03_Scene_R");
        game.Wait(0.5f);
        game.Do("click ChangeButton");
        game.Do("click 960 700 4.1");
        // Returning to story mid-peak must reset the gauge, the lock, the skin and every Jack
        // sound, and the story then resumes from story_02.
        game.Do("click ChangeButton");
        game.Wait(2f);
        Assert.Equal((0f, false, "default"), (Fill, AnimationLockState.IsLocked, Game.Find<SkeletonAnimation>("Jack").Skeleton.Skin.Name));
        Assert.Empty(Playing);
        game.Do("click MessageWindow");
        Assert.Equal(Line("story_02"), Message);

        // Clearing the live set's peak patterns means a full hold logs a warning, takes no lock
        // and leaves the gauge nearly empty in idle.
        Window.GetCurrentCharacterAnimationSet().peakAnimationPatterns.Clear();
        game.Do("click ChangeButton");
        game.Do("click 960 700 4.1");
        game.Wait(0.1f);
        Assert.True(game.Logged("[PeakCharacterController] 'Jack' に Peak 用アニメーションパターンがありません"));
        Assert.False(AnimationLockState.IsLocked);
        Assert.Equal("IDLE", Jack.GetCurrent(0).Animation.Name);
        Assert.True(Fill < 0.1f);
    }
}
