/// <summary>
/// Holds three independent run-state flags; Reset sets every one back to false.
/// </summary>
public struct ProcessingState
{
    public bool IsRunning;
    public bool IsPaused;
    public bool IsStopped;
    public void Reset()
    {
        this.IsRunning = false;
        this.IsPaused = false;
        this.IsStopped = false;
    }
}
