// The three scenes of the game, registered under their names.
using UnityEngine;
using UnityEngine.SceneManagement;
using static SceneKit;

public static partial class Scenes
{
    public static void RegisterAll()
    {
        SceneManager.RegisterScene("01_Playeroom", Playeroom);
        SceneManager.RegisterScene("02_Arena", Arena);
        SceneManager.RegisterScene("03_Scene_R", StoryScene);
    }
}
