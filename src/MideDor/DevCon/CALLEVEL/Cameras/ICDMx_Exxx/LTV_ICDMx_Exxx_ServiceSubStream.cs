using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.CALLEVEL.Cameras.ICDMx_Exxx
{
    /// <summary>
    /// The ICDMx/E-series camera's service stream on the LTV data port (LtvCameraPlugin.DataPortDescriptor, 9008), as
    /// the Satvision SVI type plays its archive through it. No file tells that port's wire format: it is read over RTSP,
    /// which the type's format registers (HttpWithRtsp), for the main profile's path its live driver (RtspStreamSource4)
    /// asks for.
    /// </summary>
    public class LTV_ICDMx_Exxx_ServiceSubStream : global::Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
    {
        public LTV_ICDMx_Exxx_ServiceSubStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
            : base(conParams, archiveSubParams)
        {
        }

        protected override int GetTcpPort()
        {
            return ConnectionParametersExtensions.GetExternalNetworkPort(conParams, LtvCameraPlugin.DataPortDescriptor);
        }

        protected override string GetMediaPath()
        {
            return "/profile1";
        }
    }
}
