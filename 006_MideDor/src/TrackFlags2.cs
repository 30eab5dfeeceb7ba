/// <summary>
/// Per-track setup state; Reset clears both flags before a new attempt.
/// </summary>
public struct TrackFlags2
{
    public bool IsSetUp;
    public bool IsFailed;

    public void Reset()
    {
        IsSetUp = false; IsFailed = false;
    }
}
