/*
 * Runs the battle banners. Gameplay is frozen in Start, and once the scene fade-in completes the
 * FIGHT image and sound play for a set time and then gameplay resumes. The first player or enemy
 * death freezes gameplay for good and shows the lose or win image. Freezing switches the listed
 * player and living enemy scripts to idle animations, then disables every listed script and stops
 * simulation on the listed Rigidbody2Ds. isResultShown lets only the first death produce a result
 * and blocks any FIGHT banner that arrives later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class BattleDirectionController : MonoBehaviour
{
    // ────────── 演出画像 ──────────
    [Header("演出画像 (GameObject をドラッグ)")]
    [SerializeField] private GameObject fightImage;
    [SerializeField] private GameObject youWinImage;
    [SerializeField] private GameObject youLoseImage;

    // ────────── SE オーディオ ──────────
    [Header("効果音 (AudioClip をドラッグ)")]
    [SerializeField] private AudioClip fightSE;   // FIGHT!
    [SerializeField] private AudioClip youWinSE;  // YOU WIN!
    [SerializeField] private AudioClip youLoseSE; // YOU LOSE!

    [Tooltip("演出 SE を鳴らす SEController。未設定ならシーンから自動取得")]
    [SerializeField] private SEController seController;

    [Tooltip("SEController.PlaySE に渡す種別")]
    [SerializeField] private SEController.SEType seType;

    // ────────── 表示時間 ──────────
    [Header("各画像の表示時間 (秒)")]
    [Min(0.1f)] public float fightDisplayTime = 1.5f;
    [Min(0.1f)] public float youWinDisplayTime = 2.5f;
    [Min(0.1f)] public float youLoseDisplayTime = 2.5f;

    // ────────── 停止対象 ──────────
    [Header("停止させるスクリプト")]
    [SerializeField]
    private List<MonoBehaviour> scriptsToFreeze = new List<MonoBehaviour>();

    [Header("停止させる Rigidbody2D (任意)")]
    [SerializeField]
    private List<Rigidbody2D> bodiesToFreeze = new List<Rigidbody2D>();

    // ────────── 内部状態 ──────────
    private bool isResultShown = false;

    private void Awake()
    {
        // Hides all three images before any event can show one.
        HideAll();

        // Falls back to the first SEController found in the scene; if there is none, banner sounds
        // are skipped.
        if (seController == null)
            seController = FindObjectOfType<SEController>();
    }

    private void Start()
    {
        // Keeps everything still while the screen fades in; the FIGHT coroutine resumes gameplay
        // afterwards.
        FreezeGameplay();
    }

    private void OnEnable()
    {
        SceneTransitionManager.OnFadeInComplete += ShowFight;
        PlayerStats.OnPlayerDeath += ShowLose;
        EnemyStats.OnAnyEnemyDeath += ShowWin;
    }

    private void OnDisable()
    {
        SceneTransitionManager.OnFadeInComplete -= ShowFight;
        PlayerStats.OnPlayerDeath -= ShowLose;
        EnemyStats.OnAnyEnemyDeath -= ShowWin;
    }

    // ────────── 演出表示メソッド ──────────
    private void ShowFight()
    {
        // A FIGHT banner arriving after a result would otherwise unfreeze gameplay that the result
        // froze.
        if (isResultShown) return;
        StartCoroutine(ShowRoutine(fightImage, fightDisplayTime, resumeAfter: true, seClip: fightSE));
    }

    private void ShowWin()
    {
        if (isResultShown) return;
        // Set first, so any later death event returns at the guard.
        isResultShown = true;
        FreezeGameplay();
        StartCoroutine(ShowRoutine(youWinImage, youWinDisplayTime, resumeAfter: false, seClip: youWinSE));
        // Drops only the death subscriptions; the fade-in subscription stays until OnDisable.
        UnsubscribeEvents();
    }

    private void ShowLose()
    {
        if (isResultShown) return;
        isResultShown = true;
        FreezeGameplay();
        StartCoroutine(ShowRoutine(youLoseImage, youLoseDisplayTime, resumeAfter: false, seClip: youLoseSE));
        UnsubscribeEvents();
    }

    private void UnsubscribeEvents()
    {
        PlayerStats.OnPlayerDeath -= ShowLose;
        EnemyStats.OnAnyEnemyDeath -= ShowWin;
    }

    // ────────── 表示 ＋ SE 再生 ──────────
    private IEnumerator ShowRoutine(GameObject target, float time, bool resumeAfter, AudioClip seClip)
    {
        // Hiding first lets a result banner replace a FIGHT banner that is still on screen.
        HideAll();
        target.SetActive(true);

        PlayDirectionSE(seClip);

        // Uses real time, so the banner lasts its full time even when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(time);
        target.SetActive(false);

        if (resumeAfter)
            UnfreezeGameplay();
    }

    private void PlayDirectionSE(AudioClip clip)
    {
        if (clip == null || seController == null) return;
        seController.PlaySE(clip, seType, false);
    }

    // ────────── フリーズ / 解除 ──────────
    /// <summary>東方風演出中：再生を止め、AI を待機ループに入れる</summary>
    private void FreezeGameplay()
    {
        foreach (var script in scriptsToFreeze)
        {
            // Skips list slots that are unassigned or whose objects were destroyed.
            if (!script) continue;

            // Idle animations are set while the scripts are still enabled; dead enemies keep their
            // current animation.
            if (script is PlayerController pc)
            {
                pc.ForceIdleLoop();
            }
            else if (script is EnemyAI eAI && !eAI.isDead)
            {
                eAI.PlayAnimation("IDLE", true);
            }
        }

        foreach (var script in scriptsToFreeze)
            if (script) script.enabled = false;

        // With simulation off, a body takes no part in physics until UnfreezeGameplay turns it
        // back on.
        foreach (var rb in bodiesToFreeze)
            if (rb) rb.simulated = false;
    }

    private void UnfreezeGameplay()
    {
        // Re-enables every listed script, including any that were already disabled before the
        // freeze.
        foreach (var script in scriptsToFreeze)
            if (script) script.enabled = true;

        foreach (var rb in bodiesToFreeze)
            if (rb) rb.simulated = true;
    }

    private void HideAll()
    {
        // Unassigned image fields are skipped.
        fightImage?.SetActive(false);
        youWinImage?.SetActive(false);
        youLoseImage?.SetActive(false);
    }
}
