/// <summary>
/// Stream info that accepts and matches every track, handing video and audio m= line patterns to
/// the base.
/// </summary>
internal class SdpMediaStreamInfo : RtspStreamInfoBase
{
    protected override bool AcceptsTrack(string token)
    {
        return true;
    }

    public override bool MatchesTrack(string mediaBlockId)
    {
        return true;
    }

    public SdpMediaStreamInfo()
        : base("m\\s?=\\s?video", "m\\s?=\\s?audio") { }
}
