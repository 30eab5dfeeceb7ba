using System;
using System.Collections.Generic;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.IO;

namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The Mobotix plug-in's (006 MobotixPlugin.cs) names of the service's PTZ controller, its digital outputs
        /// controller and its analysts' stream classes.</summary>
        public IPtzController _iPtzAndZoomMover
        {
            get { return PtzController; }
            set { PtzController = value; }
        }

        public IDigitalOutputsController _iCameraIOController
        {
            get { return DigitalOutputsController; }
            set { DigitalOutputsController = value; }
        }

        public Dictionary<Guid, Type> _registerdFunctionality => AnalystTypes;
    }
}
