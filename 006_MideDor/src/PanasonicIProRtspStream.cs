using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

using Basic.Protocols.RtspRtp.Rtsp;

public class PanasonicIProRtspStream : RtspStreamBase2
{
    public PanasonicIProRtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // TCP is listed before HTTP.
        this.connectionTypes = new[] { ConnectionType.TCP, ConnectionType.HTTP };
        this.StreamOptions4.SetEnabled(true);
        this.StreamOptions4.GBitOrder = GBitOrder.GardalorBitOrder;
    }

    #region Methods

    protected override string GetRequestPath()
    {
        // Master maps to camera stream 1; every other stream type maps to 2.
        int cameraMediaNumber = this.SubParams.StreamType == StreamTypes.Master ? 1 : 2;

        // h264 для H.264 стримов.
        string getString = this.subParams.StreamFormat == VideoStreamFormats.MJPEG
            ? string.Format("/MediaInput/stream_{0}", cameraMediaNumber)
            : string.Format("/MediaInput/h264/stream_{0}", cameraMediaNumber);
        return getString;
    }

    protected override int GetRtspPort()
    {
        return 554;
    }

    #endregion
}
