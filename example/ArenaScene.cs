// 02_Arena: the battle.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static partial class Scenes
{
    /// <summary>
    /// Builds the battle in a fixed order: shared setup and canvas, the SE host, ground, player,
    /// enemy, HP bar, enemy manager, battle direction, and finally the camera.
    /// </summary>
    public static void Arena()
    {
        // The returned canvas is the parent of every UI element made below.
        var canvas = Common("BGM_Arena", "BGMController_Scene2");
        // 演出 SE を鳴らすシーンの SEController（BattleDirectionController が探す）
        var direction = Go("BattleDirection");
        // Attached before BattleDirectionController is added to this same object at the end of the
        // method.
        direction.AddComponent<SEController>();
        Ground(40f);
        var player = Player(-4f, 0f);
        // The enemy needs the player's transform, so the player must exist first; at x 3 the enemy
        // stands 7 units to the right of the player at x -4, which suits its left-facing art.
        var enemy = Enemy(3f, player.transform);

        // Frame and fill get the same rect (x 40, y 1000, 500 by 40), so the fill covers the frame
        // exactly; PlayerUI gets that fill image and the player's PlayerStats.
        var hpFrame = Ui("PlayerHP", canvas, 40f, 1000f, 500f, 40f);
        Add<PlayerUI>(hpFrame, ("hpFillImage", Ui("PlayerHPFill", hpFrame.transform, 40f, 1000f, 500f, 40f).GetComponent<Image>()),
            ("playerStats", player.GetComponent<PlayerStats>()));
        Go("EnemyManager").AddComponent<EnemyManager>();

        // Each banner is 800 by 200 at (560, 440), which puts its centre at (960, 540), the middle
        // of the 1920 by 1080 layout the full-screen panels use.
        GameObject Banner(string name)
        {
            var image = Ui(name, canvas, 560f, 440f, 800f, 200f);
            // With raycastTarget off, the banners do not catch clicks meant for UI underneath
            // them.
            image.GetComponent<Image>().raycastTarget = false;
            return image;
        }
        // All three banners, their SE clips and the SE type go to this one controller, and the
        // freeze lists hold both the player and enemy scripts and both of their Rigidbody2D
        // bodies.
        Add<BattleDirectionController>(direction,
            ("fightImage", Banner("FightImage")), ("youWinImage", Banner("YouWinImage")), ("youLoseImage", Banner("YouLoseImage")),
            ("fightSE", Clip("SE_Fight", 1.2f)), ("youWinSE", Clip("SE_YouWin", 2f)), ("youLoseSE", Clip("SE_YouLose", 2f)),
            ("seType", SEController.SEType.System),
            ("scriptsToFreeze", new List<MonoBehaviour> { player, enemy }),
            ("bodiesToFreeze", new List<Rigidbody2D> { player.GetComponent<Rigidbody2D>(), enemy.GetComponent<Rigidbody2D>() }));

        // The bounds passed are x -12 to 12 and y 1 to 4, wider than the hub's, with the view
        // raised one unit above the target.
        Add<CameraFollow>(Camera.main.gameObject, ("target", player.transform), ("offset", new Vector3(0f, 1f, 0f)),
            ("minPosition", new Vector2(-12f, 1f)), ("maxPosition", new Vector2(12f, 4f)));
    }

    // 敵: 左向きの絵（武器の箱は x < 0）、当たり判定の箱はスキン DamageArea / Weapon / Weapon2 / Weapon3 にある
    private static EnemyAI Enemy(float x, Transform player)
    {
        var skeleton = Skeleton("Enemy",
            new[]
            {
                "IDLE:1", "DAMAGE:0.4", "LOSE:1.5", "ATTACK1:0.8:Attack_Hit@0.4", "ATTACK2:0.9:Attack_Hit@0.5",
                "ASSAULT_ATTACK1:1:Attack_Hit@0.6", "DASH_SLASH1:0.6:Attack_Hit@0.3", "DASH_SLASH2:0.7:Attack_Hit@0.4",
                "JUMP_ATTACK1:0.9:Attack_Hit@0.5", "JUMP_ATTACK2:1:Attack_Hit@0.6"
            },
            ("DamageArea", "DamageArea_Head", -0.4f, 1.8f, 0.4f, 2.4f),
            ("DamageArea", "DamageArea_Body", -0.5f, 0f, 0.5f, 1.8f),
            ("Weapon", "HitArea_Weapon", -2f, 0.6f, 0f, 1.4f),
            ("Weapon2", "HitArea_Weapon2", -2.4f, 0f, 0f, 0.6f),
            ("Weapon3", "HitArea_Weapon3", -1.6f, 1.4f, 0f, 2.6f));

        var enemy = Go("Enemy", null, x, 0f);
        enemy.layer = LayerMask.NameToLayer("Enemy");
        // The body type is set on the returned body after Add, so the enemy starts Static; this
        // body is also one of the two in the battle direction's freeze list.
        Add<Rigidbody2D>(enemy, ("gravityScale", 3f)).bodyType = RigidbodyType2D.Static;
        // A size of 1 by 2.4 with an offset of (0, 1.2) spans x -0.5 to 0.5 and y 0 to 2.4, the
        // same extent as the head and body boxes together.
        Add<BoxCollider2D>(enemy, ("size", new Vector2(1f, 2.4f)), ("offset", new Vector2(0f, 1.2f)));
        var anim = SkeletonOn(enemy, skeleton);
        enemy.AddComponent<MultiSkinApplier>();

        var profile = Asset<AnimationAudioProfile>("EnemyAudioProfile");
        // These six, plus ASSAULT_ATTACK1 below, are every attack in the skeleton list, so each
        // attack gets exactly one entry while IDLE, DAMAGE and LOSE get none; clip names come from
        // the animation, e.g. SE_Enemy_DASH_SLASH1.
        foreach (var name in new[] { "ATTACK1", "ATTACK2", "DASH_SLASH1", "DASH_SLASH2", "JUMP_ATTACK1", "JUMP_ATTACK2" })
            profile.entries.Add(new AnimationAudioProfile.TimedEntry
            {
                animationName = name, seClip = Clip("SE_Enemy_" + name, 0.5f), seType = SEController.SEType.Character
            });
        // Only the assault attack has a sound delay and a voice, so it gets its own entry outside
        // the loop.
        profile.entries.Add(new AnimationAudioProfile.TimedEntry
        {
            animationName = "ASSAULT_ATTACK1", seClip = Clip("SE_Enemy_ASSAULT_ATTACK1", 0.6f), seDelay = 0.3f,
            seType = SEController.SEType.Character, voiceClip = Clip("VO_Enemy_Assault", 0.8f), voiceType = VoiceController.VoiceType.Normal
        });
        Add<CharacterAudioDirector>(enemy, ("profiles", new List<AnimationAudioProfile> { profile }));

        Add<EnemyStats>(enemy, ("statsData", Asset<EnemyStatsData>("EnemyStatsData")), ("maxHealth", 50f));
        // slotName and boxName are the same string, so every name passed here must match a box
        // name from the skeleton tuples, e.g. HitArea_Weapon2.
        EnemyAttackHitboxChecker.HitboxInfo Box(string name) => new EnemyAttackHitboxChecker.HitboxInfo { slotName = name, boxName = name };
        // Only DamageArea_Body is listed as a body hitbox; DamageArea_Head is not.
        Add<EnemyAttackHitboxChecker>(enemy, ("skeletonAnimation", anim), ("playerLayer", (LayerMask)LayerMask.GetMask("Player")), ("damage", 8f),
            ("weaponHitboxes", new List<EnemyAttackHitboxChecker.HitboxInfo> { Box("HitArea_Weapon"), Box("HitArea_Weapon2"), Box("HitArea_Weapon3") }),
            ("bodyHitboxes", new List<EnemyAttackHitboxChecker.HitboxInfo> { Box("DamageArea_Body") }));
        Add<BoundingBoxGizmoDrawer>(enemy, ("skeletonAnimation", anim));

        var hpBar = Prefab("EnemyHPBar");
        Add<EnemyHPUI>(hpBar, ("hpFillImage", hpBar.AddComponent<Image>()));

        // No port leads to the death node, so it comes back through the out parameter and EnemyAI
        // receives it as deathStartNode.
        var graph = EnemyGraph(out var death);
        return Add<EnemyAI>(enemy, ("graph", graph), ("deathStartNode", death), ("player", player),
            ("skeletonAnimation", anim), ("hpBarUIPrefab", hpBar));
    }

    // 敵の xNode グラフ: 待機 → 追跡 → 攻撃の抽選 → 攻撃ノード（HP 半分以下で激昂ノード）→ 待機へ戻る
    private static EnemyStateGraph EnemyGraph(out EnemyStateNode death)
    {
        var graph = Asset<EnemyStateGraph>("EnemyStateGraph");
        T Node<T>(string name) where T : EnemyStateNode
        {
            var node = graph.AddNode<T>();
            node.name = name;
            return node;
        }
        MonoStateNode Mono(string name, params WeightedBehaviour[] behaviours)
        {
            var node = Node<MonoStateNode>(name);
            node.behaviours.AddRange(behaviours);
            return node;
        }
        // The positional order is offset, delay, time, weight, maxDistance: Use("AssaultAttack1",
        // -1.5f, 0.3f, 0.3f, maxDistance: 2.5f) gives moveOffsetX -1.5, moveDelay 0.3, moveTime
        // 0.3, weight 1 and maxDistance 2.5.
        WeightedBehaviour Use(string type, float offsetX = 0f, float delay = 0f, float time = 0f, float weight = 1f, float maxDistance = 0f) =>
            new WeightedBehaviour { behaviourTypeName = type, weight = weight, maxDistance = maxDistance, moveOffsetX = offsetX, moveDelay = delay, moveTime = time };
        // Connects the named output port, "output" unless another is given, to the target's
        // "input" port.
        void Link(EnemyStateNode from, EnemyStateNode to, string port = "output") => from.GetOutputPort(port).Connect(to.GetInputPort("input"));

        // Built without Use because it needs minWaitTime and maxWaitTime; its weight is 2 against
        // the idle animation's 1.
        var wait = Mono("Wait", new WeightedBehaviour { behaviourTypeName = "WaitIdleBehaviour", weight = 2f, minWaitTime = 0.5f, maxWaitTime = 1.5f },
            Use("PlayIdleAnimationBehaviour"));
        var chase = Node<ChaseStateNode>("Chase");
        var selector = Node<RandomAttackSelectorNode>("AttackSelector");
        var attack1 = Mono("Attack1", Use("NormalAttackBehaviour", -0.4f, 0.2f, 0.2f), Use("NormalAttackBehaviour2", -0.3f, 0.3f, 0.2f),
            Use("AssaultAttack1", -1.5f, 0.3f, 0.3f, maxDistance: 2.5f));
        var attack2 = Mono("Attack2", Use("JumpAttackBehaviour", -1.2f, 0.2f, 0.3f), Use("DashAttackBehaviour2", -0.5f, 0.1f, 0.1f));
        attack2.hpThresholdPercent = 50f;
        // DashAttackBehaviour gets only a 0.1 delay, which leaves its offset and time at 0.
        var fury = Mono("Fury", Use("DashAttackBehaviour", delay: 0.1f), Use("JumpAttackBehaviour2", -0.8f, 0.2f, 0.2f));
        var back = Node<TransitionNode>("Back");
        death = Mono("Death", Use("LoseLoopBehaviour"));

        // Chase reaches the selector, and the selector reaches the two attack nodes, only through
        // these fields, not through ports.
        chase.randomAttackSelectorNode = selector;
        selector.normalAttack1 = attack1;
        selector.normalAttack2 = attack2;
        // After these links every attack path ends at Back, and Back leads to Wait; Attack2 also
        // has a second exit, lowHp, that leads to Fury.
        Link(wait, chase);
        Link(attack1, back);
        Link(attack2, back);
        Link(attack2, fury, "lowHp");
        Link(fury, back);
        Link(back, wait);
        return graph;
    }
}
