/*
 * Carries a camera's PTZ capabilities and its resolution as one serializable value. It has both
 * the platform's Serializable attribute and the GardalorSerializable attribute, and it is plain
 * public fields with no behaviour.
 */
using System;
using Gardalor.ClientServer.Common;
using Gardalor.ClientServer.RawProcessors.EventsDatabase;
using Gardalor.Common;
using Gardalor.ConfigProviding;
using Gardalor.EventsProciessing;
using Gardalor.Exceptions.Devices;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Commands;
using Gardalor.IpDevices.Config;
using Gardalor.IpDevices.Consumers;
using Gardalor.IpDevices.Interfaces;
using Gardalor.IpDevices.Origins;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Gardalor.StreamDestinations;
using Gardalor.Streams;
using Newtonsoft.Json;

namespace Gardalor.ClientServer.RawProcessors
{
    [GardalorSerializable]
    [Serializable]
    public class CameraCapabilities
    {
        public PtzCapabilities PtzCapabilities;
        public Resolution Resolution;
    }
}
