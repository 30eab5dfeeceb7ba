/*
 * Reads a camera's MJPEG video over RTSP through RtspFrameProvider, always from the path
 * /cam1/mjpeg whatever the stream type. When camera motion detection is enabled, OpenStream
 * creates and initializes a detection helper before calling base.OpenStream. OnMetadataData sends
 * metadata chunks to that helper, and ClearSources releases it after the base cleanup. GetTcpPort
 * asks the camera over HTTP for its RTSP port.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Net.Sockets;

using System.Threading;
using System.Windows;
using ThreeS_DetectionHelper = Basic.Device.Alarm.Detection.OnvifDetectionHelper;

/// <summary>
/// Класс для связи с камерой через RTSP
/// </summary>
public class MjpegStreamSource : RtspFrameProvider {
    private ThreeS_DetectionHelper detectionHelper = null;
    public MjpegStreamSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool OpenStream(CancellationToken b) {
        base.SetServerAndPort(80);

        // Unlike the H.264 source, the stream type is ignored here, so main and extra streams use
        // the same path.
        auxiliaryText = "/cam1/mjpeg";

        if(conParams.IsCamMDEnabled) {
            detectionHelper = new ThreeS_DetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
            detectionHelper.Initialize();
        }

        return base.OpenStream(b);
    }

    protected override int GetTcpPort() {
        // Returns 554 when the camera gives no response or no RTSP.Port value can be read.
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
        // Metadata is forwarded only when the chunk is not null, detection is enabled and the
        // helper exists.
        if(b == null) return;

        if(!conParams.IsCamMDEnabled || detectionHelper == null) { return; }

        detectionHelper.ProcessDetectionData(b);
    }
}
