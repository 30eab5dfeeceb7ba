using System.ServiceModel;
using System.Web;
using Gardalor.IpCameras;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Канал для подключения, обработки и отображения jpeg потока. 
/// </summary>
public class FoscamVideoStream : HttpStreamBase
{
    public FoscamVideoStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
    /// <summary>
    /// Путь для получения Jpeg потока. 
    /// </summary>
    /// <returns></returns>
    protected override string GetStreamPath()
    {
        // Appended to the camera's HTTP address. This class is chosen in GetCameraService only
        // when the first substream format is MJPEG.
        return "/videostream.cgi";
    }
}
