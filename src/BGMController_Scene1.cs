/*
 * In Start, checks that a BGM clip and an AudioManager exist, and logs an error and stops if
 * either is missing. Otherwise it asks the manager to fade the clip in over 1.5 seconds.
 */
using UnityEngine;

public class BGMController_Scene1 : MonoBehaviour
{
    [SerializeField] private AudioClip sceneBGM;

    private void Start()
    {
        if (sceneBGM == null)
        {
            Debug.LogError("Scene1のBGMが設定されていません！");
            return;
        }

        if (AudioManager.Instance == null)
        {
            Debug.LogError("AudioManager が見つかりません！シーンに配置されていますか？");
            return;
        }

        Debug.Log("Scene1のBGMを再生: " + sceneBGM.name);
        AudioManager.Instance.PlayBGM(sceneBGM, fade: true, fadeDuration: 1.5f);
    }
}
