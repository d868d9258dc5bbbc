// Stand-in for UnityEngine.SceneManagement: scenes are registered by name (the example holds them as code);
// LoadScene builds the named scene at the end of the frame, after every object not kept by DontDestroyOnLoad is destroyed.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static string pending;
        private static string active = "";

        // example 用: シーンを名前で登録する（Unity のビルド設定にあたる）
        public static void RegisterScene(string sceneName, Action build) => builders[sceneName] = build;

        public static Scene GetActiveScene() => new Scene { name = active };

        public static void LoadScene(string sceneName)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            pending = sceneName;
        }

        // 直ちに読み込む（起動時とテスト用）
        public static void LoadSceneNow(string sceneName)
        {
            LoadScene(sceneName);
            LoadPending();
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            string sceneName = pending;
            pending = null;
            Engine.UnloadScene();
            active = sceneName;
            Engine.loading = true;
            try
            {
                builders[sceneName]();
            }
            finally
            {
                Engine.loading = false;
            }
            Engine.ActivateLoaded();
        }

        internal static void Clear()
        {
            pending = null;
            active = "";
        }
    }
}
