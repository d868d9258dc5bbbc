// 02_Arena: the battle.
using UnityEngine;
using static SceneKit;

public static partial class Scenes
{
    public static void Arena()
    {
        var canvas = Common("BGM_Arena", "BGMController_Scene2");
        Ground(40f);
        Player(-4f, 0f);
    }
}
