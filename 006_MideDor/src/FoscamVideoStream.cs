using System.ServiceModel;
using System.Web;
using System.Collections.Generic;
using Basic.Data;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Канал для подключения, обработки и отображения jpeg потока. 
/// </summary>
public class FoscamVideoStream : HttpMediaStreamProviderBase
{
    public FoscamVideoStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
    /// <summary>
    /// Путь для получения Jpeg потока. 
    /// </summary>
    /// <returns></returns>
    protected override string GetMediaPath()
    {
        // Appended to the camera's HTTP address. This class is chosen in GetCameraService only
        // when the first substream format is MJPEG.
        return "/videostream.cgi";
    }

    /// <summary>
    /// Each JPEG part of the camera's multipart stream is a frame of the video.
    /// </summary>
    protected override void ProcessChunk(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
    {
        if (contentType.Contains("image"))
            videoSource.Submit(chunk, true, videoCodec);
    }
}
