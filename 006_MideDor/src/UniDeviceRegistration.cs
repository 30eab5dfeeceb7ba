using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Registers Polyvision's UNI/PRO device type (PolyvisionPlugin): what it registers no file tells, so it is the plug-in's own
/// camera type without discovery and PTZ, its live streams on the P-series RTSP driver. The last argument (given empty) is
/// read by nothing.
/// </summary>
internal static class UniDeviceRegistration
{
    public static void RegisterDeviceType(IPluginHost host, Guid deviceTypeId, string modelName, string brandName, string extra)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = deviceTypeId,
            DevTypeModelName = modelName,
            DevTypeBrandName = brandName,
            Capabilities = DevType_Capabilities.HasMediaStreams,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor }
        };
        regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);
            service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(PolyvisionVideoAudioSubStream);
            service.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PolyvisionVideoAudioSubStream);
            return service;
        };
        host.RegisterDevType(regInfo);
    }
}
