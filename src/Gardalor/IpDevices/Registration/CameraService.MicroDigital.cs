namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The MicroDigital plug-in's (006 NetworkCameraPlugin.cs, the AH4000 recorder) name of the service's device
        /// archive (the recorder's fragment search).</summary>
        public IArchiveProvider ArchiveService
        {
            get { return AnalystControllerSource; }
            set { AnalystControllerSource = value; }
        }
    }
}
