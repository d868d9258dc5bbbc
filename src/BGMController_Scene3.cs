/*
 * Makes sure an AudioManager exists, spawning one that survives scene loads from the prefab only
 * if none is found. It then waits every frame until Instance is set, and fades the scene BGM in
 * over 1.5 seconds.
 */
using System.Collections;
using UnityEngine;

public class BGMController_Scene3 : MonoBehaviour
{
    [SerializeField] private AudioClip sceneBGM;
    [SerializeField] private GameObject audioManagerPrefab; // ← 予備

    private IEnumerator Start()
    {
        // ① AudioManager が無ければプレハブを生成
        if (AudioManager.Instance == null &&
            FindObjectOfType<AudioManager>()?.gameObject == null &&   // DontDestroyOnLoad のも含めて
            audioManagerPrefab != null)
        {
            GameObject newAm = Instantiate(audioManagerPrefab);
            // Keeps the spawned manager across scene loads, so later scenes find it instead of
            // creating another.
            DontDestroyOnLoad(newAm);
            yield return null;                               // 初期化待ち 1F
        }

        // ② AudioManager が初期化されるまで待つ
        while (AudioManager.Instance == null)
            yield return null;

        // ③ BGM 再生
        if (sceneBGM == null)
        {
            Debug.LogError("Scene2のBGMが設定されていません！");
            yield break;
        }

        Debug.Log("Scene2のBGMを再生: " + sceneBGM.name);
        AudioManager.Instance.PlayBGM(sceneBGM, fade: true, fadeDuration: 1.5f);
    }
}
