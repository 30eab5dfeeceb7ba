/*
 * Opens RTSP video by taking the stream path and RTSP port from a camera client just before the
 * base RTSP provider opens the stream, with keep-alive turned off.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Threading;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Surveon.Models;

public class RtspStreamProvider2 : RtspFrameProvider
{ 
    private readonly SurveonCameraClient cameraClient; 
    public RtspStreamProvider2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) 
    { 
        cameraClient=new SurveonCameraClient(base.ConParams); 
        StreamOptions4.EnableKeepAlive(false); 
    } 

    protected override bool OpenStream(CancellationToken b) 
    { 
        SetServerAndPort(80);
        auxiliaryText = cameraClient.GetStreamPath(subParams.StreamType); 
        // The path and the port both come from the client on every open, not once at construction.
        StreamPort = cameraClient.GetCameraPort(SurveonPortType.RTSP); 
        return base.OpenStream(b); 
    } 
} 
