/*
 * Starts the scene BGM once an AudioManager is available, creating one from the prefab if none is
 * found. It fades the BGM out on the first enemy or player death. The death handlers are
 * subscribed only while the component is enabled, and bgmStopped makes every later death event do
 * nothing.
 */
using UnityEngine;
using System.Collections;

public class BGMController_Scene2 : MonoBehaviour
{
    [SerializeField] private AudioClip sceneBGM;
    [SerializeField] private GameObject audioManagerPrefab;
    [SerializeField] private float fadeOutDuration = 1.5f;

    private bool bgmStopped;

    // ── 死亡イベント購読 ───────────────────
    private void OnEnable()
    {
        EnemyStats.OnAnyEnemyDeath += HandleDeathOrGameOver;
        PlayerStats.OnPlayerDeath += HandleDeathOrGameOver;
    }

    private void OnDisable()
    {
        EnemyStats.OnAnyEnemyDeath -= HandleDeathOrGameOver;
        PlayerStats.OnPlayerDeath -= HandleDeathOrGameOver;
    }

    private void HandleDeathOrGameOver()
    {
        if (bgmStopped) return;
        bgmStopped = true;
        // With no manager present the flag is still set, and nothing is stopped.
        AudioManager.Instance?.StopBGM(fade: true, fadeDuration: fadeOutDuration);
    }
    // ────────────────────────────────────

    private IEnumerator Start()
    {
        // FindObjectOfType also finds a manager whose Instance is not set yet, so no second copy
        // is spawned in that case.
        if (AudioManager.Instance == null &&
            FindObjectOfType<AudioManager>()?.gameObject == null &&
            audioManagerPrefab != null)
        {
            GameObject newAm = Instantiate(audioManagerPrefab);
            DontDestroyOnLoad(newAm);
            // Waits one frame before the loop below checks Instance.
            yield return null;
        }

        while (AudioManager.Instance == null) yield return null;

        if (sceneBGM == null)
        {
            Debug.LogError("[BGMController] Scene2 の BGM が未設定です");
            yield break;
        }

        Debug.Log($"[BGMController] Scene2 BGM 再生開始: {sceneBGM.name}");
        AudioManager.Instance.PlayBGM(sceneBGM, fade: true, fadeDuration: 1.5f);
    }
}
