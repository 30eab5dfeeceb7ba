/*
 * Gives the base RTSP provider a media path chosen by stream type and a fixed TCP port of 554. It
 * trims a trailing 16-byte block from a packet flagged as last when that block starts with a
 * four-byte marker.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Basic;
using Basic.Data;
using Basic.Reflection;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

public class PsiaMpeg4Stream2 : RtspFrameProvider
{
    public PsiaMpeg4Stream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        if (subParams.StreamType != Gardalor.StreamTypes.MainStream)
            return "/" + "mpeg4cif";
        return "/" + "mpeg4";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override void OnVideoData(ByteDataChunk data, bool isLastPacket, double receivedTime)
    {
        if (data == null)
        {
            base.OnVideoData(null, isLastPacket, receivedTime);
            return;
        }

        // For example, a last packet of 100 bytes whose bytes 84 to 87 match is passed on as 84
        // bytes. Packets shorter than 16 bytes are never trimmed.
        data.Length -= (isLastPacket && data.Length >= 16 && data[data.Length - 16] == '\x4D' && data[data.Length - 15] == '<' && data[data.Length - 14] == '+' && data[data.Length - 13] == '\x1A' ? 16 : 0);

        base.OnVideoData(data,isLastPacket,receivedTime);
    }
}
