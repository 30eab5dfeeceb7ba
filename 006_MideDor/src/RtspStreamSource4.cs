using System.Net.Sockets;

using Gardalor.RealTimeFrameProviding;

using Basic.Misc.Helpers;
using Basic.Protocols.Helpers;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Data;
using Basic.Video;

public class RtspStreamSource4 : StreamProviderBase8
{
    public RtspStreamSource4(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        StreamOptions4.SetEnabled(true);
    }

    #region vitual Override region
    protected override int GetRtspPort()
    {
        // The RTSP port is always 554, whatever the connection settings say.
        return 554;
    }

    protected override NetworkStreamType GetNetworkStreamType()
    {
        // When sound is off the stream type is RvssVideoRtp; when sound is on it is CIF.
        if (!conParams.IsSoundOn)
        {
            return NetworkStreamType.RvssVideoRtp;
        }
        else
        {
            return NetworkStreamType.CIF;
        }
    }

    protected override string GetUriPath()
    {
        // Compression substreams request /profile2; every other stream type requests /profile1.
        if (this.subParams.StreamType == Gardalor.StreamTypes.Compression)
            return @"/profile2";
        else
            return @"/profile1";
    }
    #endregion
}
