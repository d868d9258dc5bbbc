/// <summary>
/// Process-wide flag that any code can set or clear; it starts unlocked.
/// </summary>
public static class AnimationLockState
{
    public static bool IsLocked { get; private set; } = false;

    public static void Lock()
    {
        IsLocked = true;
    }

    public static void Unlock()
    {
        IsLocked = false;
    }
}
