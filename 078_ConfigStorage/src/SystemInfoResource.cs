/*
 * Returns the device manufacturer list from DeviceManufacturerFactory. Only the collection form
 * with an empty id is served, and any other id is answered as not found.
 */
using ConfigStorage.Rest;
using System;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;

internal class SystemInfoResource : RestResourceBase
{
    private readonly Guid _id;
    private readonly DeviceManufacturerFactory _deviceManufacturerFactory;

    public SystemInfoResource(Guid id, DeviceManufacturerFactory deviceManufacturerFactory)
    {
        _id = id;
        _deviceManufacturerFactory = deviceManufacturerFactory;
    }

    public override object Get(CommonConfig config)
    {
        if (_id != Guid.Empty)
        {
            throw new RestNotFoundException();
        }

        return _deviceManufacturerFactory.GetDeviceManufacturers();
    }
}
