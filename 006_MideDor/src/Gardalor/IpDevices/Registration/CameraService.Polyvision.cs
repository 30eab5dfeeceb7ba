namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The Polyvision PVC plug-in's protocol processor for the camera (set, read by nothing).</summary>
        public PvcProtocolProcessor ProtocolProcessor { get; set; }
    }
}
