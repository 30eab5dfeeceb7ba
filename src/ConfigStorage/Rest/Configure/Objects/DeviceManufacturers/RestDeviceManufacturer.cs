/*
 * Manufacturer entry for REST output: a name and the list of its device models.
 */
using System;
using System.Collections.Generic;

namespace ConfigStorage.Rest.Configure.Objects.DeviceManufacturers
{
    [Serializable]
    [GardalorSerializable]
    internal class RestDeviceManufacturer
    {
        public string Name;
        public List<RestDeviceModel> DeviceModels;
    }
}
