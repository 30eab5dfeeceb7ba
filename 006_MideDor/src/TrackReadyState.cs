/// <summary>
/// Records whether the video and audio tracks are ready; Reset clears both flags.
/// </summary>
public struct TrackReadyState
{
    public bool VideoReady;
    public bool AudioReady;
    // set when the session description carries an audio track the decoder can be set up for
    public bool HasAudio;

    public void Reset()
    {
        this.VideoReady = false;
        this.AudioReady = false;
    }
}
