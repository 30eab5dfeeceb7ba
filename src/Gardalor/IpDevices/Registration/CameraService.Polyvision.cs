using Gardalor.IpDevices.PTZ;

namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The Polyvision PVC plug-in's name of the service's PTZ controller (the type registers Ptz and hands over
        /// nothing else).</summary>
        public IPtzController ProtocolProcessor
        {
            get { return PtzController; }
            set { PtzController = value; }
        }
    }
}
