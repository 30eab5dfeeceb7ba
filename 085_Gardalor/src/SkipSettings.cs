/// <summary>
/// The archive's frame skipping on fast playback: from this speed on, the reader skips from key frame to key frame (as
/// 081's MJPEG request lets the reader skip from speed 2).
/// </summary>
public static class SkipSettings
{
    public const double MinSpeedForSkip = 2;
}
