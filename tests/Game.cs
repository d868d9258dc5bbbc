// Test helper: starts a scene of the example as the program does, in a PlayerPrefs folder of the tests' own,
// and keeps the log lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine is static and shared, so every Game resets it when created and when disposed, and the
/// assembly attribute keeps tests from running in parallel.
/// </summary>
public sealed class Game : IDisposable
{
    public readonly List<string> Log = new List<string>();

    public Game(string scene = null, int seed = 1)
    {
        Engine.Reset();
        // A per-process temp folder keeps saved preferences away from real player data. DeleteAll
        // then gives every test empty preferences.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "arena-tests-" + Environment.ProcessId);
        PlayerPrefs.DeleteAll();
        // The seed makes every Random-based choice repeat from run to run.
        UnityEngine.Random.InitState(seed);
        Application.logMessageReceived += Keep;
        Scenes.RegisterAll();
        if (scene != null) SceneManager.LoadSceneNow(scene);
    }

    /// <summary>
    /// Only the message text is kept. The stack trace and log type are ignored.
    /// </summary>
    private void Keep(string text, string stack, LogType type) => Log.Add(text);

    public bool Logged(string part) => Log.Any(l => l.Contains(part));

    public void Wait(float seconds) => Engine.Run(seconds);

    public void Do(string command) => Program.Execute(command);

    /// <summary>
    /// Throws when no scene object has the name. Returns null when the object lacks T.
    /// </summary>
    public static T Find<T>(string name) where T : Component =>
        Engine.SceneObjects().First(o => o.name == name).GetComponent<T>();

    public static bool Shown(string name) => Find<Transform>(name).gameObject.activeInHierarchy;

    public void Dispose()
    {
        // Unsubscribing stops a disposed game from collecting log lines from later tests.
        Application.logMessageReceived -= Keep;
        Engine.Reset();
    }
}
