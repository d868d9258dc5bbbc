// 01_Playeroom: walking, the PC's skill panel, the menu, the enemy selection and the way to the arena.
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayeroomTests
{
    /// <summary>
    /// Looked up again on each use, so it follows the player into reloaded scenes.
    /// </summary>
    private static PlayerController Player => Game.Find<PlayerController>("Player");
    private static float X => Player.transform.position.x;

    private static Game Room()
    {
        // Half a second lets the room finish starting before any input.
        var game = new Game("01_Playeroom");
        game.Wait(0.5f);
        return game;
    }

    [Fact]
    public void ThePlayerWalksAndTheCameraFollowsWithinItsBounds()
    {
        using var game = Room();
        game.Do("key D 1");
        // One second of D moves the player about 5 units right, and the camera follows to nearly
        // the same x.
        Assert.InRange(X, 4.5f, 5.5f);
        Assert.InRange(Camera.main.transform.position.x, 3.5f, 5.5f);
        game.Do("key S 3");
        Assert.True(X < -9f);
        // Three seconds of S take the player past x = -9, but the camera stops at -6, its bound on
        // that side.
        Assert.Equal(-6f, Camera.main.transform.position.x, 1);
    }

    [Fact]
    public void ThePcShowsTheInteractionUiThatOpensTheSkillPanel()
    {
        using var game = Room();
        // One second to the left stands the player at the PC, which shows the interaction panel.
        // Walking back right hides it.
        game.Do("key S 1");
        Assert.True(Game.Shown("InteractionPanel"));
        game.Do("key D 1");
        Assert.False(Game.Shown("InteractionPanel"));
        game.Do("key S 1");
        game.Do("key Return");
        Assert.True(Game.Shown("SkillPanel"));
        // Opening the skill panel hides MapUI, and closing the panel does not bring MapUI back.
        Assert.False(Game.Shown("MapUI"));
        game.Do("click SkillCloseButton");
        Assert.False(Game.Shown("SkillPanel"));
        Assert.False(Game.Shown("MapUI"));

        // ボタンで開き、バックエリアで閉じる（メニューは開かない）
        game.Do("key D 1");
        game.Do("key S 1");
        // Clicking the interaction panel opens the skill panel just as Return does.
        game.Do("click InteractionPanel");
        Assert.True(Game.Shown("SkillPanel"));
        game.Do("click SkillBackArea");
        Assert.False(Game.Shown("SkillPanel"));
        Assert.False(Game.Shown("MenuPanel"));
    }

    [Fact]
    public void SkillButtonsShowTheIconSetTheSkillAndKeepIt()
    {
        using var game = Room();
        game.Do("key Tab");
        game.Do("click SkillButton");
        game.Do("click DashButton");
        Assert.True(Game.Shown("DashIcon"));
        Assert.False(Game.Shown("RecoveryIcon"));
        // The dash button shows only the dash icon and sets the player's skill.
        Assert.Equal(PlayerController.SkillType.Dash, Player.currentSkill);
        game.Do("click RecoveryButton");
        Assert.False(Game.Shown("DashIcon"));
        // The choice is saved in lower case under "CurrentSkill".
        Assert.Equal("recovery", PlayerPrefs.GetString("CurrentSkill"));

        // Reloading the room without a new Game keeps preferences, so the saved recovery skill
        // must be restored.
        Engine.Reset();
        Scenes.RegisterAll();
        SceneManager.LoadSceneNow("01_Playeroom");
        game.Wait(0.1f);
        // Reads the icon's own active flag, whether or not its panel is open after the reload.
        Assert.True(Game.Find<Transform>("RecoveryIcon").gameObject.activeSelf);
        Assert.Equal(PlayerController.SkillType.Recovery, Player.currentSkill);
    }

    [Fact]
    public void SkillNamesAreNormalisedAndUnknownOnesWarned()
    {
        using var game = Room();
        var changer = Game.Find<SkillChanger>("SkillChanger");
        // Surrounding spaces are trimmed and the name is lower-cased before it is saved.
        changer.OnSkillButtonClicked("  DASH ");
        Assert.Equal("dash", PlayerPrefs.GetString("CurrentSkill"));
        changer.OnSkillButtonClicked("Fireball");
        Assert.True(game.Logged("登録されていないスキル名: Fireball"));
        // An unknown name is logged and leaves the current skill at Dash.
        Assert.Equal(PlayerController.SkillType.Dash, Player.currentSkill);
    }

    [Fact]
    public void TheMenuOpensEachPanelAndItsBackAreaGoesBack()
    {
        using var game = Room();
        game.Do("key Tab");
        Assert.True(Game.Shown("MenuPanel"));
        foreach (var name in new[] { "Controls", "Skill", "Config", "Credits" })
        {
            // Each menu button opens its panel and hides the menu. Its back area closes the panel
            // and shows the menu again.
            game.Do($"click {name}Button");
            Assert.True(Game.Shown(name + "Panel"));
            Assert.False(Game.Shown("MenuPanel"));
            game.Do($"click {name}BackArea");
            Assert.False(Game.Shown(name + "Panel"));
            Assert.True(Game.Shown("MenuPanel"));
        }
        game.Do("click CloseButton");
        Assert.False(Game.Shown("MenuPanel"));
        // A right click toggles the menu: the first opens it and the second closes it.
        game.Do("rightclick");
        Assert.True(Game.Shown("MenuPanel"));
        game.Do("rightclick");
        Assert.False(Game.Shown("MenuPanel"));
    }

    [Fact]
    public void TheGoArenaSpotOpensItsPanelAndTheSelection()
    {
        using var game = Room();
        // 1.8 s to the right reaches the arena spot. A further second walks past it and the panel
        // hides.
        game.Do("key D 1.8");
        Assert.True(Game.Shown("GoArenaPanel"));
        game.Do("key D 1");
        Assert.False(Game.Shown("GoArenaPanel"));
        game.Do("key S 1");
        game.Do("key Return");
        Assert.True(Game.Shown("EnemySelectionPanel"));
        Assert.False(Game.Shown("GoArenaPanel"));
    }

    [Fact]
    public void TheSelectionSetsTheLevelAndGoesToTheArenaWithTheSkill()
    {
        using var game = Room();
        game.Do("call SkillChanger SkillChanger.OnSkillButtonClicked Dash");
        game.Do("key D 1.8");
        game.Do("click GoArenaPanel");
        float x = X;
        // While the selection is open the player is disabled and does not move under S.
        game.Do("key S 0.5");
        Assert.False(Player.enabled);
        Assert.Equal(x, X);

        game.Do("click LevelSelectionButton");
        Assert.True(Game.Shown("HARD") && Game.Shown("Skip"));
        // A click at 1700,600, outside the list, closes the level options.
        game.Do("click 1700 600");
        Assert.False(Game.Shown("HARD"));
        game.Do("click LevelSelectionButton");
        game.Do("click GOD");
        Assert.Equal("God", Game.Find<TMP_Text>("LevelText").text);
        Assert.True(Game.Shown("LevelGOD"));
        // Choosing GOD sets the text and marker, hides the NORMAL marker and hides the GOD option
        // in the closed list.
        Assert.False(Game.Shown("LevelNORMAL") || Game.Shown("GOD"));

        game.Do("click GoArenaButton");
        Assert.True(Game.Shown("ConfirmPanel"));
        // No only closes the confirmation. Yes then leads to the arena with the Dash skill kept.
        game.Do("click NoButton");
        Assert.False(Game.Shown("ConfirmPanel"));
        game.Do("click GoArenaButton");
        game.Do("click YesButton");
        game.Wait(5f);
        Assert.Equal("02_Arena", SceneManager.GetActiveScene().name);
        Assert.Equal(PlayerController.SkillType.Dash, Player.currentSkill);
    }

    [Fact]
    public void SkipLeadsToTheStoryAndClosingGivesThePlayerBack()
    {
        using var game = Room();
        game.Do("key D 1.8");
        game.Do("key Return");
        game.Do("click LevelSelectionButton");
        game.Do("click SelectionCloseButton");
        Assert.True(Player.enabled);
        // Closing the selection gives control back, and the player is in its idle animation.
        Assert.Equal("IDLE", Game.Find<Spine.Unity.SkeletonAnimation>("Player").AnimationState.GetCurrent(0).Animation.Name);

        // Half a second left then half a second right brings the player back to the arena spot.
        game.Do("key S 0.5");
        game.Do("key D 0.5");
        game.Do("key Return");
        game.Do("click LevelSelectionButton");
        // Skip sends the confirmed trip to the story scene instead of the arena.
        game.Do("click Skip");
        game.Do("click GoArenaButton");
        game.Do("click YesButton");
        game.Wait(2f);
        Assert.Equal("03_Scene_R", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void OpenUiStopsThePlayerUntilAllIsClosed()
    {
        using var game = Room();
        game.Do("key Tab");
        game.Do("key D 0.5");
        Assert.False(Player.enabled);
        // With the menu open the player is disabled and stays at x 0, to two decimals.
        Assert.Equal(0f, X, 2);
        game.Do("click ControlsButton");
        game.Do("click ControlsBackArea");
        // Leaving the sub-panel returns to the menu, so the player moves again only once Tab
        // closes it.
        game.Do("key Tab");
        Assert.True(Player.enabled);
        game.Do("key D 0.5");
        Assert.True(X > 2f);
    }

    [Fact]
    public void TheColourButtonRecoloursThePoster()
    {
        using var game = Room();
        game.Do("click ColorButton");
        // The button must change the poster's colour away from white.
        Assert.NotEqual(Color.white, Game.Find<SpriteRenderer>("Poster").color);
    }
}
