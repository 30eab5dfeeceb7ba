/*
 * Builds the unicast RTSP path on port 554 from the channel number and a two-digit stream number:
 * 1 for primary, 2 otherwise. Channel 4 primary gives /Streaming/Unicast/channels/401.
 */
using Gardalor.RealTimeFrameProviding;

public class UnicastRtspStream : RtspStreamBase2
{
    public UnicastRtspStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string _Wo9D6XDf3P2ISebiqIAvkINo2SkA()
    {
        int tChanNum = conParams.ChannelNum;
        int streamNum = subParams.StreamType == Gardalor.StreamTypes.Primary ? 1 : 2;

        return string.Format("/Streaming/Unicast/channels/{0}{1:00}", tChanNum, streamNum);
    }

    protected override int GetPort()
    {
        return 554;
    }
}
