/*
 * Registers two device models for one manufacturer name without supplying a finder. A static
 * constructor maps each fixed model GUID to its display name and records the pairs in
 * DeviceTypeRegistry once per type load. Initialize then registers the first model through
 * DeviceTypeRegistrar and the second through DeviceTypeRegistrar2, each under the name taken from
 * that map.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Devices;
using Gardalor.IpDevices.Discovery;

public class HiWatchPlugin : IPlugin
{
    //
    // Public Properties

    public Guid Id
    {
        get { return new Guid("658C9FF8-307E-47FB-A6BF-7524A4A7159C"); }
    }

    public string Name
    {
        get { return _deviceManufacturerName; }
    }

    public string Description
    {
        get { return string.Empty; }
    }


    //
    // Public Methods

    public void Initialize(IPluginHost host)
    {
        AddDeviceId026F(host);
        AddDeviceIdF44C(host);       
    }


    private const string _deviceManufacturerName = "HiWatch";

    //
    // Private Methods

    private static void AddDeviceId026F(IPluginHost host)
    {
        Guid deviceTypeId;
        string deviceTypeName;

        deviceTypeId = new Guid(_deviceModel026F);
        deviceTypeName = DeviceModeNames[deviceTypeId];

        // The last argument is the slot IRusPlugin fills with a finder; here it is null, so no
        // finder is passed with this model.
        DeviceTypeRegistrar.RegisterDevice(host, deviceTypeId, _deviceManufacturerName, deviceTypeName, null);
    }

    private static void AddDeviceIdF44C(IPluginHost host)
    {
        Guid deviceTypeId;
        string deviceTypeName;

        deviceTypeId = new Guid(_deviceModelF44C);
        deviceTypeName = DeviceModeNames[deviceTypeId];

        // DeviceTypeRegistrar2 takes one more argument than DeviceTypeRegistrar, and both trailing
        // slots are null here.
        DeviceTypeRegistrar2.RegisterDeviceType(host, deviceTypeId, _deviceManufacturerName, deviceTypeName, null, null);
    }

    //
    // Supporting devices data

    private readonly static Dictionary<Guid, string> DeviceModeNames;
    static HiWatchPlugin()
    {
        DeviceModeNames = new Dictionary<Guid, string>();
        DeviceModeNames.Add(new Guid(_deviceModel026F), "NVR DS-Series");
        DeviceModeNames.Add(new Guid(_deviceModelF44C), "DS-Ixxx");

        foreach (var deviceTypeId in DeviceModeNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeId, DeviceModeNames[deviceTypeId]);
        }
    }

    private const string _deviceModel026F = "026FB1E6-6E14-4680-830A-8C7FA8C4EC13";
    private const string _deviceModelF44C = "F44C792C-649D-438F-A9B3-9548E882B44B";
}
