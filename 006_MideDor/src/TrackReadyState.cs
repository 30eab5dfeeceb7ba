/// <summary>
/// Records whether the video and audio tracks are ready; Reset clears both flags.
/// </summary>
public struct TrackReadyState
{
    public bool VideoReady;
    public bool AudioReady;

    public void Reset()
    {
        this.VideoReady = false;
        this.AudioReady = false;
    }
}
