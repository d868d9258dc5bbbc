/*
 * Smoke test: loading the room for two seconds must create the language manager and the audio
 * manager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BuildTests
{
    [Fact]
    public void TheRoomStartsWithItsManagers()
    {
        using var game = new Game("01_Playeroom");
        game.Wait(2f);
        Assert.True(game.Logged("[LanguageManager] インスタンスが作成されました"));
        Assert.Equal("01_Playeroom", SceneManager.GetActiveScene().name);
        Assert.NotNull(AudioManager.Instance);
    }
}
