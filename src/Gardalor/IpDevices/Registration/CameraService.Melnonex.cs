using System;
using System.Collections.Generic;
using Gardalor.IpDevices.IO;

namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The Melnonex plug-in's (006 DevicePlugin.cs) names of the service's stream classes, its digital outputs
        /// controller (its older version MelnonexPlugin.cs hands the same DynacolorDigitalOutputs over as DigitalOutputs),
        /// its device archive and its analysts' result providers.</summary>
        public Dictionary<ChannelStreamTypes, Type> SubStreamTypesToServiceChannels => StreamClasses;

        public Dictionary<Guid, Type> AnalystClassFactories => AnalystTypes;

        public IDigitalOutputsController FramesObserver
        {
            get { return DigitalOutputsController; }
            set { DigitalOutputsController = value; }
        }

        public IArchiveProvider ArchiveObserver
        {
            get { return AnalystControllerSource; }
            set { AnalystControllerSource = value; }
        }
    }
}
