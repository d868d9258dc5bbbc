using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ArenaTests
{
    /// <summary>
    /// Reads only track 0, so an animation playing on any other track is never what this returns.
    /// </summary>
    public static string Track(Component c) => c.GetComponent<SkeletonAnimation>().AnimationState.GetCurrent(0).Animation.Name;

    /// <summary>
    /// Checks activeSelf, unlike Game.Shown which checks activeInHierarchy, so an object under a
    /// hidden parent still counts as shown here.
    /// </summary>
    public static bool Shown(string name) => Engine.SceneObjects().First(o => o.name == name).activeSelf;

    // FIGHT が終わるまで進めて、敵をプレイヤーの前 (dx) に置く
    public static EnemyAI Face(Game game, float dx, bool ai = true)
    {
        // 2.7 s is 0.5 + 1 + 1.2, the point where the first test sees the FIGHT image gone and the
        // player enabled again.
        game.Wait(2.7f);
        var enemy = Game.Find<EnemyAI>("Enemy");
        enemy.enabled = ai;
        // Only x is offset, so y and z follow the player; a positive dx puts the enemy on the
        // player's +x side.
        enemy.transform.position = Game.Find<Transform>("Player").position + new Vector3(dx, 0f, 0f);
        return enemy;
    }

    [Fact]
    public void AfterFightThePlayerWalksBothWaysJumpsAndLandsWithTheCameraFollowing()
    {
        using var game = new Game("02_Arena");
        var player = Game.Find<PlayerController>("Player");
        game.Wait(0.5f);
        Assert.False(player.enabled);
        Assert.False(player.GetComponent<Rigidbody2D>().simulated);
        game.Wait(1f);
        Assert.True(Shown("FightImage"));
        Assert.Equal("SE_Fight", Game.Find<AudioSource>("BattleDirection").clip.name);
        game.Wait(1.2f);
        Assert.False(Shown("FightImage"));
        Assert.True(player.enabled && player.GetComponent<Rigidbody2D>().simulated);

        float x = player.transform.position.x;
        game.Do("key D 0.5");
        // Holding D for 0.5 s must cover 2 to 3 units, i.e. a walking speed between 4 and 6 units
        // per second.
        Assert.InRange(player.transform.position.x, x + 2f, x + 3f);
        Assert.Equal("WALK", Track(player));
        game.Do("key S 0.3");
        // A negative scale x is how facing -x shows here; the later slash effect relies on this
        // facing.
        Assert.True(player.transform.localScale.x < 0f);
        Assert.True(player.transform.position.x < x + 1.5f);
        game.Do("key Space");
        game.Wait(0.2f);
        Assert.True(player.transform.position.y > 1f);
        Assert.Equal("JUMP", Track(player));
        game.Wait(1f);
        // Precision 2 rounds both values to two decimals, so the landing height must be within
        // about 0.005 of 0.
        Assert.Equal(0f, player.transform.position.y, 2);
        Assert.Equal("IDLE", Track(player));
        // With precision 1 the camera x must match the player x to one decimal, which shows it
        // follows.
        Assert.Equal(player.transform.position.x, Camera.main.transform.position.x, 1);

        // 左クリックでも攻撃: エフェクトは遅れて向きに合わせた位置に出て、寿命で消える
        game.Do("click 960 300");
        Assert.Equal("ATTACK", Track(player));
        // The effect appears after a delay, so it is looked up only after 0.12 s.
        game.Wait(0.12f);
        var effect = Game.Find<Transform>("SlashEffect");
        Assert.Equal(player.transform, effect.parent);
        // Facing -x after the S key, so the 0.5 offset and the hit area (from -1.5 to -0.5) are
        // mirrored to the left of the player.
        Assert.Equal(player.transform.position.x - 0.5f, effect.position.x, 2);
        Assert.True(effect.lossyScale.x < 0f);
        var area = effect.GetComponent<PolygonCollider2D>().bounds;
        Assert.Equal(player.transform.position.x - 1.5f, area.min.x, 2);
        Assert.Equal(player.transform.position.x - 0.5f, area.max.x, 2);
        game.Wait(1f);
        Assert.DoesNotContain(Engine.SceneObjects(), o => o.name == "SlashEffect");
    }

    [Fact]
    public void AJumpWhoseAnimationEndsInTheAirCannotJumpAgainBeforeLanding()
    {
        using var game = new Game("02_Arena");
        Face(game, 10f, ai: false);
        var player = Game.Find<PlayerController>("Player");
        // With a jump force of 15 the JUMP animation ends (IDLE at 0.9 s) while the player is
        // still in the air.
        player.jumpForce = 15f;
        game.Do("key Space");
        game.Wait(0.9f);
        Assert.Equal("IDLE", Track(player));
        game.Do("key Space");
        game.Wait(0.3f);
        // Landing at y 0 only 0.3 s after the second Space shows that Space was ignored.
        Assert.Equal(0f, player.transform.position.y, 2);
    }

    [Fact]
    public void AnAttackCutOffByAJumpOrByDamageLetsTheNextReturnAttackAgain()
    {
        using var game = new Game("02_Arena");
        Face(game, 10f, ai: false);
        var player = Game.Find<PlayerController>("Player");
        game.Do("key Return");
        // Space in the same step as Return cuts the attack short; the attack after landing must
        // still start.
        game.Do("key Space");
        Assert.Equal("JUMP", Track(player));
        game.Wait(1.2f);
        game.Do("key Return");
        Assert.Equal("ATTACK", Track(player));

        // Damage also cuts the attack, and the next Return after 1 s must start ATTACK again.
        player.GetComponent<PlayerStats>().TakeDamage(10f);
        Assert.Equal("DAMAGE", Track(player));
        game.Wait(1f);
        game.Do("key Return");
        Assert.Equal("ATTACK", Track(player));
    }

    [Fact]
    public void TheSavedSkillDashesWithADashAttackAndRecoveryHealsUpToMax()
    {
        using var game = new Game();
        // The skill is read when the scene loads, so the game starts with no scene and the pref is
        // set before loading.
        PlayerPrefs.SetString("CurrentSkill", "Dash");
        SceneManager.LoadSceneNow("02_Arena");
        game.Wait(2.7f);
        var player = Game.Find<PlayerController>("Player");
        var stats = player.GetComponent<PlayerStats>();
        // A short S tap only turns the player to -x, so the dash goes left by about 4 units
        // (precision 0 rounds to whole units).
        game.Do("key S 0.05");
        float x = player.transform.position.x;
        game.Do("key A");
        Assert.Equal("DASH", Track(player));
        // The PlayerDash layer holds only during the dash; by 0.4 s the layer is back to Player.
        Assert.Equal(LayerMask.NameToLayer("PlayerDash"), player.gameObject.layer);
        game.Do("key Return");
        Assert.Equal("DASH_ATTACK1", Track(player));
        game.Wait(0.4f);
        Assert.Equal(x - 4f, player.transform.position.x, 0);
        Assert.Equal(LayerMask.NameToLayer("Player"), player.gameObject.layer);
        x = player.transform.position.x;
        game.Do("key A");
        game.Wait(0.3f);
        // A second A straight after the dash must not move the player.
        Assert.Equal(x, player.transform.position.x, 2);

        game.Do("call Player PlayerController.SetCurrentSkill Recovery");
        stats.currentHP = 90f;
        game.Do("key A");
        // Recovery from 90 must end at exactly 100, not above it.
        Assert.Equal(100f, stats.currentHP);
        Assert.Equal("RECOVERY", Track(player));
        game.Do("key D 0.3");
        // While RECOVERY plays, D held for 0.3 s must not move the player.
        Assert.Equal(x, player.transform.position.x, 2);
        game.Wait(1f);
        stats.currentHP = 50f;
        game.Do("key A");
        // A second recovery 1 s later must leave HP at 50.
        Assert.Equal(50f, stats.currentHP);
    }

    [Fact]
    public void TheAttacksSpineBoxHitsTheEnemyOnceWithinItsWindow()
    {
        using var game = new Game("02_Arena");
        // At scene start the body box has no attachment; only after the intro wait does the
        // animation give it one.
        Assert.Null(Game.Find<SkeletonAnimation>("Enemy").Skeleton.FindSlot("DamageArea_Body").Attachment);
        var enemy = Face(game, 1.5f, ai: false);
        enemy.GetComponent<EnemyAttackHitboxChecker>().enableContactDamage = false; // 武器に触れているだけの継続ダメージは別に試す
        var stats = enemy.GetComponent<EnemyStats>();
        // With the effect player off, only the skeleton's attack box can deal damage (10 from 50),
        // unlike the 5 from the slash effect in the next test.
        Game.Find<CharacterEffectPlayer>("Player").enabled = false;
        Assert.NotNull(Game.Find<SkeletonAnimation>("Enemy").Skeleton.FindSlot("DamageArea_Body").Attachment);

        game.Do("key Return");
        game.Wait(0.15f);
        // The hit window opens later than 0.15 s and has closed by 0.65 s, with exactly one hit
        // logged.
        Assert.Equal(50f, stats.currentHealth);
        game.Wait(0.5f);
        Assert.Equal(40f, stats.currentHealth);
        Assert.Single(game.Log, l => l.Contains("[SpineHitboxChecker] 敵にヒット！"));

        // 窓の外では箱が重なっても当たらない
        game.Wait(1f);
        // Putting the enemy back in reach after the window must deal no damage.
        enemy.transform.position = Game.Find<Transform>("Player").position + new Vector3(1.5f, 0f, 0f);
        game.Wait(1f);
        Assert.Equal(40f, stats.currentHealth);
    }

    [Fact]
    public void TheSlashEffectHurtsTheEnemyWhichFlashesIsKnockedBackAndLands()
    {
        using var game = new Game("02_Arena");
        var enemy = Face(game, 1.5f, ai: false);
        var stats = enemy.GetComponent<EnemyStats>();
        var body = enemy.GetComponent<Rigidbody2D>();
        float x = enemy.transform.position.x;
        game.Do("key Return");
        game.Wait(0.15f);
        // The slash effect deals 5, and knockback puts the enemy on the EnemyKnockback layer with
        // a Dynamic body.
        Assert.Equal(45f, stats.currentHealth);
        Assert.Equal("DAMAGE", Track(enemy));
        Assert.Equal(LayerMask.NameToLayer("EnemyKnockback"), enemy.gameObject.layer);
        Assert.Equal(RigidbodyType2D.Dynamic, body.bodyType);
        // A second hit during knockback is ignored, so health stays at 45.
        stats.TakeDamage(5f, Vector2.right);
        Assert.Equal(45f, stats.currentHealth);
        bool hidden = false;
        // Twenty 60 fps steps: the renderer must be off in at least one of them, which is the
        // flash.
        for (int i = 0; i < 20; i++)
        {
            game.Wait(1f / 60f);
            hidden |= !enemy.GetComponent<MeshRenderer>().enabled;
        }
        Assert.True(hidden);
        game.Wait(1.2f);
        Assert.DoesNotContain(Engine.SceneObjects(), o => o.name == "SlashEffect");
        Assert.True(enemy.transform.position.x > x + 0.5f);
        Assert.Equal(0f, enemy.transform.position.y, 1);
        Assert.Equal(LayerMask.NameToLayer("Enemy"), enemy.gameObject.layer);
        Assert.Equal(RigidbodyType2D.Static, body.bodyType);
        Assert.True(enemy.GetComponent<MeshRenderer>().enabled);
        // 0.9 is 45 of 50 health.
        Assert.Equal(0.9f, Game.Find<Image>("EnemyHPBar").fillAmount, 2);
        // The HP bar sits at a fixed world position, compared exactly.
        Assert.Equal(new Vector3(3f, 2.5f, 0f), Game.Find<Transform>("EnemyHPBar").position);

        // 空中で終わったノックバックは着地を待って Static に戻る
        enemy.transform.position += new Vector3(0f, 3f, 0f);
        stats.TakeDamage(5f, Vector2.right);
        game.Wait(2f);
        Assert.Equal(0f, enemy.transform.position.y, 1);
        Assert.Equal(RigidbodyType2D.Static, body.bodyType);

        // Healing 100 caps at 50, the enemy's maximum here.
        stats.Heal(100f);
        Assert.Equal(50f, stats.currentHealth);
    }

    [Fact]
    public void TheEnemysAttackHitsThePlayerOnlyAfterAttackHit()
    {
        using var game = new Game("02_Arena");
        var enemy = Face(game, 1.5f, ai: false);
        enemy.GetComponent<EnemyAttackHitboxChecker>().enableContactDamage = false; // 武器に触れているだけの継続ダメージは別に試す
        var stats = Game.Find<PlayerStats>("Player");
        enemy.PlayAnimation("ATTACK1", false);
        // ATTACK1 must not hurt before 0.35 s and must have dealt 8 (100 to 92) by 0.45 s; the
        // fill follows as 0.92.
        game.Wait(0.35f);
        Assert.Equal(100f, stats.currentHP);
        game.Wait(0.1f);
        Assert.Equal(92f, stats.currentHP);
        Assert.Equal("DAMAGE", Track(stats));
        Assert.Equal(0.92f, Game.Find<Image>("PlayerHPFill").fillAmount, 2);

        // 無敵時間中は無効、切れれば再び当たる
        stats.TakeDamage(10f);
        Assert.Equal(92f, stats.currentHP);
        // Invincibility is over within 0.6 s of the hit, so the next 10 lands.
        game.Wait(0.6f);
        stats.TakeDamage(10f);
        Assert.Equal(82f, stats.currentHP);
    }

    [Fact]
    public void TouchingTheEnemysWeaponOrBodyHurtsOncePerIntervalWithoutAnAttack()
    {
        using var game = new Game("02_Arena");
        var enemy = Face(game, 1.5f, ai: false);
        var checker = enemy.GetComponent<EnemyAttackHitboxChecker>();
        var stats = Game.Find<PlayerStats>("Player");

        // 武器の箱 3 つに触れていても、1 秒に 1 度だけ
        game.Wait(0.1f);
        // Contact damage is 5 at the first touch, then again only after 1 s.
        Assert.Equal(95f, stats.currentHP);
        game.Wait(1f);
        Assert.Equal(90f, stats.currentHP);

        // 本体の箱 2 つに触れても 1 度だけ
        game.Wait(0.5f);
        checker.enableContactDamage = false;
        // A second body box is added so that touching two body boxes can be seen to hurt only
        // once.
        checker.bodyHitboxes.Add(new EnemyAttackHitboxChecker.HitboxInfo { slotName = "DamageArea_Head", boxName = "DamageArea_Head" });
        enemy.transform.position = Game.Find<Transform>("Player").position + new Vector3(0.5f, 0f, 0f);
        game.Wait(0.1f);
        Assert.Equal(85f, stats.currentHP);
        // Not even a blocked second hit may be logged: the two boxes give one hit and no
        // invincible rejection.
        Assert.False(game.Logged("無敵中のためダメージ無効"));
    }

    [Fact]
    public void TheEnemysDeathShowsYouWinAndLoadsTheStory()
    {
        using var game = new Game("02_Arena");
        var enemy = Face(game, 4f);
        var stats = enemy.GetComponent<EnemyStats>();
        // 60 is more than the enemy's 50 health, so this one hit kills it.
        stats.TakeDamage(60f, Vector2.right);
        Assert.True(game.Logged("[EnemyManager] 全ての敵を撃破"));
        Assert.True(Shown("YouWinImage"));
        Assert.Equal("SE_YouWin", Game.Find<AudioSource>("BattleDirection").clip.name);
        Assert.False(Game.Find<PlayerController>("Player").enabled);
        stats.TakeDamage(10f, Vector2.right);
        // Damage after death keeps health at 0 rather than going negative.
        Assert.Equal(0f, stats.currentHealth);
        game.Wait(0.5f);
        Assert.Equal("LOSE", Track(enemy));
        Assert.True(enemy.GetComponent<SkeletonAnimation>().AnimationState.GetCurrent(0).Loop);
        game.Wait(1f);
        // The story scene is loaded 1.5 s after death.
        Assert.Equal("03_Scene_R", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ThePlayersDeathShowsYouLoseWhileTheEnemyIdlesAndLoadsTheRoom()
    {
        using var game = new Game("02_Arena");
        var enemy = Face(game, 1.5f);
        enemy.GetComponent<EnemyAttackHitboxChecker>().enableContactDamage = false; // 武器に触れているだけの継続ダメージは別に試す
        enemy.PlayAnimation("ATTACK1", false);
        game.Wait(0.1f);
        // 100 damage kills the player in the middle of the enemy's ATTACK1.
        Game.Find<PlayerStats>("Player").TakeDamage(100f);
        Assert.True(Shown("YouLoseImage"));
        Assert.Equal("SE_YouLose", Game.Find<AudioSource>("BattleDirection").clip.name);
        game.Wait(0.5f);
        Assert.Equal("LOSE", Track(Game.Find<PlayerStats>("Player")));
        // After the player's death the enemy returns to IDLE instead of finishing its attack.
        Assert.Equal("IDLE", Track(enemy));
        game.Wait(1f);
        Assert.Equal("01_Playeroom", SceneManager.GetActiveScene().name);
    }
}
