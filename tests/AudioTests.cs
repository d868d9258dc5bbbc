/*
 * Checks the audio layer by running scenes through the Game helper and then reading which
 * AudioSources are playing and what the mixer values are. Plays turns "which clips sound under an
 * object" into one sorted, comma-joined string, so each assertion can compare whole sets of
 * channels at once. Db reads a mixer parameter through the AudioManager's private audioMixer
 * field. The tests cover BGM cross-fades and fade-outs, delayed voices, how a free channel is
 * picked, and how the decibel mapping is stored.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

public class AudioTests
{
    // NAME とその子で鳴っているクリップ（名前順）
    private static string Plays(string name) => string.Join(",", Game.Find<Transform>(name).GetComponentsInChildren<AudioSource>()
        .Where(s => s.isPlaying).Select(s => s.clip.name).OrderBy(n => n));

    private static float Db(string parameter)
    {
        // Reflection reaches the non-public audioMixer field on the live singleton, so the actual
        // mixer values can be read.
        var mixer = (AudioMixer)typeof(AudioManager).GetField("audioMixer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AudioManager.Instance);
        mixer.GetFloat(parameter, out float dB);
        return dB;
    }

    [Fact]
    public void TheRoomsBgmCrossFadesToTheArenasWithOneAudioManagerKept()
    {
        using var game = new Game("01_Playeroom");
        game.Wait(2f);
        Assert.Equal("BGM_Playeroom", Plays("AudioManager"));
        game.Do("call SceneTransitionManager SceneTransitionManager.FadeOutToScene 02_Arena");
        // 1.5 s after the transition the scene has already switched, yet the old track still
        // sounds next to the new one, mid cross-fade.
        game.Wait(1.5f);
        Assert.Equal("02_Arena", SceneManager.GetActiveScene().name);
        Assert.Equal("BGM_Arena,BGM_Playeroom", Plays("AudioManager"));
        game.Wait(2f);
        Assert.Equal("BGM_Arena", Plays("AudioManager"));
        // Only one AudioManager may exist after the scene load, so the manager carried over and
        // the new scene's copy is not kept.
        Assert.Single(Object.FindObjectsOfType<AudioManager>());
    }

    [Fact]
    public void TheEnemysDeathFadesTheArenasBgmOutBeforeTheStorysFadesIn()
    {
        using var game = new Game("02_Arena");
        game.Wait(3f);
        Game.Find<EnemyStats>("Enemy").TakeDamage(100f, Vector2.right);
        // 0.4 s after the fatal hit the arena track is partway down, with a volume strictly
        // between 0.3 and 0.7.
        game.Wait(0.4f);
        var bgm = Game.Find<AudioSource>("BGM2");
        Assert.Equal(("BGM_Arena", true), (bgm.clip.name, bgm.volume is > 0.3f and < 0.7f));
        game.Wait(0.5f);
        // After 0.9 s in total the fade-out has ended and nothing plays, but the story scene has
        // not yet loaded.
        Assert.Equal(("02_Arena", ""), (SceneManager.GetActiveScene().name, Plays("AudioManager")));
        game.Wait(2f);
        // The story track then plays on BGM1 at full volume, 1.
        Assert.Equal(("03_Scene_R", "BGM_Scene_R", 1f), (SceneManager.GetActiveScene().name, Plays("AudioManager"), Game.Find<AudioSource>("BGM1").volume));
    }

    [Fact]
    public void AnAttackSoundsItsSeAndItsDelayedVoiceOnThePlayersControllers()
    {
        using var game = new Game("01_Playeroom", 2);
        game.Wait(1f);
        game.Do("key Return");
        // The slash SE starts on the same key press, while the voice is not heard yet.
        Assert.Equal("SE_Slash2", Plays("Player"));
        game.Wait(0.25f);
        // After 0.25 s more, the delayed attack voice joins the SE.
        Assert.Equal("SE_Slash2,VO_Player_Attack2", Plays("Player"));
    }

    [Fact]
    public void TheVolumeIsSetInDecibelsAndANewRunStartsWithIt()
    {
        using var game = new Game("01_Playeroom");
        game.Do("call AudioManager AudioManager.SetBGMVolume 0.5");
        Assert.True(game.Logged("BGMVolume 設定: 0.5 -> -6.02"));
        // Save, reset the engine and reload the room as a fresh launch. BGM must come back at the
        // stored -6.02 dB, while SE, never set, stays at 0 dB.
        PlayerPrefs.Save();
        Application.persistentDataPath = Application.persistentDataPath;
        Engine.Reset();
        Scenes.RegisterAll();
        SceneManager.LoadSceneNow("01_Playeroom");
        game.Wait(1f / 60f);
        Assert.Equal(-6.02f, Db("BGMVolume"), 2);
        Assert.Equal(0f, Db("SEVolume"));
    }

    [Fact]
    public void DecibelsAreZeroAtOneMinusSixAtAHalfAndMinusEightyAtZero()
    {
        using var game = new Game("01_Playeroom");
        var am = AudioManager.Instance;
        am.SetMasterVolume(1f);
        am.SetSEVolume(0.5f);
        am.SetVoiceVolume(0f);
        // The expected values match 20·log10 of the linear volume (20·log10 0.5 ≈ -6.02), with
        // zero pinned at -80 dB instead of minus infinity.
        Assert.Equal(0f, Db("MasterVolume"));
        Assert.Equal(-6.02f, Db("SEVolume"), 2);
        Assert.Equal(-80f, Db("VoiceVolume"));
    }

    [Fact]
    public void TheSameBgmIsNotRestarted()
    {
        using var game = new Game("01_Playeroom");
        game.Wait(2f);
        var playing = Game.Find<AudioSource>("BGM2");
        AudioManager.Instance.PlayBGM(playing.clip);
        game.Wait(0.5f);
        Assert.Equal("BGM_Playeroom", Plays("AudioManager"));
        // Passing the clip that is already playing must not restart it or fade it: it stays the
        // only track, at volume 1.
        Assert.Equal(1f, playing.volume);
    }

    [Fact]
    public void ANewAnimationOrDisablingCancelsTheDelayedVoice()
    {
        using var game = new Game("01_Playeroom");
        game.Wait(1f);
        var director = Game.Find<CharacterAudioDirector>("Player");
        director.AnimationStarted("ATTACK", 1);
        game.Wait(0.1f);
        // A new animation 0.1 s into ATTACK must drop that attack's pending voice, so only the
        // dash SE is heard afterwards.
        director.AnimationStarted("DASH");
        game.Wait(0.2f);
        Assert.Equal("SE_Dash", Plays("Player"));
        director.AnimationStarted("ATTACK", 1);
        // Disabling the director right after ATTACK starts must also drop the voice queued for it.
        director.enabled = false;
        game.Wait(0.3f);
        Assert.DoesNotContain("VO_", Plays("Player"));
    }

    [Fact]
    public void AFreeChannelIsChosenOverABusyOneAndAMissingClipIsWarnedOf()
    {
        using var game = new Game("01_Playeroom");
        var am = AudioManager.Instance;
        am.PlaySE(SceneKit.Clip("SE_A", 1f));
        am.PlayLoopingSE(SceneKit.Clip("SE_B", 1f));
        am.PlayVoice(SceneKit.Clip("VO_A", 1f));
        am.PlayVoice(SceneKit.Clip("VO_B", 1f));
        // SE1 is taken by SE_A, so the looping SE_B moves on to SE2 and SE3 stays idle.
        Assert.Equal(("SE_A", "SE_B", ""), (Plays("SE1"), Plays("SE2"), Plays("SE3")));
        Assert.Equal(("VO_A", "VO_B"), (Plays("Voice1"), Plays("Voice2")));
        am.PlayVoice(SceneKit.Clip("VO_C", 1f));
        // With both voice channels busy, the third voice goes to Voice1 and replaces VO_A.
        Assert.Equal("VO_C", Plays("Voice1"));
        // A null clip is reported through the warning log instead of being played.
        am.PlaySE(null);
        Assert.True(game.Logged("SE Source が設定されていない"));
    }
}
