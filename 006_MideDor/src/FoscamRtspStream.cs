using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpCameras;
using System.ServiceModel;

/// <summary>
/// Класс, необходимый для чтения и вывода Mpeg потока. 
/// </summary>
// Its base's RTSP hooks stand on the built RTSP base, as DetectionRtspProvider overrides them:
// GetPort = GetTcpPort, GetStreamPath = GetMediaPath; the additional stream is the channel's Extra one.
public class FoscamRtspStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public FoscamRtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// The port is always 554, the standard RTSP port, whatever port is set in the connection
    /// parameters.
    /// </summary>
    protected override int GetTcpPort()
    {
        //RTSP protocol port
        return 554;
    }

    protected override string GetMediaPath()
    {
        // The main stream maps to encoder1 and the additional stream to encoder2. Any other stream
        // type returns null.
        string res = null;
        if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
        {
            res = "/encoder1";
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            res = "/encoder2";
        }
        return res;
    }
}
