using System.Net.Sockets;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

// Moved whole out of Plugin.3.cs: another version of the built CameraStreaming.UdpStreamSource
// (MoxaPlugin.cs names it UdpSubStream); it stays out as its repeat.
class UdpSubStream : RtspStreamBase2
{
    public UdpSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Primary maps to stream1 and any other stream type maps to stream2. For example, channel 3
    /// with a secondary stream gives "/udpstream_ch3_stream2".
    /// </summary>
    protected override string GetStreamSuffix()
    {
        int num = SubParams.StreamType == StreamTypes.Primary ? 1 : 2;
        return string.Format("/udpstream_ch{0}_stream{1}", ConParams.ChannelNum, num);
    }

    /// <summary>
    /// The port is fixed at 554 whatever the connection parameters say.
    /// </summary>
    protected override int GetPortNumber()
    {
        return 554;
    }
}
