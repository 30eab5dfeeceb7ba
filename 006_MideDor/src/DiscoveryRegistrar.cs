using System;
using Gardalor;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;

/// <summary>
/// Registers a device type with the host by its brand, model and discovery kit alone (ShanyPlugin, MelradexPlugin,
/// the out MicroDigitalPlugin): the type gets no camera service or stream formats here. A null kit registers no discovery tools.
/// </summary>
public static class DiscoveryRegistrar
{
    public static DevType_RegInfo RegType(IPluginHost host, Guid deviceTypeGuid, string brandName, string modelName, DiscoveryKit discoveryKit)
    {
        var regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            DevTypeBrandName = brandName,
            DevTypeModelName = modelName
        };
        if (discoveryKit != null)
            regInfo.GetDiscoveryKit = () => discoveryKit;
        host.RegisterDevType(regInfo);
        return regInfo;
    }

    public static DevType_RegInfo Register(IPluginHost host, Guid deviceTypeGuid, string brandName, string modelName, DiscoveryKit discoveryKit)
    {
        return RegType(host, deviceTypeGuid, brandName, modelName, discoveryKit);
    }
}
