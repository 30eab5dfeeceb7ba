using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.IpDevices.Registration
{
    /// <summary>
    /// The camera service a plug-in's GetCameraService builds: a CameraStreamProvider whose stream classes the
    /// plug-ins fill under the names they give the map.
    /// </summary>
    public class CameraService : CameraStreamProvider
    {
        public CameraService(ConnectionParameters conParams, SubStreamParameters[] subParams)
            : base(conParams, subParams)
        {
        }

        public Dictionary<ChannelStreamTypes, Type> StreamProviderTypes => StreamClasses;
        public Dictionary<ChannelStreamTypes, Type> SubStreamTypes => StreamClasses;
        public Dictionary<ChannelStreamTypes, Type> StreamTypeMap => StreamClasses;
        public Dictionary<ChannelStreamTypes, Type> StreamSourceTypes => StreamClasses;
        public Dictionary<ChannelStreamTypes, Type> StreamTypes => StreamClasses;
        public Dictionary<ChannelStreamTypes, Type> StreamProviders => StreamClasses;
    }
}
