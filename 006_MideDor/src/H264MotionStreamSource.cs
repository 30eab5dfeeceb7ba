using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Net.Sockets;

using System.Threading;
using System.Windows;

/// <summary>
/// Класс для связи с камерой через RTSP
/// </summary>
public class H264MotionStreamSource : RtspFrameProvider {
    private ThreeS_DetectionHelper detectionHelper = null;

    public H264MotionStreamSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool OpenStream(CancellationToken b) {
        base._B9diI2TsLT9N6WWVZLCQoc1DTjq(80);

        // The general stream uses /cam1/h264 and the additional stream uses /cam1/h264-1. For any
        // other stream type, auxiliaryText keeps its earlier value.
        if(subParams.StreamType == Gardalor.StreamTypes.General) {
            auxiliaryText = "/cam1/h264";
        }
        else if(subParams.StreamType == Gardalor.StreamTypes.Additional) {
            auxiliaryText = "/cam1/h264-1";
        }

        // The detection helper exists only while camera motion detection is enabled. It must be
        // created before the base class opens the stream.
        if(conParams.IsCamMDEnabled) {
            detectionHelper = new ThreeS_DetectionHelper(conParams, _anV9rVcWonlyTXamChieRPQtjVg, _QUp1Hi7XEqQxOULbKOmAUk8OzZj);
            detectionHelper.Initialize();
        }

        return base.OpenStream(b);
    }

    protected override int GetTcpPort() {
        var port = RtspPortReader.GetRtspPort(string.Format("http://{0}:{1}{2}", ipAddress, _kuSsGUixflv8faQWPtOXR8iEayb, "/param.cgi?action=list&group=Network.RTSP.Port"), credentials);
        return port;
    }
    protected override void ReleaseResources() {
        // The base resources are released first. The helper is then freed and set to null, so
        // motion data that arrives later is ignored.
        base.ReleaseResources();
        if(conParams.IsCamMDEnabled && detectionHelper != null) {
            detectionHelper.FreeResources();
            detectionHelper = null;
        }
    }
    protected override void HandleMotionData(Basic.Data.ByteDataChunk b, bool c, double e) {
        if(b == null) return;

        // Motion data is dropped when detection is off or the helper has not been created yet.
        if(!conParams.IsCamMDEnabled || detectionHelper == null) { return; }

        detectionHelper.ProcessDetectionData(b);
    }
}
