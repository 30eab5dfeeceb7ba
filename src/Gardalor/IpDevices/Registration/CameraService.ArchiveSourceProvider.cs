using Gardalor.IpDevices.PTZ;

namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The plug-ins' name of the service's PTZ controller (006 IpeyePlugin and the top-level plug-ins hand
        /// their PTZ controller over through it).</summary>
        public IPtzController ArchiveSourceProvider
        {
            get { return PtzController; }
            set { PtzController = value; }
        }
    }
}
