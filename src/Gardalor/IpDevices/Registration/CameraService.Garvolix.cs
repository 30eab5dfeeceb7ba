namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The GarvoLix plug-in's (006 CameraDevicePlugin3.cs) legacy cameras' login and the IPC12's two-way sound
        /// channel it hands the service; nothing reads them.</summary>
        public CameraCredentials Credentials { get; set; }

        public TwoWayAudioChannel AudioHandler { get; set; }
    }
}
