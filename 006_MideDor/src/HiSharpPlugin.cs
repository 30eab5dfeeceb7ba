/*
 * Registers two device models under one manufacturer name with the host. The static constructor
 * maps each fixed model GUID to a display name and records each pair in DeviceTypeRegistry once,
 * when the type is first used. Initialize then points LogFacade at the host's camera log manager
 * and registers each model through DiscoveryRegistrar, passing null as the last argument.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Devices;
using Gardalor.IpDevices.Discovery;

/// <summary>
/// Registers a HI SHARP camera type and an NVR type by brand and model, with no discovery kit.
/// </summary>
public class HiSharpPlugin : IPlugin
{
    //
    // Public Properties

    public Guid Id
    {
        // A new Guid is built on every call, but from the same constant, so callers see an equal
        // value each time.
        get { return new Guid("0F60EB20-DCD2-49FE-8AE0-E4895124E098"); }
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
        LogFacade.LogManager = host.GetCamerasLogManager();
        // Both Add methods look up names in DeviceModeNames, which the static constructor has
        // filled before any static member can be reached.
        AddDeviceId00CE1965(host);
        AddDeviceIdD139B331(host);
    }


    private const string _deviceManufacturerName = "HI SHARP";

    //
    // Private Methods

    private static void AddDeviceId00CE1965(IPluginHost host) 
    {
        Guid deviceTypeId = new Guid(_deviceModel00CE1965);
        string deviceTypeName = DeviceModeNames[deviceTypeId];
        DiscoveryRegistrar.Register(host, deviceTypeId, _deviceManufacturerName, deviceTypeName, null);
    }

    private static void AddDeviceIdD139B331(IPluginHost host) 
    {
        Guid deviceTypeId = new Guid(_deviceModelD139B331);
        string deviceTypeName = DeviceModeNames[deviceTypeId];
        DiscoveryRegistrar.Register(host, deviceTypeId, _deviceManufacturerName, deviceTypeName, null);
    }

    private readonly static Dictionary<Guid, string> DeviceModeNames;
    static HiSharpPlugin()
    {
        DeviceModeNames = new Dictionary<Guid, string>();
        DeviceModeNames.Add(new Guid(_deviceModel00CE1965), "IPCAM");
        DeviceModeNames.Add(new Guid(_deviceModelD139B331), "NVR");

        foreach (var deviceTypeId in DeviceModeNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeId, DeviceModeNames[deviceTypeId]);
        }
    }

    private const string _deviceModel00CE1965 = "00CE1965-A37B-45FE-AF61-9CF95FBBF00C";
    private const string _deviceModelD139B331 = "D139B331-0B75-4D10-9355-34A71D4297F3";
}
