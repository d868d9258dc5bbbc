/*
 * Moves a Transform by an offset in its parent's space over a duration, one step per frame, as a
 * coroutine to yield from.
 */
using System.Collections;
using UnityEngine;

public static class MoveUtility
{
    /// <summary>
    /// Transform.position を offset 分移動（線形補間）
    /// </summary>
    public static IEnumerator MoveBy(this Transform t, Vector3 offset, float duration)
    {
        if (duration <= 0f) { t.localPosition += offset; yield break; } // 補間時と同じく localPosition に足す

        Vector3 start = t.localPosition;
        Vector3 goal  = start + offset;
        float   time  = 0f;

        while (time < duration)
        {
            // Progress follows the frame time. With a duration of 0.5 and 0.2-second frames, the
            // fraction goes 0, 0.4, 0.8, and then the line after the loop snaps to goal.
            t.localPosition = Vector3.Lerp(start, goal, time / duration);
            time += Time.deltaTime;
            yield return null;
        }
        t.localPosition = goal;
    }
}
