// Editor-time jobs through the `editor` command: gizmos, FillPreviewer's preview, the OnValidate warnings.
using System;
using System.IO;
using System.Linq;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EditorTests
{
    // editor の 1 回の再描画で書かれた Gizmos の行
    private static string[] Repaint(Game game)
    {
        // Console.Out is restored in finally, so an editor command that throws cannot leave later
        // output captured.
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            game.Do("editor");
        }
        finally
        {
            Console.SetOut(console);
        }
        // Only the "[Gizmos]" lines of this single repaint are returned. Every other console
        // output is dropped.
        return output.ToString().Split('\n').Where(l => l.StartsWith("[Gizmos]")).ToArray();
    }

    /// <summary>
    /// Matches on the colour's ToString text. A box outline has four edges, so one drawn box counts
    /// as 4.
    /// </summary>
    private static int Lines(string[] gizmos, Color color) => gizmos.Count(l => l.Contains("DrawLine") && l.Contains(color.ToString()));

    [Fact]
    public void TheDrawerOutlinesTheBoxesTheSkeletonShowsInTheirColours()
    {
        using var game = new Game("02_Arena");
        game.Wait(0.1f);
        var enemy = Game.Find<SkeletonAnimation>("Enemy");
        var gizmos = Repaint(game);
        // Each of the three boxes is outlined once in its own colour.
        Assert.Equal((4, 4, 4), (Lines(gizmos, Color.magenta), Lines(gizmos, Color.blue), Lines(gizmos, Color.cyan)));
        var box = (BoundingBoxAttachment)enemy.Skeleton.FindSlot("HitArea_Weapon3").Attachment;
        // The box's first vertex, taken from skeleton space into world space, must start a blue
        // edge. This ties blue to HitArea_Weapon3 at its real position.
        var corner = enemy.transform.TransformPoint(new Vector3(box.Vertices[0], box.Vertices[1], 0f));
        Assert.Contains(gizmos, l => l.Contains($"DrawLine {corner} ->") && l.Contains(Color.blue.ToString()));

        // Removing HitArea_Weapon2's attachment takes away every magenta edge, so the drawer only
        // outlines attachments that exist.
        enemy.Skeleton.FindSlot("HitArea_Weapon2").Attachment = null;
        Assert.Equal(0, Lines(Repaint(game), Color.magenta));
    }

    [Fact]
    public void ThePlayerAndTheEnemyDrawTheirGizmos()
    {
        using var game = new Game("02_Arena");
        game.Wait(3f);
        var enemy = Game.Find<Transform>("Enemy");
        var player = Game.Find<Transform>("Player");
        // Puts the player 2 units to the enemy's right, inside the range the gizmo comment below
        // refers to.
        player.position = enemy.position + new Vector3(2f, 0f, 0f);
        game.Wait(0.02f);
        var gizmos = Repaint(game);
        // プレイヤーの攻撃判定（赤）と 3 以内の敵の頭（緑）
        Assert.Equal(4, Lines(gizmos, Color.green));
        var hit = (BoundingBoxAttachment)Game.Find<SkeletonAnimation>("Player").Skeleton.FindSlot("HitArea_Weapon").Attachment;
        Assert.Contains(gizmos, l => l.Contains($"DrawLine {player.TransformPoint(new Vector3(hit.Vertices[0], hit.Vertices[1], 0f))} ->") && l.Contains(Color.red.ToString()));
        // A red line runs from the enemy straight to the player.
        Assert.Contains($"[Gizmos] DrawLine {enemy.position} -> {player.position} {Color.red}", gizmos);
        Assert.Equal(2, gizmos.Count(l => l.Contains("DrawSphere")));
    }

    [Fact]
    public void TheGaugePreviewsItsFillOnlyOutsidePlay()
    {
        using var game = new Game("03_Scene_R");
        var gauge = Game.Find<Image>("PeakGauge");
        game.Wait(0.5f);
        // During play the fill stays at 0. Only the editor pass applies the 0.4 preview, which
        // Program.Look then shows in the layout.
        Assert.Equal(0f, gauge.fillAmount);
        Repaint(game);
        game.Wait(0.1f);
        Assert.Equal(0.4f, gauge.fillAmount);
        Assert.Contains("PeakGauge  rect(40,980 400x40), fill 0.40", Program.Look());
    }

    [Fact]
    public void OnValidateWarnsOfMissingUiAndTweaksEffectsOnlyInPlay()
    {
        using var game = new Game("01_Playeroom");
        // A message window with no UI references set, so the editor pass must log all three
        // missing-reference warnings.
        new GameObject("Window").AddComponent<MessageWindowController>();
        game.Do("key Return");
        game.Wait(0.15f);
        var effect = Game.Find<Transform>("SlashEffect");
        var placed = effect.position;
        effect.position = new Vector3(9f, 9f, 0f);
        Repaint(game);
        Assert.True(game.Logged("MessageTextが設定されていません") && game.Logged("CharacterNameTextが設定されていません") && game.Logged("MessageWindowが設定されていません"));
        // The editor pass leaves the moved effect where it was put.
        Assert.Equal(new Vector3(9f, 9f, 0f), effect.position);

        // プレイ中のインスペクタ変更: オフセットとスケールを掛け直す
        var player = Game.Find<CharacterEffectPlayer>("Player");
        // OnValidate is non-public, so it is called through reflection. During play it places the
        // effect back on its computed position.
        typeof(CharacterEffectPlayer).GetMethod("OnValidate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(player, null);
        Assert.Equal(placed, effect.position);
    }
}
