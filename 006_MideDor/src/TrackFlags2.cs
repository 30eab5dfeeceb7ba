/// <summary>
/// Per-track setup state; Reset clears both flags before a new attempt.
/// </summary>
public struct TrackFlags2
{
    public bool IsSetUp;
    public bool IsFailed;
    // set by RtspResponseParser11 from the DESCRIBE reply's audio track
    public bool HasAudio;
    public bool HasMetadata;
    // set by RtspSessionParser4 from the DESCRIBE reply's video track
    public bool HasVideo;

    public void Reset()
    {
        IsSetUp = false; IsFailed = false;
    }
}
