/// <summary>
/// Defaults of the server's frame streams.
/// </summary>
public static class FramesDefaults
{
    /// <summary>Video frames an archive playback reads ahead at most (a second of video at 25 fps).</summary>
    public const int DefaultFramesCount = 25;
}
