/*
 * Configures an RtspFrameProvider for this device by building the RTSP media path from the channel
 * number and the stream type, and by fixing the TCP port at 554.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

// ReSharper disable once InconsistentNaming
internal class StreamProvider : RtspFrameProvider
{
    public StreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        string streamSuffix = "M";
        if (subParams.StreamType == Gardalor.StreamTypes.Sub)
        {
            streamSuffix = "D";
        }

        // The one-based channel number is made zero-based and padded to two digits: channel 1 main
        // gives "/CH00M", 10 gives "/CH09M", and 11 sub gives "/CH10D".
        if (conParams.ChannelNum > 10)
        {
            return string.Format("/CH{0}{1}", conParams.ChannelNum - 1, streamSuffix);
        }
        return string.Format("/CH0{0}{1}", conParams.ChannelNum - 1, streamSuffix);
    }

    protected override int GetTcpPort()
    {
        // 554 is the standard RTSP port.
        return 554;
    }
}
