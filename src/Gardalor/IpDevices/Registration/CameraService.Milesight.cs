namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The Milesight plug-in's CGI executor and ONVIF event connection for the camera (set, read by nothing).</summary>
        public CgiWebClient CgiCommandExecutor { get; set; }

        public OnvifEventConnection AlarmConnection { get; set; }
    }
}
