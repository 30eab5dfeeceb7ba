using System.Net;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The WV-NS32x/NW47x main stream: the camera's nph MJPEG stream (MjpegHttpStream), and the settings its
/// type's SetDeviceParameters pushes to the camera first: the stream's resolution and compression through the camera's
/// setdata CGI (the command form of the sister CommonCameraCommands; README: the parameter names chosen).
/// </summary>
public class CameraSettingsAdapter : MjpegHttpStream
{
    public CameraSettingsAdapter(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // The camera keeps its own settings when the channel says so.
        if (subParams.IsUsingCamResolutionSetting && subParams.IsUsingCamCompressionSetting)
            return;

        string path = string.Format("/cgi-bin/setdata?jpeg_resolution={0}x{1}&jpeg_quality={2}",
            subParams.VideoResolution.Width, subParams.VideoResolution.Height, subParams.CompressionLevel);
        WebRequest request = WebRequestFactory.CreateWebRequest(new CgiRequest2(conParams, path));
        new CgiWebClient(false).DownloadString(request, null, null, null);
    }
}
