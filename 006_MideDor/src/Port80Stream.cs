/*
 * Sets the server and port 80, then reads the camera's videoin/network configuration. From it, it
 * sets the media path and replaces the port with the parsed RTSP port, or 554 if none is found,
 * before the base RTSP open runs.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Threading;

using Gardalor.RealTimeFrameProviding;

public class Port80Stream : RtspFrameProvider
{
    public Port80Stream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        base.SetServerAndPort(80);

        string config
            = CameraConfigHelper.FetchVideoConfig(credentials, conParams.Address);

        this.auxiliaryText = CameraConfigHelper.ParseMediaPath(config, 
            base.subParams.StreamFormat, base.subParams.StreamType);

        this.port = CameraConfigHelper.ParseRtspPort(config);

        return base.OpenStream(cancellationToken);
    }
}
