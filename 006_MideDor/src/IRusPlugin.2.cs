/*
 * Registers two iRus models that are found over the ISAPI multicast probe, with the model names
 * they report checked by pattern. A static constructor maps each model GUID to a display name and
 * records it in DeviceTypeRegistry. For each model, Initialize builds an IsapiDeviceFinder, wraps
 * it in a ModelNameCorrector with a case-insensitive RegexVerificator, and registers the wrapped
 * finder with the host. The camera model goes through DeviceTypeRegistrar2 and the NVR model
 * through DeviceTypeRegistrar.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.Devices;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;


internal class IRusPlugin : IPlugin
{
    //
    // Public Properties

    public Guid Id
    {
        // The id comes from an instance field set once at construction, so each call returns the
        // same value.
        get { return _deviceManufacturerId; }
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
        AddDeviceIdFF32C7FF(host);
        AddDeviceId5EAE(host);
    }


    private readonly Guid _deviceManufacturerId = new Guid("4EFBA8B4-D7AC-4194-B4F6-F89185683C64");
    private const string _deviceManufacturerName = "iRus";

    //
    // Private Methods

    private static void AddDeviceIdFF32C7FF(IPluginHost host)
    {
        Guid deviceTypeId;
        string deviceTypeName;
        Regex regex;
        IDeviceFinder finder;
        IDeviceVerificator verificator;
        deviceTypeId = new Guid(_deviceModelFF32);
        deviceTypeName = DeviceModeNames[deviceTypeId];
        // Matches the literal irus-ip followed by one or more digits in any letter case, so
        // iRUS-IP2040 passes while irus-ip with no digits does not.
        regex = new Regex(@"irus-ip\d+", RegexOptions.IgnoreCase);
        verificator = new RegexVerificator(null, regex, RegexVerificationFlags.None);
        finder = new IsapiDeviceFinder();
        // The corrector takes the plain finder together with the verificator, and the wrapped
        // object is the one that gets registered.
        finder = new ModelNameCorrector(finder, verificator, null);

        DeviceTypeRegistrar2.RegisterDeviceType(host, deviceTypeId, _deviceManufacturerName, deviceTypeName, finder, null);
    }

    private static void AddDeviceId5EAE(IPluginHost host)
    {
        Guid deviceTypeId;
        string deviceTypeName;
        Regex regex;
        IDeviceFinder finder;
        IDeviceVerificator verificator;
        deviceTypeId = new Guid(_deviceModel5EAE);
        deviceTypeName = DeviceModeNames[deviceTypeId];
        // Built the same way as the camera model, but the pattern requires irus-nvr followed by
        // digits.
        regex = new Regex(@"irus-nvr\d+", RegexOptions.IgnoreCase);
        verificator = new RegexVerificator(null, regex, RegexVerificationFlags.None);
        finder = new IsapiDeviceFinder();
        finder = new ModelNameCorrector(finder, verificator, null);

        DeviceTypeRegistrar.RegisterDevice(host, deviceTypeId, _deviceManufacturerName, deviceTypeName, finder);
    }

    private readonly static Dictionary<Guid, string> DeviceModeNames;
    static IRusPlugin()
    {
        DeviceModeNames = new Dictionary<Guid, string>();
        DeviceModeNames.Add(new Guid(_deviceModelFF32), "iRUS-IPXXXX");
        DeviceModeNames.Add(new Guid(_deviceModel5EAE), "iRUS-NVRXXXX");

        foreach (var deviceTypeId in DeviceModeNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeId, DeviceModeNames[deviceTypeId]);
        }
    }

    private const string _deviceModelFF32 = "FF32C7FF-9C3D-4DF2-84D5-5BBDC01526B2";
    private const string _deviceModel5EAE = "5EAE91D6-D32F-4499-BEB5-3EDBCC6F60B6";
}
