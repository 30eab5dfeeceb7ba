/*
 * Plugin that registers two device kinds, an IP camera and a recorder, with the host. The static
 * constructor fills a Guid-to-model-name table and registers each model. Initialize then registers
 * cameras and recorders in turn, each with its own ISAPI multicast finder and a case-insensitive
 * regex verificator, keyed by the same product Guids.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.IpDevices.Discovery;

/// <summary>
/// The iRus plugin is a plugin that detects iRUS devices.
/// </summary>
internal class IRusPlugin : Gardalor.IPlugin {
    // common constants
    private const string VendorName = "iRus";

    // iRus codes
    private const string IpCameraProductCode = "FF32C7FF-9C3D-4DF2-84D5-5BBDC01526B2";

    private const string RecorderProductCode = "5EAE91D6-D32F-4499-BEB5-3EDBCC6F60B6";

    /// <summary>
    /// Both register methods index this by their Guid, so removing an entry makes them throw
    /// KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNames;

    static IRusPlugin() {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(IpCameraProductCode), "iRUS-IPXXXX");
        ModelNames.Add(new Guid(RecorderProductCode), "iRUS-NVRXXXX");

        foreach (var productCode in ModelNames.Keys)
        {
            // Runs once per type, before any instance exists, for each of the two entries.
            DeviceTypeRegistry.RegisterModel(productCode, ModelNames[productCode]);
        }
    }

    #region IPlugin implementation

    private readonly Guid id = new Guid("4EFBA8B4-D7AC-4194-B4F6-F89185683C64");
    private readonly string name = "iRus";
    private readonly string description = string.Empty;

    public Guid Id { get { return id; } }
    public string Name { get { return name; } }
    public string Description { get { return description; } }

    public void Initialize(Gardalor.IPluginHost host) {
        RegisterIpCameras(host);
        RegisterRecorders(host);
    }

    #endregion

    private static void RegisterIpCameras(Gardalor.IPluginHost host)
    {
        var productCode = new Guid(IpCameraProductCode);

        // set up the verificator
        var verificatorRegex = new Regex("irus-ip\\d+", RegexOptions.IgnoreCase);
        // The unanchored pattern matches any text containing irus-ip and digits in any case, e.g.
        // IRUS-IP2010 or xirus-ip7.
        var verificator = new RegexVerificator(null, verificatorRegex, RegexVerificationFlags.None);

        // Each registration gets a separate finder instance.
        var finder = new IsapiDeviceFinder();

        // set up the device command object
        var discoveryKit = new SingleFinderDiscoveryKit(
            finder, verificator, null);

        // register toward the plugin host
        CameraRegistrar.RegisterCameraDevice(
            host, productCode, VendorName,
            ModelNames[productCode], discoveryKit, null);
    }

    private static void RegisterRecorders(Gardalor.IPluginHost host)
    {
        var productCode = new Guid(RecorderProductCode);

        // set up the verificator
        var verificatorRegex = new Regex("irus-nvr\\d+", RegexOptions.IgnoreCase);
        // Same shape as the camera case; irus-nvr text doesn't match the camera pattern, which
        // needs ip right after the hyphen.
        var verificator = new RegexVerificator(null, verificatorRegex, RegexVerificationFlags.None);

        var finder = new IsapiDeviceFinder();

        // set up the device command object
        var discoveryKit = new SingleFinderDiscoveryKit(
            finder, verificator, null);

        // register toward the plugin host
        DeviceTypeRegistration.Register(
            host, productCode, VendorName,
            ModelNames[productCode], discoveryKit, null);
    }
}
