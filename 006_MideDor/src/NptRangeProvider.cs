/// <summary>
/// Supplies a fixed RTSP normal-play-time range that starts at 1.000 seconds and has no end.
/// </summary>
internal class NptRangeProvider : INptRangeProvider
{
    public string GetNptRange()
    {
        return "npt=1.000-";
    }
}
