/*
 * RTSP live stream on port 554 whose URL is chosen from the stream type and format.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Device.Ip.Cameras.Common.Rtp;

public class PanasonicIProRtspStream : RtspFrameProvider
{
    public PanasonicIProRtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Tries RTSP over TCP first, then over HTTP, with keep-alive messages enabled.
        this.client.ConnectionOrder = RtspProtocolConnectionOrder.FirstTCPThenHTTP;
        this.client.UseKeepAlive = true;
        this.client.BitOrder = default(GBitOrder);
    }

    #region Methods

    protected override string GetMediaPath()
    {
        // The main stream maps to camera stream 1 and any other type to 2.
        int cameraMediaNumber = this.subParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 2;

        // h264 для H.264 стримов.
        string getString = this.subParams.StreamFormat == VideoStreamFormats.MJPEG
            ? string.Format("/MediaInput/stream_{0}", cameraMediaNumber)
            : string.Format("/MediaInput/h264/stream_{0}", cameraMediaNumber);
        // For example, a non-main H.264 stream gives /MediaInput/h264/stream_2; every format other
        // than MJPEG takes the h264 path.
        return getString;
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    #endregion
}
