using Gardalor.IpDevices.PTZ;

namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The OMNY plug-in's (006 MacroscopPlugin22.cs) names of the service's PTZ controller, its device archive
        /// (the OMNY Base's recording search) and its auxiliary features (the PRO v1's; nothing in the service reads them).</summary>
        public IPtzController Ptz
        {
            get { return PtzController; }
            set { PtzController = value; }
        }

        public IArchiveProvider PlaybackPortStreamingDelegates
        {
            get { return AnalystControllerSource; }
            set { AnalystControllerSource = value; }
        }

        public object AuxiliaryFeatures { get; set; }
    }
}
