/*
 * Reads a camera's H.264 video over RTSP through the RtspFrameProvider base class and can also
 * feed stream metadata to a motion detection helper. OpenStream chooses the stream path from the
 * stream type and creates the helper when camera motion detection is enabled, then hands over to
 * base.OpenStream. GetTcpPort asks the camera over HTTP for its RTSP port. OnMetadataData passes
 * metadata chunks to the helper, and ClearSources cleans up the base first and then releases the
 * helper.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Net.Sockets;

using System.Threading;
using System.Windows;
using ThreeS_DetectionHelper = Basic.Device.Alarm.Detection.OnvifDetectionHelper;

/// <summary>
/// Класс для связи с камерой через RTSP
/// </summary>
public class H264MotionStreamSource : RtspFrameProvider {
    /// <summary>
    /// Stays null unless camera motion detection is enabled; it is created in OpenStream and
    /// released and set back to null in ClearSources.
    /// </summary>
    private ThreeS_DetectionHelper detectionHelper = null;

    public H264MotionStreamSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool OpenStream(CancellationToken b) {
        base.SetServerAndPort(80);

        // The general stream uses /cam1/h264 and the additional stream uses /cam1/h264-1. For any
        // other stream type, auxiliaryText keeps its earlier value.
        if(subParams.StreamType == Gardalor.StreamTypes.Main) {
            auxiliaryText = "/cam1/h264";
        }
        else if(subParams.StreamType == Gardalor.StreamTypes.Extra) {
            auxiliaryText = "/cam1/h264-1";
        }

        if(conParams.IsCamMDEnabled) {
            detectionHelper = new ThreeS_DetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
            // The helper is created and initialized before base.OpenStream, so it already exists
            // when metadata starts to arrive.
            detectionHelper.Initialize();
        }

        return base.OpenStream(b);
    }

    protected override int GetTcpPort() {
        // Calls the camera's HTTP parameter page on base.port; RtspPortReader returns 554 when the
        // response is empty or the number cannot be read.
        var port = RtspPortReader.GetRtspPort(string.Format("http://{0}:{1}{2}", ipAddress, base.port, "/param.cgi?action=list&group=Network.RTSP.Port"), credentials);
        return port;
    }
    protected override void ClearSources() {
        base.ClearSources();
        if(conParams.IsCamMDEnabled && detectionHelper != null) {
            detectionHelper.FreeResources();
            detectionHelper = null;
        }
    }
    protected override void OnMetadataData(Basic.Data.ByteDataChunk b, bool c, double e) {
        // Null chunks, and all chunks while detection is off or the helper is not yet created, are
        // dropped.
        if(b == null) return;

        if(!conParams.IsCamMDEnabled || detectionHelper == null) { return; }

        detectionHelper.ProcessDetectionData(b);
    }
}
