using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.IO;

namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The plug-ins' names of the service's digital outputs controller (006's top-level plug-ins hand
        /// their camera's output/relay controller over through <c>AlarmSource</c> or <c>DigitalOutputs</c>).</summary>
        public IDigitalOutputsController AlarmSource
        {
            get { return DigitalOutputsController; }
            set { DigitalOutputsController = value; }
        }

        public IDigitalOutputsController DigitalOutputs
        {
            get { return DigitalOutputsController; }
            set { DigitalOutputsController = value; }
        }

        /// <summary>The plug-ins' names of the service's device archive (the camera's archive fragment provider).</summary>
        public IArchiveProvider ArchiveProvider
        {
            get { return AnalystControllerSource; }
            set { AnalystControllerSource = value; }
        }

        public IArchiveProvider ArchiveFragmentProvider
        {
            get { return AnalystControllerSource; }
            set { AnalystControllerSource = value; }
        }

        /// <summary>The plug-ins' name of the service's device settings provider.</summary>
        public CapabilitiesProvider CapabilitiesProvider
        {
            get { return CapabilitiesSource; }
            set { CapabilitiesSource = value; }
        }

        /// <summary>The plug-ins' name of the service's PTZ controller (006 Dynacolor_DevType_Plugin's EVC series).</summary>
        public IPtzController CameraAPIAccessor
        {
            get { return PtzController; }
            set { PtzController = value; }
        }

        /// <summary>FLIR's (006 FlirPlugin.cs) names of the service's stream classes, its analysts' result providers
        /// and its PTZ controller (also 006 PelcoSpectraPlugin's).</summary>
        public System.Collections.Generic.Dictionary<ChannelStreamTypes, System.Type> DefaultVideoProviders => StreamClasses;

        public System.Collections.Generic.Dictionary<System.Guid, System.Type> DefaultBuiltInAnalystResultProviders => AnalystTypes;

        public IPtzController PtzService
        {
            get { return PtzController; }
            set { PtzController = value; }
        }

        /// <summary>The device's own client a plug-in hands the service (006 Compro.cs's DvrPlugin gives it a DvrDeviceClient
        /// on the channel's address and login); nothing in the service reads it.</summary>
        public object DeviceClient { get; set; }
    }
}
