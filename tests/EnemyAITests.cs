/*
 * Drives the arena enemy's node graph directly: tests force a pick by setting behaviour weights,
 * call TransitionTo, then read the animation that Track reports and the "→" transition lines in
 * the log. Node finds a graph node by name. Count counts log lines only after a mark taken before
 * the action, so earlier transitions are not counted. Fixed seeds make the weighted random picks
 * repeat from run to run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static ArenaTests;

public class EnemyAITests
{
    /// <summary>
    /// First throws when no node has that name, so a misspelt node name fails the test at once.
    /// </summary>
    private static EnemyStateNode Node(EnemyAI enemy, string name) => (EnemyStateNode)enemy.graph.nodes.First(n => n.name == name);

    private static int Count(Game game, int from, string part) => game.Log.Skip(from).Count(l => l.Contains(part));

    [Fact]
    public void InThirtySecondsItWaitsChasesAndUsesSeveralAttacksThatMoveItAndHurtThePlayer()
    {
        // Seed 3 fixes every random pick across the 250 steps of 0.1 s that follow.
        using var game = new Game("02_Arena", 3);
        var enemy = Game.Find<EnemyAI>("Enemy");
        var seen = new HashSet<string>();
        float minX = 99f, maxX = -99f;
        for (int i = 0; i < 250; i++)
        {
            game.Wait(0.1f);
            seen.Add(Track(enemy));
            minX = Mathf.Min(minX, enemy.transform.position.x);
            maxX = Mathf.Max(maxX, enemy.transform.position.x);
        }
        // The very first transition logged must be Wait to Chase.
        Assert.Contains("[Wait] → [Chase] にノード遷移します", game.Log.First(l => l.Contains("にノード遷移します")));
        Assert.True(game.Logged("[RandomAttackSelectorNode] ランダム値"));
        Assert.True(game.Logged("] → [Back] にノード遷移します"));
        Assert.True(Count(game, 0, "[Wait] → [Chase]") > 3);
        Assert.Contains("IDLE", seen);
        Assert.Contains("DASH_SLASH1", seen);
        // At least three distinct attack animations must appear. The message lists what was seen
        // if fewer do.
        Assert.True(seen.Count(a => a.Contains("ATTACK") || a.StartsWith("DASH_SLASH2")) >= 3, string.Join(",", seen));
        // The enemy must cover more than 5 units of horizontal ground, so its attacks and chase
        // actually move it.
        Assert.True(maxX - minX > 5f);
        Assert.True(Game.Find<PlayerStats>("Player").currentHP < 100f);
    }

    [Fact]
    public void AfterDamageItReentersItsNodeFacesByScaleAndItsDeathLoopsLose()
    {
        using var game = new Game("02_Arena");
        var enemy = Face(game, 2f, ai: true);
        var attack1 = (MonoStateNode)Node(enemy, "Attack1");
        // Only NormalAttackBehaviour keeps weight, so Attack1 always plays ATTACK1.
        attack1.behaviours.ForEach(b => b.weight = b.behaviourTypeName == "NormalAttackBehaviour" ? 1f : 0f);
        enemy.TransitionTo(attack1);
        game.Wait(0.1f);
        Assert.Equal("ATTACK1", Track(enemy));
        enemy.GetComponent<EnemyStats>().TakeDamage(5f, Vector2.right);
        Assert.Equal("DAMAGE", Track(enemy));
        game.Wait(0.3f);
        // 0.3 s after the hit the damage reaction still holds. By 0.5 s the enemy has re-entered
        // Attack1.
        Assert.Equal("DAMAGE", Track(enemy));
        game.Wait(0.2f);
        Assert.Equal("ATTACK1", Track(enemy));

        enemy.FaceTo(enemy.transform.position + Vector3.right);
        // Facing right gives a negative x scale and facing left a positive one.
        Assert.True(enemy.transform.localScale.x < 0f);
        enemy.FaceTo(enemy.transform.position + Vector3.left);
        Assert.True(enemy.transform.localScale.x > 0f);

        enemy.GetComponent<EnemyStats>().TakeDamage(100f, Vector2.right);
        game.Wait(0.5f);
        Assert.Equal("LOSE", Track(enemy));
        // The death animation must be on a loop.
        Assert.True(enemy.skeletonAnimation.AnimationState.GetCurrent(0).Loop);
    }

    [Fact]
    public void EachAttackFacesThePlayerPlaysItsAnimationMovesAndContinues()
    {
        using var game = new Game("02_Arena");
        var enemy = Face(game, 2f, ai: false);
        var player = Game.Find<Transform>("Player");
        // Each tuple gives a node, the only behaviour left with weight there, and the animation
        // that behaviour must play.
        foreach (var (node, type, anim) in new[]
        {
            ("Attack1", "NormalAttackBehaviour", "ATTACK1"), ("Attack1", "NormalAttackBehaviour2", "ATTACK2"),
            ("Attack1", "AssaultAttack1", "ASSAULT_ATTACK1"), ("Attack2", "JumpAttackBehaviour", "JUMP_ATTACK1"),
            ("Attack2", "DashAttackBehaviour2", "DASH_SLASH2"), ("Fury", "DashAttackBehaviour", "DASH_SLASH1"),
            ("Fury", "JumpAttackBehaviour2", "JUMP_ATTACK2")
        })
        {
            var state = (MonoStateNode)Node(enemy, node);
            state.behaviours.ForEach(b => b.weight = b.behaviourTypeName == type ? 1f : 0f);
            enemy.transform.position = player.position + new Vector3(2f, 0f, 0f);
            // Starting scale -1 faces away from the player, who is on the left. The check right
            // after entry proves the attack turns the enemy toward the player.
            enemy.transform.localScale = new Vector3(-1f, 1f, 1f);
            int mark = game.Log.Count;
            enemy.TransitionTo(state);
            Assert.True(enemy.transform.localScale.x > 0f, type);
            Assert.Equal(anim, Track(enemy));
            game.Wait(0.05f);
            enemy.TransitionTo(state); // 待っている間に出て入り直しても、攻撃は 1 つだけ続く
            // Polls frame by frame, up to 120 frames (2 s at 60 fps), until the node logs its move
            // to Back.
            for (int i = 0; i < 120 && Count(game, mark, $"[{node}] → [Back]") == 0; i++) game.Wait(1f / 60f);
            // The enemy started 2 units right of the player and must end closer than 1.8, so the
            // attack moved it toward the player.
            Assert.True(enemy.transform.position.x < player.position.x + 1.8f, type);
            game.Wait(1.2f);
            // After a further 1.2 s there is still exactly one Back transition, so the second
            // entry did not start a second attack.
            Assert.True(Count(game, mark, $"[{node}] → [Back]") == 1, type);
        }
    }

    [Fact]
    public void UnderTheHpThresholdItLeavesThroughLowHpBeforeAnyPick()
    {
        using var game = new Game("02_Arena");
        var enemy = Face(game, 2f, ai: false);
        // At 25 health, entering Attack2 passes straight on to Fury, and none of Attack2's
        // behaviours are attached. One of Fury's two is attached instead.
        enemy.GetComponent<EnemyStats>().currentHealth = 25f;
        enemy.TransitionTo(Node(enemy, "Attack2"));
        Assert.True(game.Logged("[Attack2] → [Fury] にノード遷移します"));
        Assert.Null(enemy.GetComponent<JumpAttackBehaviour>());
        Assert.Null(enemy.GetComponent<DashAttackBehaviour2>());
        Assert.True(enemy.GetComponent<DashAttackBehaviour>() != null || enemy.GetComponent<JumpAttackBehaviour2>() != null);
    }

    [Fact]
    public void WeightZeroAndOutOfRangeAreNeverPickedAndWithNoneLeftTheNodeContinues()
    {
        using var game = new Game("02_Arena");
        var enemy = Face(game, 4f, ai: false);
        var attack1 = (MonoStateNode)Node(enemy, "Attack1");
        attack1.behaviours[0].weight = 0f;
        // With behaviour 0 weighted out and the enemy 4 units away, AssaultAttack1 is never
        // attached either, so every one of the 20 entries plays ATTACK2.
        for (int i = 0; i < 20; i++) enemy.TransitionTo(attack1);
        Assert.Null(enemy.GetComponent<NormalAttackBehaviour>());
        Assert.Null(enemy.GetComponent<AssaultAttack1>());
        Assert.Equal("ATTACK2", Track(enemy));

        attack1.behaviours[1].weight = 0f;
        int mark = game.Log.Count;
        enemy.TransitionTo(attack1);
        // Once behaviour 1 is also zero, nothing is left to pick and the node goes on to Back
        // exactly once.
        Assert.Equal(1, Count(game, mark, "[Attack1] → [Back]"));

        // ExecuteNewBehaviour: 指定の型以外を実行する、残りが複数なら重みで抽選する
        attack1.behaviours[0].weight = 1f;
        enemy.TransitionTo(attack1);
        attack1.ExecuteNewBehaviour(enemy, typeof(NormalAttackBehaviour2));
        // At 4 units the only choice that is not the excluded type is ATTACK1.
        Assert.Equal("ATTACK1", Track(enemy));
        // At 2 units AssaultAttack1 becomes eligible too, so 20 redraws must produce both
        // remaining animations.
        enemy.transform.position = Game.Find<Transform>("Player").position + new Vector3(2f, 0f, 0f);
        var picked = new HashSet<string>();
        for (int i = 0; i < 20; i++)
        {
            enemy.TransitionTo(attack1);
            attack1.ExecuteNewBehaviour(enemy, typeof(NormalAttackBehaviour2));
            picked.Add(Track(enemy));
        }
        Assert.Equal(new[] { "ASSAULT_ATTACK1", "ATTACK1" }, picked.OrderBy(a => a));
    }

    [Fact]
    public void ContinueGoesOutOnceAndAMissingPortLeavesTheEnemyWhereItIs()
    {
        using var game = new Game("02_Arena");
        var enemy = Face(game, 4f, ai: true);
        var death = (MonoStateNode)Node(enemy, "Death");
        enemy.TransitionTo(death);
        int mark = game.Log.Count;
        death.Continue(enemy);
        death.Continue(enemy);
        death.TryTransition(enemy, "nothing");
        game.Wait(1f);
        // The second Continue must not log the unconnected-port warning again, and the unknown
        // port is reported once.
        Assert.Equal(1, Count(game, mark, "[Death] outputポートが未接続です！"));
        Assert.Equal(1, Count(game, mark, "[Death] ポート 'nothing' が存在しません！"));
        Assert.Equal(0, Count(game, mark, "にノード遷移します"));
        // No transition happens, so the enemy stays in its loss animation.
        Assert.Equal("LOSE", Track(enemy));
    }
}
