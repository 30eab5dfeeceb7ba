using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpCameras;
using System.ServiceModel;

/// <summary>
/// Класс, необходимый для чтения и вывода Mpeg потока. 
/// </summary>
public class FoscamRtspStream : CameraStreamBase
{
    public FoscamRtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// The port is always 554, the standard RTSP port, whatever port is set in the connection
    /// parameters.
    /// </summary>
    protected override int GetPort()
    {
        //RTSP protocol port
        return 554;
    }

    protected override string GetStreamPath()
    {
        // The main stream maps to encoder1 and the additional stream to encoder2. Any other stream
        // type returns null.
        string res = null;
        if (subParams.StreamType == StreamTypes.MainStream)
        {
            res = "/encoder1";
        }
        else if (subParams.StreamType == StreamTypes.AdditionalStream)
        {
            res = "/encoder2";
        }
        return res;
    }
}
