/*
 * Track parser whose default patterns match SDP media lines such as "m=video" or "m = audio"; it
 * accepts every track as video and every video format.
 */
using Gardalor;
using Basic;
using Gardalor.MediaAlgorithms;
using RtspStreamInfo = SdpTrackParser;

internal class DefaultRtspStreamInfo : RtspStreamInfo
{
    public DefaultRtspStreamInfo(string sReVideo = @"m\s?=\s?video", string sReAudio = @"m\s?=\s?audio")
        : base(sReVideo, sReAudio)
    { }

    protected override bool IsVideoTrack(string m)
    {
        return true;
    }

    public override bool TryParseVideoFormat(string body)
    {
        return true;
    }
}
