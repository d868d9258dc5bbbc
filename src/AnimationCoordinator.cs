/*
 * Plays one-shot Spine peak animations on track 0 and switches to looping ones. Only one tracking
 * coroutine is kept alive, so a new request cancels the pending completion callback of the
 * previous one.
 */
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;

public class AnimationCoordinator : MonoBehaviour
{
    [SerializeField] private SkeletonAnimation skeleton;

    private Coroutine currentRoutine;

    public void PlayPeakAnimation(string peakAnim, string idleAnim, Action onComplete = null)
    {
        // Stopping the old routine means its onComplete never fires once another peak replaces it.
        if (currentRoutine != null)
            StopCoroutine(currentRoutine);

        currentRoutine = StartCoroutine(PlayPeakRoutine(peakAnim, idleAnim, onComplete));
    }

    private IEnumerator PlayPeakRoutine(string peakAnim, string idleAnim, Action onComplete)
    {
        var track = skeleton.AnimationState.SetAnimation(0, peakAnim, false);
        if (!string.IsNullOrEmpty(idleAnim))
        {
            skeleton.AnimationState.AddAnimation(0, idleAnim, true, 0f);
        }

        // Waits on the peak's own track entry, so the callback fires when the peak ends, even
        // though the idle is queued behind it.
        yield return new WaitForSpineAnimationComplete(track);

        onComplete?.Invoke();
        currentRoutine = null;
    }

    public void PlayPistonLoop(string pistonAnim)
    {
        if (currentRoutine != null)
        {
            StopCoroutine(currentRoutine);
            // Clearing the handle here, as the routine would have done, keeps the next
            // PlayPeakAnimation from stopping a finished coroutine.
            currentRoutine = null;
        }

        skeleton.AnimationState.SetAnimation(0, pistonAnim, true);
    }
}
