// 03_Scene_R: the story scene.
using UnityEngine;
using static SceneKit;

public static partial class Scenes
{
    public static void StoryScene()
    {
        var canvas = Common("BGM_Scene_R", "BGMController_Scene3");
    }
}
