public interface ITimeoutChecker
{
    /// <summary>
    /// Whether the timeout (ms) has passed since the given tick count.
    /// </summary>
    bool IsTimedOut(int startTickCount, double timeout);
}
