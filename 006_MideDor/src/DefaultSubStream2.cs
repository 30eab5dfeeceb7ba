/*
 * Supplies RTSP connection details for a camera stream. The TCP port comes from the camera
 * configuration read through CameraConfigReader, and the media path is chosen by stream type.
 */
using System;
using Gardalor.Camera.FrameProducing;
using Gardalor.Camera.FrameProducing.Onvif;
using Gardalor.Camera.FrameProducing.Onvif.Protocol.Events;
using Gardalor.IpDevices.Discovery;
using Gardalor.Frames;
using Gardalor.Camera.FrameProducing.Internal;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils;
using Basic.Device.Ip.Cameras.Common.Rtp;

public class DefaultSubStream2 : RtspFrameProvider
{
    private readonly CameraConfigReader _configReader;

    public DefaultSubStream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this._configReader = new CameraConfigReader(conParams);
    }

    protected override int GetTcpPort()
    {
        return this._configReader.GetRtspPort();
    }

    protected override String GetMediaPath()
    {
        // Only the primary stream maps to /stream1; every other stream type falls back to
        // /stream2.
        if (this.subParams.StreamType == Gardalor.StreamTypes.Primary)
        {
            return "/stream1";
        }
        return "/stream2";
    }
}
