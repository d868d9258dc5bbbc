// 01_Playeroom: the hub room.
using UnityEngine;
using static SceneKit;

public static partial class Scenes
{
    public static void Playeroom()
    {
        var canvas = Common("BGM_Playeroom", "BGMController_Scene1");
        Ground(40f);
        Player(0f, 0f);
    }
}
