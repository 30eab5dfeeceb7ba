/*
 * Opens RTSP video by asking a camera client for the stream path and RTSP port, then handing the
 * open to the base RTSP provider, with keep-alive turned off.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Threading;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Surveon.Models;

public class FallbackRtspStreamProvider : RtspFrameProvider
{ 
    private readonly SurveonCameraClient cameraClient; 
    public FallbackRtspStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) 
    { 
        cameraClient=new SurveonCameraClient(base.ConParams); 
        StreamOptions4.UseKeepAlive = false; 
    } 

    protected override bool OpenStream(CancellationToken b) 
    { 
        // Server and port 80 are set first, then the path and the RTSP port from the client, all
        // ahead of the base open.
        SetServerAndPort(80);
        auxiliaryText = cameraClient.GetStreamPath(subParams.StreamType); 
        port = cameraClient.GetCameraPort(SurveonPortType.RTSP); 
        return base.OpenStream(b); 
    } 
} 
