/*
 * Registers one Osiris device model and makes it discoverable over ONVIF. The static constructor
 * records the type ID and model name and registers the model once. Initialize then hands the
 * host's camera log manager to the logging facade and registers the type with a discovery-kit
 * factory. That factory pairs an ONVIF finder with a verificator built from two regular
 * expressions and fixed default credentials.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;

internal class OsirisPlugin : IPlugin
{
    private const string DeviceTypeId = "46C6C1E3-E00F-4C84-8E06-44738C79BD93";
    private const string Vendor = "Osiris";

    /// <summary>
    /// Holds the single type ID and its model name; RegisterOsiris looks up the name by the same
    /// ID.
    /// </summary>
    private static readonly Dictionary<Guid, string> devNames;
    private static readonly Regex deviceNameVerificator;
    private static readonly Regex deviceVendorVerificator;

    static OsirisPlugin()
    {
        devNames = new Dictionary<Guid, string>();

        // Both patterns are built without RegexOptions, so they are unanchored and case-sensitive.
        deviceNameVerificator = new Regex(Vendor);
        deviceVendorVerificator = new Regex("BEN");

        devNames.Add(new Guid(DeviceTypeId), "I-BENxx");

        // Runs once per process, before any instance member or static field is used, so the model
        // is registered before Initialize.
        foreach (var key in devNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, devNames[key]);
        }
    }

    public Guid PluginId
    {
        // A new Guid is parsed from the same string on each call, so the ID stays the same across
        // calls and instances.
        get { return new Guid("B1AEB99E-A13A-4BB9-8B5D-0A2E2B0A84A8"); }
    }

    Guid IPlugin.Id
    {
        get { return this.PluginId; }
    }

    public string Name
    {
        get { return Vendor; }
    }
    public string SoftwareName => string.Empty;

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        this.RegisterOsiris(host);
    }

    public void RegisterOsiris(IPluginHost host)
    {
        Guid deviceTypeGuid = new Guid(OsirisPlugin.DeviceTypeId);
        // No camera service is attached here, so this type adds discovery only.
        var devRegistration = DiscoveryRegistrar.RegType(
            host,
            deviceTypeGuid,
            Vendor,
            devNames[deviceTypeGuid],
            null);

        // A factory rather than a kit, so each call returns a fresh DiscoveryKit with its own
        // finder and verificator instances.
        devRegistration.GetDiscoveryKit =
            () =>
            {
                DiscoveryKit kit = new DiscoveryKit();
                kit.AuthInformation = new NetworkCredential("admin", "admin");
                kit.AddTools(
                    new OnvifDeviceFinder(), 
                    new OnvifDeviceVerificator(
                        deviceNameVerificator, 
                        deviceVendorVerificator, 
                        RegexVerificationFlags.None));

                return kit;
            };
    }
}
