/*
 * Resolves a device type id to its registration record from the registry's DevTypes map, returning
 * null for ids it does not contain.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using System;

internal class DevTypeLookup
{
    readonly IDeviceRegistry _registry;

    public DevTypeLookup(IDeviceRegistry registry)
    {
        _registry = registry;
    }

    public DevType_RegInfo GetDevTypeInfo(Guid devTypeId)
    {
        if (_registry.DevTypes.ContainsKey(devTypeId))
        {
            return _registry.DevTypes[devTypeId];
        }
        return null;
    }
}
