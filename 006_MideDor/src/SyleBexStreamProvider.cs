/*
 * Opens an RTSP stream, asking a camera client for the media path, the RTSP port and, for MJPEG,
 * the resolution. OpenStream optionally starts motion detection and then calls the base.
 * ConfigureChannelHandlers applies the stored resolution to the MJPEG codec. CreateVideoProcessor
 * hands both helpers to the frame source. ClearSources frees the helpers that were enabled, then
 * calls the base cleanup.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Helpers;
using System.Threading;
using System.Windows;
using MideDor.DevCon.SyleBex.Models.Sylebex_CoPro.Detection;
using MideDor.DevCon.SyleBex.Models.Sylebex_CoPro.IO;

public class SyleBexStreamProvider : RtspFrameProvider
{
    protected VideoResolution3 StreamInfo;
    protected SyleBex_DetectionHelper MotionDetector;
    protected SyleBex_IOHelper IoHelper;
    private readonly SurveonCameraClient cameraClient;

    public SyleBexStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        StreamOptions4.UseKeepAlive = true;
        MotionDetector = new SyleBex_DetectionHelper(base.ConParams, OnMotionDetected, OnNoMotionDetected);
        // Both helpers are always created. The detector is initialized here in OpenStream and
        // freed in ClearSources only when IsCamMDEnabled is set, so those two calls stay paired.
        IoHelper = new SyleBex_IOHelper(OnInputSignalLevelChanged, 1);
        cameraClient = new SurveonCameraClient(conParams);
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        SetServerAndPort(80);
        if (base.ConParams.IsCamMDEnabled)
        {
            MotionDetector.Initialize();
        }
        if (base.SubParams.StreamFormat == VideoStreamFormats.MJPEG)
        {
            // The resolution is fetched only for MJPEG, and it must be set before
            // ConfigureChannelHandlers runs. A null result makes that method throw a
            // ConnectionException.
            StreamInfo = cameraClient.GetVideoResolution(base.SubParams.StreamType);
        }
        return base.OpenStream(cancellationToken);
    }

    protected override string GetMediaPath()
    {
        return cameraClient.GetStreamPath(base.SubParams.StreamType);
    }

    /// <summary>
    /// Returns the RTSP port that the camera client reports for this camera.
    /// </summary>
    protected override int GetTcpPort()
    {
        return cameraClient.GetCameraPort(MideDor.DevCon.Surveon.Models.SurveonPortType.RTSP);
    }

    protected override VideoFrameSource CreateVideoProcessor()
    {
        return new SyleBexHelperSet(memoryManager, MotionDetector, IoHelper);
    }

    protected override void ConfigureChannelHandlers(System.Collections.Generic.IEnumerable<RtpChannelDescription> channels, SdpTrackParser sdp)
    {
        if (base.SubParams.StreamFormat == VideoStreamFormats.MJPEG)
        {
            // For MJPEG, the SDP setup state must be a JpegVideoCodec, and its width and height
            // are overwritten with the stored resolution. A codec of another type or a missing
            // resolution each throws a ConnectionException before the base setup runs.
            JpegVideoCodec obj = sdp.SetupState as JpegVideoCodec;
            if (obj == null)
            {
                throw new ConnectionException("Кодек не соответствует ожидаемому(MJPEG)");
            }
            if (StreamInfo != null)
            {
                obj.Width = StreamInfo.Width;
                obj.Height = StreamInfo.Height;
            }
            else
            {
                throw new ConnectionException("Ошибка при получении разрешения видеопотока кодека MJPEG");
            }
        }
        base.ConfigureChannelHandlers(channels, sdp);
    }

    protected override void ClearSources()
    {
        if (base.ConParams.IsCamMDEnabled && MotionDetector != null)
        {
            MotionDetector.FreeResources();
        }
        if (base.ConParams.IsIOProcessingOn && IoHelper != null)
        {
            IoHelper.FreeResources();
        }
        base.ClearSources();
    }
}
