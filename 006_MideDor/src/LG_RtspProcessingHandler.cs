using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ip.Cameras.Common.Rtp;

/// <summary>
/// The NAVIGARD 30A0801's RTSP stream (CaldabexDevicePlugin's RTSP type): the camera's stream played on the built RTSP
/// base, addressed as the vendor's L-series RTSP handler (VH_RealTimeFrameProviding_dH265, LG's plug-in) addresses it:
/// the configured profile's path, or with the camera's profiles in use "Master-0" for the main stream and "Slave-0" for
/// the others; the RTSP port asked of the camera's SOAP service (554 when it gives none).
/// </summary>
public class LG_RtspProcessingHandler : RtspFrameProvider
{
    public LG_RtspProcessingHandler(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        if (!subParams.IsUsingCamProfileSetting)
        {
            return "/" + subParams.Profile;
        }
        string profile = subParams.StreamType != Gardalor.StreamTypes.Main ? "Slave-0" : "Master-0";
        return "/" + profile + "?profile=" + profile;
    }

    protected override int GetTcpPort()
    {
        return RtspPortProbe.QueryRtspPort(credentials, string.Format("http://{0}/soap", conParams.Address));
    }
}
