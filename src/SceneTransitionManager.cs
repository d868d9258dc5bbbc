/*
 * Drives a full-screen CanvasGroup fade. The scene starts fully black, fades to clear after an
 * optional wait, and then raises OnFadeInComplete. A fade-out ramps back to black and loads the
 * named scene, and a player death fades out to defaultSceneName. If no CanvasGroup is set, Awake
 * disables the component, so neither Start's fade-in nor the death subscription runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// シーン遷移・フェードイン／アウトを操作するマネージャー
/// </summary>
public class SceneTransitionManager : MonoBehaviour
{
    [Header("デフォルト遷移先 (例: 死亡時)")]
    public string defaultSceneName = "01_Playeroom";

    [Header("Fade-IN (シーン入場)")]
    public float enterWaitBeforeFade;
    public float enterFadeDuration = 1.0f;

    [Header("Fade-OUT (シーン退場)")]
    public float exitWaitBeforeFade;
    public float exitFadeDuration = 1.0f;

    [Header("フェード CanvasGroup")]
    [SerializeField] private CanvasGroup fadeCanvasGroup;

    /// <summary>
    /// The event is static, so listeners such as BattleDirectionController subscribe without a
    /// reference to this object.
    /// </summary>
    public static event Action OnFadeInComplete;

    private void Awake()
    {
        if (fadeCanvasGroup == null)
        {
            Debug.LogError("[SceneTransitionManager] CanvasGroup 未設定！");
            enabled = false;
            return;
        }

        // ★ シーン開始時は「真っ黒」のまま待機
        fadeCanvasGroup.alpha = 1f;
        // Activates the cover so the black screen shows even if the object was saved inactive.
        fadeCanvasGroup.gameObject.SetActive(true);
    }

    private void Start()
    {
        // ★ シーン読込後すぐフェードイン開始
        StartCoroutine(FadeInSequence());
    }

    // ─── 死亡時の遷移 ───
    private void OnEnable()
    {
        PlayerStats.OnPlayerDeath += HandlePlayerDeath;
    }

    private void OnDisable()
    {
        PlayerStats.OnPlayerDeath -= HandlePlayerDeath;
    }

    private void HandlePlayerDeath()
    {
        FadeOutToScene(defaultSceneName);
    }

    public void FadeOutToScene(string sceneName)
    {
        // Each call starts its own coroutine, so overlapping calls run side by side.
        StartCoroutine(FadeOutSequence(sceneName));
    }

    public void FadeAndLoadSceneByName(string sceneName)
    {
        FadeOutToScene(sceneName);
    }

    public void TriggerVictoryScene()
    {
        FadeOutToScene("03_Scene_R");
    }

    /// <summary>
    /// ★★ Fade-IN (黒 → 透明) に指定秒数かけて移行 ★★
    /// </summary>
    private IEnumerator FadeInSequence()
    {
        // オプション開始待機
        if (enterWaitBeforeFade > 0f)
            yield return new WaitForSeconds(enterWaitBeforeFade);

        // 黒 → 透明
        float t = 0f;
        // A duration of 0 or less skips the loop and avoids dividing by zero.
        while (t < enterFadeDuration)
        {
            t += Time.deltaTime;
            // For example, with a duration of 1 and a deltaTime of 0.25, alpha goes 0.75, 0.5,
            // 0.25, 0; the last step can overshoot, which the assignment after the loop corrects.
            fadeCanvasGroup.alpha = 1f - (t / enterFadeDuration);
            yield return null;
        }

        fadeCanvasGroup.alpha = 0f;
        // Hides the cover until a fade-out activates it again.
        fadeCanvasGroup.gameObject.SetActive(false);

        // 次フレームでイベント発火（購読側が黒フレームを見る事故を防ぐ）
        yield return null;
        // Raised one frame after the cover is hidden, so listeners start after the black screen is
        // gone.
        OnFadeInComplete?.Invoke();
    }

    /// <summary>
    /// ★★ Fade-OUT (透明 → 黒) に指定秒数かけて移行 ★★
    /// </summary>
    private IEnumerator FadeOutSequence(string sceneName)
    {
        fadeCanvasGroup.gameObject.SetActive(true);
        // Starts from clear even if an earlier fade left the cover partly dark.
        fadeCanvasGroup.alpha = 0f;

        // オプション開始待機
        if (exitWaitBeforeFade > 0f)
            yield return new WaitForSeconds(exitWaitBeforeFade);

        // 透明 → 黒
        float t = 0f;
        while (t < exitFadeDuration)
        {
            t += Time.deltaTime;
            fadeCanvasGroup.alpha = t / exitFadeDuration;
            yield return null;
        }
        fadeCanvasGroup.alpha = 1f;

        // Loads the scene as soon as alpha reaches 1, without waiting an extra frame.
        SceneManager.LoadScene(sceneName);
    }
}
